/*
 * Gates breeding behind three checks run in order: the character has a pasture, its body is ready
 * to mate, and it is not claimed. The first check that fails ends the sequence, and MakeBabies
 * runs only when all three pass.
 */
using Game.BehaviorTree;
using Microsoft.Xna.Framework;

namespace Game.Behaviors {
	public sealed class Breed: Sequence<Character> {
		public Breed()
			: base() {
			AddNode(new Condition<Character>(HasPasture));
			AddNode(new Condition<Character>(IsReadyToMate));
			AddNode(new Condition<Character>(IsNotClaimed));
			AddNode(new MakeBabies());
		}

		private TaskResult HasPasture(Character character, float dt) {
			if (character.Pasture != null) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}

		private TaskResult IsReadyToMate(Character character, float dt) {
			if (character.Body.ReadyToMate) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}

		private TaskResult IsNotClaimed(Character character, float dt) {
			if (!character.Claimed) {
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}
	}
}
