namespace Game.BehaviorTree
{
    /// <summary>
    /// Leaf node that does something to the character and reports how it went.
    /// </summary>
    public sealed class Action<T> : Node<T> where T : Character
    {
        private readonly System.Func<T, float, TaskResult> mAction;

        public Action(System.Func<T, float, TaskResult> action)
        {
            mAction = action;
        }

        public override TaskResult Execute(T character, float dt)
        {
            return mAction(character, dt);
        }
    }
}
