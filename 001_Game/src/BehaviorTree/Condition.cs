namespace Game.BehaviorTree
{
    /// <summary>
    /// Leaf node that checks the character and lets its parent go on or stop.
    /// </summary>
    public sealed class Condition<T> : Node<T> where T : Character
    {
        private readonly System.Func<T, float, TaskResult> mCondition;

        public Condition(System.Func<T, float, TaskResult> condition)
        {
            mCondition = condition;
        }

        public override TaskResult Execute(T character, float dt)
        {
            return mCondition(character, dt);
        }
    }
}
