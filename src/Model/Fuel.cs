using System;
using System.Reflection;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
/// <summary> A little wrapper class around the fuel calculations and also holding the states for the race.
/// </summary>
	class Fuel
	{
		public float Lastlapfuel
		{
			get
			{
				return lastlapfuel;
			}
			set
			{
				lastlapfuel = value;
			}
		}
		
		public float Fuelconsumption
		{
			get
			{
				return fuelconsumption;
			}
			set
			{
				fuelconsumption = value;
			}
		}
		
		public float Currentfuel
		{
			get
			{
				return currentfuel;
			}
			set
			{
				currentfuel = value;
			}
		}
		
		public bool Fuelalert
		{
			get
			{
				return fuelalert;
			}
			set
			{
				fuelalert = value;
			}
		}
		
		public float RefuelAmount
		{
			get
			{
				return refuelAmount;
			}
			set
			{
				refuelAmount = value;
			}
		}
		
		private int lapsdone=0;
		/// <summary>
		/// -1 marks "no lap measured yet"; fuel values are fractions of a full tank, so 1 is full.
		/// </summary>
		private float lastlapfuel=-1;
		private float fuelconsumption=-1;
		private float currentfuel=1;
		private bool fuelalert=false;
		private float refuelAmount=1f;
		private float pitstopstartfuel=0;

		public float Pitstopstartfuel
		{
			get
			{
				return pitstopstartfuel;
			}
			set
			{
				pitstopstartfuel = value;
			}
		}

		private float totalfuelconsumption=0;
		
		public void reset()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Resetting fuel object");
			}
			lapsdone = 0;
			lastlapfuel = -1;
			fuelconsumption = -1;
			totalfuelconsumption = 0;
			currentfuel = 1;
			fuelalert = false;
			refuelAmount = 1f;
			pitstopstartfuel = 0f;
		}
		
		public float getAverageFuelConsumption()
		{
			// Gives NaN or infinity while lapsdone is 0; callers check fuelconsumption > 0 first,
			// which implies at least one lap.
			return totalfuelconsumption / lapsdone;
		}
		
		/// <summary>
		/// The laps of a race from the game's lap count: counts above 99 are stepped by ten, e.g.
		/// 103 means (103-100)*10+100 = 130 laps.
		/// </summary>
		public static int getNumberOfLaps(int lapCount)
		{
			if (lapCount > 99)
			{
				return (lapCount - 100) * 10 + 100;
			}
			return lapCount;
		}
		
		public int getLapsLeft()
		{
			int result = -1;
			if (fuelconsumption > 0)
			{
				 // Example: 0.35 tank left at 0.1 per lap gives 3 laps.
				 result = (int) Math.Floor(currentfuel/getAverageFuelConsumption());
			}
			return result;
		}
		
		public float TotalFuelconsumption
		{
			get
			{
				return totalfuelconsumption;
			}
			set
			{
				totalfuelconsumption = value;
			}
		}
		
		public void calculateFuelConsumption()
		{
			// A rise in fuel (refuelling) or no change is not counted as a lap's use, so pit stops
			// don't spoil the average.
			if (lastlapfuel > currentfuel)
			{
				fuelconsumption = lastlapfuel - currentfuel;
				totalfuelconsumption+=fuelconsumption;
				lapsdone++;
			}
			lastlapfuel = currentfuel;
		}

		// there's 2 parts here. First of all, we need to activate/deactivate the fuel alert. As this should only be displayed during a race, not during practice/qualifying (where you never want to refuel)
		// second, we need to know how many laps left we have
		// for time based races, we need to take the average lap time of the last laps, calculate the estimated fuel from that and display the amount to fuel
		// for lap based races, simple calculation
		
		public void calculateFuelAlert(Mode mode, State state, int lapsDone, DateTime elapsedTime)
		{
			if (fuelconsumption > 0)
			{
				// the fuel alert is on while laps left is below 2, and off again after refuelling
				fuelalert = getLapsLeft() < 2;
				
				// then see if we are in a race mode and calculate the amount to fuel
				if (!(mode is Race))
				{
					return;
				}

				if (log.IsDebugEnabled)
				{
					log.Debug("Refuel calc: Mode is Race");
				}

				int remainingLaps = 1;
				// check if this is a lap or a time based race
				if (state.RaceLaps.Type == LapInfoType.Lap)
				{
					int numberOfLaps = state.RaceLaps.Value;
					if (log.IsDebugEnabled)
					{
						log.Debug("Refuel calc: Type is Lap, Value:" + numberOfLaps);
					}

					remainingLaps = getNumberOfLaps(numberOfLaps) - lapsDone;
				} 
				else if (state.RaceLaps.Type == LapInfoType.Time)
				{
					int numberOfHours = state.RaceLaps.Value;
					TimeSpan diffElapsedTimeSpan=(DateTime.Now-elapsedTime);
					long diffTimeElapsed=diffElapsedTimeSpan.Ticks;
					long raceDuration = new TimeSpan(numberOfHours, 0, 0).Ticks;
					long leftTime = raceDuration - diffTimeElapsed;
					// Estimates laps left from average lap time so far plus one for the lap in
					// progress, e.g. 1 h race, 20 min gone, 10 laps done: 40/20*10+1 = 21.
					remainingLaps = (int)(Math.Floor(((double)leftTime / (double)diffTimeElapsed) * lapsDone)) + 1;
					if (log.IsDebugEnabled)
					{
						TimeSpan avgLapTimeSpan=new TimeSpan(diffTimeElapsed/lapsDone);
						log.Debug("Refuel calc: ElapsedTime:" + diffElapsedTimeSpan);
						log.Debug("Refuel calc: lapsDone:" + lapsDone);
						log.Debug("Refuel calc: AvgLap:" + avgLapTimeSpan);
						log.Debug("Refuel calc: Remaining laps:" +  ((double)leftTime / (double)diffTimeElapsed) * lapsDone);
						log.Debug("Refuel calc: Calculated remaining laps:" + remainingLaps);
					}
				}
				
				// we're making sure here that we have enough fuel to complete in each case
				refuelAmount = (float) Math.Ceiling(((remainingLaps-1) * getAverageFuelConsumption() - (currentfuel - getAverageFuelConsumption())) * 100) + 1;
				
				if (log.IsDebugEnabled)
				{
					log.Debug("Refuel amount before modification:" + refuelAmount);
				}

				// if less than one lap is to go we don't refuel at all
				if (refuelAmount <= 1f)
				{
					refuelAmount = 0f;
				}
				// okay, there's less than 1 percent to go, so we might think it's better to take another tyre set instead. If the tyres give away grip, we
				// might not want this, so since I hate calculations I came up with the following: if we go for another tyre set, the last lap should be the fastest because
				// after a tyre change you're usually faster. So we calculate the amount that'll be over 100 percent with the last lap (aka the amount that'll be refueled too much)
				// and check for the number of laps it takes to burn that amount, subtract this from the number of laps to calculate a new pit strategy (I always love plus and minus within the same
				// sentence).
				else if (refuelAmount <= 100f && refuelAmount + ((currentfuel - getAverageFuelConsumption()) * 100) > 100)
				{
					float remainingExtraFuelAmount = refuelAmount + ((currentfuel - getAverageFuelConsumption()) * 100) - 100;
					int extraLaps = (int)Math.Ceiling(remainingExtraFuelAmount / (getAverageFuelConsumption() * 100));
					// A negative value means "run this many more laps before stopping" instead of
					// a refuel amount.
					refuelAmount = -1f * extraLaps;
					if (log.IsDebugEnabled)
					{
						log.Debug("Refuel calc: OverHundred:" + remainingExtraFuelAmount);
						log.Debug("Refuel calc: LapsToGo:" + extraLaps);
					}
				}
				
				// but if we only have one lap left, don't refuel at all and don't indicate fuel alert...
				if (remainingLaps < 2 || refuelAmount == 0f)
				{
					fuelalert = false;
					return;
				}
				
				if (log.IsDebugEnabled)
				{
					log.Debug("Refuel calc: Fuel consumption:" + getAverageFuelConsumption());
					log.Debug("Refuel calc: Current Fuel:" + currentfuel);
					log.Debug("Refuel calc: Remaining Laps:" + remainingLaps);
					log.Debug("Refuel calc: RefuelAmout:" + refuelAmount);
				}
			}
			else
			{
				fuelalert = false;
			}
		}
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
