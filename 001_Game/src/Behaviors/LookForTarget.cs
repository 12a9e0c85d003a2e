namespace Game.Behaviors
{
	public sealed class LookForTarget : Game.BehaviorTree.Selector<Character>
	{
		public LookForTarget()
		{
			AddNode(new Game.BehaviorTree.Condition<Character>((HasTarget)));
			AddNode(new Game.BehaviorTree.Action<Character>((FindTarget)));
		}

		/// <summary>
		/// An existing target yields Success; without one this fails, so a target is sought.
		/// </summary>
		private Game.BehaviorTree.TaskResult HasTarget(Character character, float elapsed)
		{
			if (character.CurrentTarget != null)
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}

		/// <summary>
		/// Fails when FindAttackTarget reports no target was found.
		/// </summary>
		private Game.BehaviorTree.TaskResult FindTarget(Character character, float elapsed)
		{
			if (character.FindAttackTarget())
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}
	}
}
