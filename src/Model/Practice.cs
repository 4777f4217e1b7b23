/*
 * Practice mode gives each joining player a fresh PracticeDriver, replacing any driver with the
 * same player id, and passes laps and splits to that driver. Unlike Quali, it does not re-sort the
 * list after a lap or split.
 */
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
	internal class Practice : Mode
	{
		public override void addPlayer(RaceTrackPlayer p)
		{
			Driver d=getDriverByPlayerId(p.PlayerId);
			if(d!=null)
			{
				removeDriver(d);
			}
			// The new driver is appended to the end of the list and is not sorted into place.
			addDriver(new PracticeDriver(p));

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
			}
		}
		
		public override void addSplit(RaceTrackPlayerSplitTime e)
		{
			Driver d=getDriverByPlayerId(e.PlayerId);
			if(d!=null)
			{
				d.addSplit(e);
			}
		}
	}
}
