/*
 * Runs NeedsFuel, then PathToNeedGoal, then AddFuel in order; a failing step ends the sequence
 * early.
 */
namespace Game.Behaviors
{
	public sealed class Refuel : Game.BehaviorTree.Sequence<Character>
	{
		public Refuel()
		{
			AddNode(new NeedsFuel());
			AddNode(new PathToNeedGoal());
			AddNode(new Game.BehaviorTree.Action<Character>((AddFuel)));
		}

		private Game.BehaviorTree.TaskResult AddFuel(Character character, float elapsed)
		{
			Automaton automaton = character as Automaton;
			if (automaton == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			Item fuel = automaton.CurrentNeedGoal as Item;
			if (fuel == null)
			{
				return Game.BehaviorTree.TaskResult.Failure;
			}
			// The goal is cleared before the item is handed over, so NeedsFuel's HasFuelGoal fails
			// on the next pass.
			automaton.CurrentNeedGoal = null;
			automaton.AddFuel(fuel);
			return Game.BehaviorTree.TaskResult.Success;
		}
	}
}
