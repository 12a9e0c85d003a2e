/*
 * Behavior-tree selector with two children added in order: a check that succeeds when the
 * character's job is already a TrainOrder, then a request that the character find a training post.
 */
namespace Game.Behaviors
{
    public sealed class TakeTrainingPost : BehaviorTree.Selector<Character>
    {
        public TakeTrainingPost() : base()
        {
            AddNode(new BehaviorTree.Condition<Character>(CheckConditions));
            AddNode(new BehaviorTree.Action<Character>(Find));
        }

        /// <summary>
        /// Succeeds only for a TrainOrder job; any other job, including a null one, fails this
        /// child.
        /// </summary>
        private BehaviorTree.TaskResult CheckConditions(Character character, float elapsedTime)
        {
            return character.Job is TrainOrder ? BehaviorTree.TaskResult.Success : BehaviorTree.TaskResult.Failure;
        }

        /// <summary>
        /// Success or failure follows the boolean from Character.FindTrainingPost.
        /// </summary>
        private BehaviorTree.TaskResult Find(Character character, float elapsedTime)
        {
            return character.FindTrainingPost() ? BehaviorTree.TaskResult.Success : BehaviorTree.TaskResult.Failure;
        }
    }
}
