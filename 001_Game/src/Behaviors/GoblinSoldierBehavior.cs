/*
 * Builds the goblin soldier's decision tree. After breathing, threats and ordinary leaving, a
 * soldier leaves once its faction has no raiders left. Otherwise it escorts raiders, and only
 * after that uses the tunnel exit or wanders.
 */
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{
	public sealed class GoblinSoldierBehavior : BehaviorTree.Selector<Character>
	{
		public GoblinSoldierBehavior()
		{
			AddNode(new SatisfyBreathing()); 
			AddNode(new SenseThreats());
			AddNode(new LeaveRegion());
			AddNode(new LeaveRegionIfNoRaiders());
			AddNode(new EscortRaiders());
			AddNode(new TravelThroughTunnelExit());
			AddNode(new WanderNearTunnelEntrance());
			AddNode(new WanderInGeneral());
		}
	}
	
	public sealed class LeaveRegionIfNoRaiders : BehaviorTree.Sequence<Character>
	{
		public LeaveRegionIfNoRaiders() { AddNode(new Condition<Character>(LeaveRegionCondition)); AddNode(new TryToLeave()); AddNode(new PerformJob()); }

		private TaskResult LeaveRegionCondition(Character character, float dt)
		{
			var faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID) as GoblinFaction;
			if (faction == null)
				return TaskResult.Failure;
			// Leaving is triggered only by an empty raider list. A faction that is not a
			// GoblinFaction gives Failure.
			if (faction.Raiders.Count == 0)
				return TaskResult.Success;
			return TaskResult.Failure;
		}
	}
}
