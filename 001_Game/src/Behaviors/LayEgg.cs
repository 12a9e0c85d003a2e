/*
 * Builds a behavior-tree sequence for a character: two condition checks (the character is a Beetle
 * and its ShouldLayEgg flag is set) followed by making a cocoon and then performing the job.
 */
using Game.BehaviorTree;

namespace Game.Behaviors
{
    public sealed class LayEgg : Sequence<Character>
    {
        public LayEgg()
        {
            //Preconditions/Requirements
            AddNode(new Condition<Character>(IsBeetle));
            AddNode(new Condition<Character>(IsTimeToLayEgg));

            AddNode(new MakeCocoon());
            AddNode(new PerformJob());
        }

        private TaskResult IsBeetle(Character c, float ExecutionSeconds)
        {
            return c is Beetle ? TaskResult.Success : TaskResult.Failure;
        }

        private TaskResult IsTimeToLayEgg(Character c, float ExecutionSeconds)
        {
            // The cast assumes IsBeetle already succeeded earlier in the sequence, so that
            // condition must stay ahead of this one.
            Beetle beetle = c as Beetle;
            return beetle.ShouldLayEgg ? TaskResult.Success : TaskResult.Failure;
        }
    }
}
