namespace Game.Behaviors
{
	public sealed class FollowPatrolRoute : Game.BehaviorTree.Sequence<Character>
	{
		public FollowPatrolRoute()
		{
			AddNode(new Game.BehaviorTree.Condition<Character>((HasPatrolRoute)));
			AddNode(new TakePatrolRoute());
			AddNode(new PerformJob());
		}

		/// <summary>
		/// Success when the squad station is a PatrolRoute, Failure when it is not.
		/// </summary>
		private Game.BehaviorTree.TaskResult HasPatrolRoute(Character character, float elapsed)
		{
			// Squad is dereferenced without a check, so the character must belong to a squad.
			if (character.Squad.Station is PatrolRoute)
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}
	}
}
