/*
 * Sends an Automaton that is waiting to be disassembled to an engineer shop. SatisfyDisassemble
 * passes only while WaitingToDisassemble holds. PathToEngineerShop then finds a shop and paths to
 * it as the workshop goal. A character that is not an Automaton fails both the disassembly check
 * and the shop search.
 */
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{
	public sealed class PathToEngineerShop : BehaviorTree.Sequence<Character>
	{
		public PathToEngineerShop() { AddNode(new LookForEngineerShop()); AddNode(new PathToWorkshopNeedGoal()); }
	}
	public sealed class SatisfyDisassemble : BehaviorTree.Sequence<Character>
	{
		public SatisfyDisassemble()
		{
			AddNode(new Condition<Character>(TestCondition));
			AddNode(new PathToEngineerShop());
		}

		private BehaviorTree.TaskResult TestCondition(Character character, float dt)
		{
			var auto = character as Automaton;
			if (auto == null)
				return TaskResult.Failure;
			if (auto.WaitingToDisassemble())
				return TaskResult.Success;
			return TaskResult.Failure;
		}
	}
	/// <summary>
	/// Skips the search only when the character's goal is already the repair workshop; with no
	/// goal or any other goal the search runs.
	/// </summary>
	public sealed class LookForEngineerShop : BehaviorTree.Selector<Character>
	{
		public LookForEngineerShop()
		{
			AddNode(new Condition<Character>(TestCondition));
			AddNode(new Action<Character>(PerformFind));
		}
		
		private BehaviorTree.TaskResult TestCondition(Character character, float dt)
		{
			if (character.CurrentNeedGoal == null)
				return TaskResult.Failure;
			var workshop = character.CurrentNeedGoal as Workshop;
			if (workshop == null)
				return TaskResult.Failure;
			AutomatonSettings settings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;
			if (workshop.WorkshopID == settings.RepairWorkshopID)
			{
				// When the goal is already the repair workshop, any job still held is cancelled
				// before the path step runs.
				if (character.Job != null)
					character.CancelJob();
				return TaskResult.Success;
			}
			else
				return TaskResult.Failure;
		}
		
		private BehaviorTree.TaskResult PerformFind(Character character, float deltaTime)
		{
			var auto = character as Automaton;
			if (auto == null)
				return TaskResult.Failure;
			
			// Finding a shop returns Running rather than Success, so PathToWorkshopNeedGoal is not
			// reached on this tick. TestCondition lets it through once the goal is the repair
			// workshop.
			if (auto.FindEngineerShop())
				return TaskResult.Running;
			else
				return TaskResult.Failure;
		}
	}
}
