namespace Game.Behaviors
{
    using Game.BehaviorTree;

    public sealed class GatherComponents : Game.BehaviorTree.Selector<Character>
    {
        public GatherComponents() {
            // Reads character.Job without a null check, so this branch assumes a job is set;
            // HasJob only guards the fallback branch.
            base.AddNode(new Condition<Character>(AreComponentsMissing));
            base.AddNode(new GatherComponentsWithWheelBarrow());

            // Reached when components are all gathered or the wheelbarrow path failed; falls back
            // to carrying parts one at a time.
            base.AddNode(new Condition<Character>(HasJob));
            base.AddNode(new GatherNextComponent());
        }

        private TaskResult AreComponentsMissing(Character character, float dt)
        {
            if (character.Job.AreComponentsGathered())
            {
                return TaskResult.Failure;
            }
            return TaskResult.Success;
        }

        private TaskResult HasJob(Character character, float dt)
        {
            if (character.Job == null)
            {
                return TaskResult.Failure;
            }
            return TaskResult.Success;
        }
    }
}
