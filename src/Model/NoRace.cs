using FullMotion.LiveForSpeed.InSim.Events;
using log4net;

namespace Live_for_G15.Model
{
/// <summary> NoRace is the mode when we're not currently connected to LFS
/// </summary>
	internal class NoRace : Mode
	{
		public override void addPlayer(RaceTrackPlayer p)
		{
		}
		
		public override void addNodes(RaceTrackNodeLap raceTrackNodeLap)
		{
		}
		
		public override void addCars(RaceTrackMultiCarInfo e)
		{
		}
		
		public override void addLap(RaceTrackPlayerLap e)
		{
		}
		
		public override void addSplit(RaceTrackPlayerSplitTime e)
		{
		}
	}
}
