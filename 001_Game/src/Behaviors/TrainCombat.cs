/*
 * Behavior-tree sequence for combat training, with three children added in order: the
 * squad-station check, then TakeTrainingPost, then PerformJob.
 */
namespace Game.Behaviors
{
    public sealed class TrainCombat : BehaviorTree.Sequence<Character>
    {
        public TrainCombat()
            : base()
        {
            AddNode(new BehaviorTree.Condition<Character>(CheckConditions));
            AddNode(new TakeTrainingPost());
            AddNode(new PerformJob());
        }

        /// <summary>
        /// Fails unless the character's squad station is a TrainingStation; a null station fails.
        /// </summary>
        private BehaviorTree.TaskResult CheckConditions(Character character, float elapsedTime)
        {
            return character.Squad.Station is TrainingStation ? BehaviorTree.TaskResult.Success : BehaviorTree.TaskResult.Failure;
        }
    }
}
