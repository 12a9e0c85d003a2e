namespace Game.Behaviors
{
	/// <summary>
	/// Selector that first parks an unpowered automaton and otherwise burns fuel for the elapsed
	/// time and fails, so the tree goes on; characters that are not automatons fail both children.
	/// </summary>
	public sealed class ConsumeFuel : Game.BehaviorTree.Selector<Character>
	{
		public ConsumeFuel()
		{
			AddNode(new Game.BehaviorTree.Condition<Character>((ShutDownIfUnpowered)));
			AddNode(new Game.BehaviorTree.Action<Character>((BurnFuel)));
		}

		private Game.BehaviorTree.TaskResult ShutDownIfUnpowered(Character character, float elapsed)
		{
			Automaton automaton = character as Automaton;
			if (automaton == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			// A powered automaton fails here so the selector falls through to BurnFuel.
			if (automaton.IsPowered())
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			// Only jobs flagged CancelWhenSleeping are dropped; other jobs are kept while
			// unpowered.
			if (automaton.Job != null)
			{
				if (automaton.Job.CancelWhenSleeping)
				{
					automaton.CancelJob(null);
				}
			}
			return Game.BehaviorTree.TaskResult.Running;
		}

		private Game.BehaviorTree.TaskResult BurnFuel(Character character, float elapsed)
		{
			Automaton automaton = character as Automaton;
			if (automaton == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			automaton.BurnFuel(elapsed);
			return Game.BehaviorTree.TaskResult.Failure;
		}
	}
}
