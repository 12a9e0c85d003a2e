/*
 * Holds a node's children in the order AddNode appends them, duplicates included; enumeration
 * yields them in that order, and Selector and Sequence try children in it.
 */
namespace Game.BehaviorTree
{
    using System.Collections;
    using System.Collections.Generic;

    public abstract class CompositeNode<T> : Node<T>, IEnumerable where T : Character
    {
        protected List<Node<T>> mChildren;

        public CompositeNode()
        {
            mChildren = new List<Node<T>>();
        }

        public void AddNode(Node<T> child)
        {
            mChildren.Add(child);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (Node<T> child in mChildren)
            {
                yield return child;
            }
        }
    }
}
