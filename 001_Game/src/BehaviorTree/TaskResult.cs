namespace Game.BehaviorTree
{
    /// <summary>
    /// What a node reports to its parent: a Selector stops at the first result that is not Failure,
    /// a Sequence at the first that is not Success.
    /// </summary>
    public enum TaskResult
    {
        Success,
        Failure,
        Running
    }
}
