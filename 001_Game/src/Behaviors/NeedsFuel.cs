namespace Game.Behaviors
{
	public sealed class NeedsFuel : Game.BehaviorTree.Selector<Character>
	{
		public NeedsFuel()
		{
			// Fails whether or not fuel was searched for, so the selector goes on to HasFuelGoal.
			AddNode(new Game.BehaviorTree.Action<Character>((FindFuelIfLow)));
			AddNode(new Game.BehaviorTree.Condition<Character>((HasFuelGoal)));
		}

		private Game.BehaviorTree.TaskResult FindFuelIfLow(Character character, float elapsed)
		{
			Automaton automaton = character as Automaton;
			if (automaton == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			if (automaton.IsLowPower())
			{
				automaton.FindFuelIfLow();
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}

		private Game.BehaviorTree.TaskResult HasFuelGoal(Character character, float elapsed)
		{
			Automaton automaton = character as Automaton;
			if (automaton == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			// A missing goal or a goal that is not an Item fails this child.
			if (automaton.CurrentNeedGoal == null || !(automaton.CurrentNeedGoal is Item))
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			GameLibrary.AutomatonSettings automatonSettings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;
			Item item = automaton.CurrentNeedGoal as Item;
			// While the goal is the configured fuel item this returns Success, so Refuel walks to it;
			// any other item returns Failure.
			if (item.ItemID == automatonSettings.FuelItemID)
			{
				return Game.BehaviorTree.TaskResult.Success;
			}
			return Game.BehaviorTree.TaskResult.Failure;
		}
	}
}
