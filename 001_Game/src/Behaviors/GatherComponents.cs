namespace Game.Behaviors
{
    using Game.BehaviorTree;

    public sealed class GatherComponents : Game.BehaviorTree.Selector<Character>
    {
        public GatherComponents() {
            // Reads character.Job without a null check, so this branch assumes a job is set;
            // HasLostJob only guards the fallback branch.
            base.AddNode(new Condition<Character>(AreComponentsGathered));
            base.AddNode(new GatherComponentsWithWheelBarrow());

            // Reached while parts are missing and the job has no wheelbarrow or its branch failed;
            // falls back to carrying parts one at a time, unless that branch lost the job.
            base.AddNode(new Condition<Character>(HasLostJob));
            base.AddNode(new GatherNextComponent());
        }

        private TaskResult AreComponentsGathered(Character character, float dt)
        {
            if (character.Job.AreComponentsGathered())
            {
                return TaskResult.Success;
            }
            return TaskResult.Failure;
        }

        private TaskResult HasLostJob(Character character, float dt)
        {
            // A job cancelled in the wheelbarrow branch ends this update; TakeJob then looks for
            // the next one.
            if (character.Job == null)
            {
                return TaskResult.Running;
            }
            return TaskResult.Failure;
        }
    }
}
