/*
 * Qualifying mode gives each joining player a QualiDriver, replacing any driver with the same
 * player id. It re-sorts the list after every lap and every split, so positions follow the Driver
 * ordering as results come in.
 */
using System.Reflection;
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
	internal class Quali : Mode
	{
		public override void addPlayer(RaceTrackPlayer p)
		{
			Driver d=getDriverByPlayerId(p.PlayerId);
			if(d!=null)
			{
				removeDriver(d);
			}
			// A new or replacing driver stays at the end of the list until its next lap or split
			// triggers a sort.
			addDriver(new QualiDriver(p));
		}
		
		public override void addNodes(RaceTrackNodeLap raceTrackNodeLap)
		{
		}
		
		public override void addCars(RaceTrackMultiCarInfo e)
		{
		}
		
		public override void addLap(RaceTrackPlayerLap e)
		{
			Driver d=getDriverByPlayerId(e.PlayerId);
			if(d!=null)
			{
				d.addLap(e);
				sortDriver();
			}
		}
		
		public override void addSplit(RaceTrackPlayerSplitTime e)
		{
			Driver d=getDriverByPlayerId(e.PlayerId);
			if(d!=null)
			{
				d.addSplit(e);
                sortDriver();
			}
		}
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
