/*
 * Returns the first child result that is not Failure, so Running or Success stops the scan; each
 * call restarts at the first child, and no children or all failing gives Failure.
 */
namespace Game.BehaviorTree
{
    public class Selector<T> : CompositeNode<T> where T : Character
    {
        public Selector()
        {
        }

        public override TaskResult Execute(T character, float dt)
        {
            foreach (Node<T> child in mChildren)
            {
                TaskResult result = child.Execute(character, dt);
                if (result != TaskResult.Failure)
                {
                    return result;
                }
            }
            return TaskResult.Failure;
        }
    }
}
