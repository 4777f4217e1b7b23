/*
 * Race mode gives each joining player a RaceDriver, replacing any driver with the same player id.
 * The list is sorted after each join and after each batch of node updates, while laps and splits
 * are passed on without re-sorting.
 */
using System.Reflection;
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
	internal class Race : Mode
	{
		public override void addPlayer(RaceTrackPlayer p)
		{
			Driver d=getDriverByPlayerId(p.PlayerId);
			if(d!=null)
			{
				removeDriver(d);
			}
			addDriver(new RaceDriver(p));
			sortDriver();
			if (log.IsDebugEnabled)
			{
				log.Debug("new RaceDriver => " + this);
			}
		}
		
		/// <summary>
		/// Each entry carries one player's lap, node and position. Entries for unknown player ids
		/// are skipped, and a single sort follows the whole batch rather than each entry.
		/// </summary>
		public override void addNodes(RaceTrackNodeLap raceTrackNodeLap)
		{
			foreach (NodeLapInfo raceTrackNodeLapInfo in raceTrackNodeLap.LapInfo)
			{
				Driver d=getDriverByPlayerId(raceTrackNodeLapInfo.PlayerId);
				if(d!=null)
				{
					d.setNode(raceTrackNodeLapInfo.Lap, raceTrackNodeLapInfo.Node, raceTrackNodeLapInfo.Position);
				}
			}
			sortDriver();
		}
		
		/// <summary>
		/// Multi-car info is not used in race mode.
		/// </summary>
		public override void addCars(RaceTrackMultiCarInfo e)
		{
		}
		
		public override void addLap(RaceTrackPlayerLap e)
		{
			// a lap of an unknown player id is ignored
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
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
