namespace Game.Behaviors
{
	public sealed class TakePatrolRoute : Game.BehaviorTree.Selector<Character>
	{
		public TakePatrolRoute()
		{
			AddNode(new Game.BehaviorTree.Condition<Character>((IsDefending)));
			AddNode(new Game.BehaviorTree.Action<Character>((FindWaypoint)));
		}

		/// <summary>
		/// A character already carrying a DefendOrder job goes on to perform it and no new waypoint
		/// is sought.
		/// </summary>
		private Game.BehaviorTree.TaskResult IsDefending(Character character, float elapsed)
		{
			if (character.Job is DefendOrder)
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}

		/// <summary>
		/// Fails when FindPatrolWaypoint finds no waypoint.
		/// </summary>
		private Game.BehaviorTree.TaskResult FindWaypoint(Character character, float elapsed)
		{
			if (character.FindPatrolWaypoint())
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}
	}
}
