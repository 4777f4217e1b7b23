/*
 * Base for the session modes. It holds the list of drivers shown on the display and lets
 * subclasses decide, through the abstract add methods, how incoming race events create and update
 * drivers. Every method here locks lockObject around its use of the list. Sorting uses the default
 * ordering of Driver, and a driver's position is its index plus one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
/// <summary> This is the superclass for the different modes. Allows for comparator functionality in the drivers list.
/// </summary>
	internal abstract class Mode
	{
		public abstract void addNodes(RaceTrackNodeLap e);
		public abstract void addLap(RaceTrackPlayerLap e);
		public abstract void addSplit(RaceTrackPlayerSplitTime e);
		public abstract void addCars(RaceTrackMultiCarInfo e);
		public abstract void addPlayer(RaceTrackPlayer p);
		
		/// <summary>
		/// If no driver has this player id, d is null and nothing is removed, but the list is still
		/// re-sorted.
		/// </summary>
		public void removePlayer(RaceTrackPlayerLeave p)
		{
			Driver d = getDriverByPlayerId(p.PlayerId);
			lock(lockObject)
			{
				drivers.Remove(d);
				drivers.Sort();
				if (log.IsDebugEnabled)
				{
					log.Debug("Removing player: "+p.PlayerId);
				}				
			}
		}
		
		public void removeDriver(Driver thisDriver)
		{
			lock(lockObject)
			{
				drivers.Remove(thisDriver);
				drivers.Sort();
				if (log.IsDebugEnabled)
				{
					log.Debug("Removing driver: "+thisDriver.info.PlayerId);
				}				
			}
		}
		
		public void addDriver(Driver thisDriver)
		{
			lock(lockObject)
			{
				drivers.Add(thisDriver);
			}
		}
		
		public void sortDriver()
		{
			lock(lockObject)
			{
				drivers.Sort();
			}
		}
		
		/// <summary>
		/// Replaces the list with a new empty one instead of emptying it, so a reference to the old
		/// list keeps its drivers.
		/// </summary>
		public void clear()
		{
			lock(lockObject)
			{
				drivers = new List<Driver>();
			}
		}
		
		public Driver getDriverByPlayerId(int id)
		{
			lock(lockObject)
			{
				if(drivers != null && drivers.Count > 0)
				{
					foreach (Driver d in drivers)
					{
						if (d.info.PlayerId == id)
						{
							return d;
						}
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// pos is one-based: pos 1 gives drivers[0], while 0, negative values and values past Count
		/// give null.
		/// </summary>
		public Driver getDriverAtPosition(int pos)
		{
			lock(lockObject)
			{
				if (pos < 1 || pos > drivers.Count)
				{
					return null;
				}

				return drivers[pos - 1];
			}
		}
		
		/// <summary>
		/// Returns the one-based position, or -1 when no driver has the id.
		/// </summary>
		public int getPositionByPlayerId(int id)
		{
			lock(lockObject)
			{
				foreach (Driver d in drivers)
				{
					if (d.info.PlayerId == id)
					{
						return drivers.IndexOf(d) + 1;
					}
				}
				return -1;
			}
		}
		
		public Driver getDriverByPlayername(String playername)
		{
			lock(lockObject)
			{
				foreach (Driver d in drivers)
				{
					if (d.Playername.Equals(playername))
					{
						return d;
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Unlike getPositionByPlayerId, an unknown driver gives 0 here, because IndexOf returns
		/// -1.
		/// </summary>
		public int getPositionByDriver(Driver p)
		{
			lock(lockObject)
			{
				return drivers.IndexOf(p) + 1;
			}
		}
		
		protected object lockObject = new object();
		public List<Driver> drivers=new List<Driver>();
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
