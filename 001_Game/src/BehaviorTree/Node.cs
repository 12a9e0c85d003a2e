namespace Game.BehaviorTree
{
    /// <summary>
    /// A node of a character's behaviour tree, run once a frame from the root.
    /// </summary>
    public abstract class Node<T> where T : Character
    {
        public abstract TaskResult Execute(T character, float dt);
    }
}
