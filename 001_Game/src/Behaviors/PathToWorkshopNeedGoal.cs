using System;
namespace Game.Behaviors
{
	/// <summary>
	/// This class is the root of the behavior tree for a character pathing towards a workshop's component needs.
	/// </summary>
	public sealed class PathToWorkshopNeedGoal : BehaviorTree.Selector<Character>
	{
		/// <summary>
		/// The condition is tried first, so a character already pathing to or standing at the spot
		/// is not sent a fresh path request each tick.
		/// </summary>
		public PathToWorkshopNeedGoal()
		{
			AddNode(new BehaviorTree.Condition<Character>(CheckAtGoal));
			AddNode(new BehaviorTree.Action<Character>(FindPath));
		}

		private BehaviorTree.TaskResult FindPath(Character who, float time)
		{
			var workshop = who.CurrentNeedGoal as Workshop;

			if (workshop == null)
			{
				return BehaviorTree.TaskResult.Failure;
			}

			if (!who.PathTo(workshop.ComponentsPos()))
			{
				return BehaviorTree.TaskResult.Failure;
			}

			return BehaviorTree.TaskResult.Running;
		}

		private BehaviorTree.TaskResult CheckAtGoal(Character who, float time)
		{
			var workshop = who.CurrentNeedGoal as Workshop;

			if (workshop == null)
			{
				return BehaviorTree.TaskResult.Failure;
			}

			var thisPos = workshop.ComponentsPos();

			// While a path is running, the goal counts as still valid only if it leads to this
			// workshop's component spot; any other destination cancels.
			if (who.Pathfinder.Pathing)
			{
				if (thisPos != who.DesiredPosition)
				{
					return BehaviorTree.TaskResult.Failure;
				}
				else
				{
					return BehaviorTree.TaskResult.Running;
				}
			}

			// Arriving counts as complete only when the reached position is this workshop's spot,
			// so arriving somewhere else falls through to Failure and lets the selector try
			// FindPath.
			if (who.AtEndPosition())
			{
				if (thisPos == who.DesiredPosition)
				{
					return BehaviorTree.TaskResult.Success;
				}
			}

			return BehaviorTree.TaskResult.Failure;
		}
	}
}
