/*
 * Returns the first child result that is not Success, so Running or Failure stops the scan; each
 * call restarts at the first child, and no children or all succeeding gives Success.
 */
namespace Game.BehaviorTree
{
    public class Sequence<T> : CompositeNode<T> where T : Character
    {
        public Sequence()
        {
        }

        public override TaskResult Execute(T character, float dt)
        {
            foreach (Node<T> child in mChildren)
            {
                TaskResult result = child.Execute(character, dt);
                if (result != TaskResult.Success)
                {
                    return result;
                }
            }
            return TaskResult.Success;
        }
    }
}
