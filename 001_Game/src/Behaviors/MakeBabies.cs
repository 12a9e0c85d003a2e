/*
 * Carries out mating once Breed's checks pass. FindMate keeps or finds a mate in the character's
 * pasture and stores it in CurrentNeedGoal, PathToMate walks there, and Mate asks the body to
 * impregnate it. The mate stays in CurrentNeedGoal across ticks until Mate clears it.
 */
using Game.BehaviorTree;
using Microsoft.Xna.Framework;

namespace Game.Behaviors {
	public sealed class MakeBabies: Sequence<Character> {
		public MakeBabies()
			: base() {
			AddNode(new FindMate());
			AddNode(new PathToMate());
			AddNode(new Action<Character>(Mate));
		}

		public TaskResult Mate(Character character, float dt) {
			Character mateIntendedToMate = (character.CurrentNeedGoal as Character);
			// The goal is cleared before Impregnate, so whether mating succeeds or fails, the next
			// pass searches for a mate again.
			character.CurrentNeedGoal = null;
			if (character.Body.Impregnate(mateIntendedToMate)) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}
	}

	public sealed class FindMate: Selector<Character> {
		public FindMate()
			: base() {
			AddNode(new Condition<Character>(HaveMate));
			AddNode(new Action<Character>(FindNewMate));
		}

		public TaskResult HaveMate(Character character, float dt) {
			if ((character.CurrentNeedGoal as Character) != null) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}

		public TaskResult FindNewMate(Character character, float dt) {
			// Fails when the pasture offers no mate, which ends MakeBabies for this pass.
			Character pastureMate = character.Pasture.FindMate();
			if (pastureMate == null) {
				return TaskResult.Failure;
			}
			// The found mate is claimed by this character before it becomes the goal.
			pastureMate.Claim(character);
			character.CurrentNeedGoal = pastureMate;
			return TaskResult.Success;
		}
	}

	public sealed class PathToMate: Selector<Character> {
		public PathToMate()
			: base() {
			AddNode(new Condition<Character>(WithinMatingRange));
			AddNode(new Condition<Character>(PathingToMate));
			AddNode(new Action<Character>(PathTo));
		}

		/// <summary>
		/// Needs exactly equal positions; a walk that ends beside the mate passes through
		/// PathingToMate's end-position check instead.
		/// </summary>
		public TaskResult WithinMatingRange(Character character, float dt) {
			if (character.Position == character.CurrentNeedGoal.Position) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}

		public TaskResult PathingToMate(Character character, float dt) {
			if (character.Pathfinder.Pathing) {
				if (character.CurrentNeedGoal.Position == character.DesiredPosition) {
					return TaskResult.Running;
				}
				return TaskResult.Failure;
			}
			// Succeeds when the path has ended at the mate; otherwise PathTo starts it again.
			if (character.AtEndPosition() && character.CurrentNeedGoal.Position == character.DesiredPosition) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}

		public TaskResult PathTo(Character character, float dt) {
			// The walk may end next to the mate.
			if (character.PathTo(character.CurrentNeedGoal.Position, true)) {
				return TaskResult.Running;
			}
			return TaskResult.Failure;
		}
	}
}
