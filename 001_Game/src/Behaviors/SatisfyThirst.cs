/*
 * Builds a behavior-tree sequence that goes on to getting a drink, or drinking directly, only when
 * the character's body reports thirst.
 */
using Game.BehaviorTree;

namespace Game.Behaviors
{
    public sealed class SatisfyThirst : Sequence<Character>
    {
        public SatisfyThirst()
        {
            this.AddNode(new Condition<Character>(CharacterIsThirsty));
            this.AddNode(new GetDrinkOrDrinkSelf());
        }

        private TaskResult CharacterIsThirsty(Character c, float ExecutionSeconds)
        {
            return (c.Body.IsThirsty) ? TaskResult.Success : TaskResult.Failure;
        }
    }
}
