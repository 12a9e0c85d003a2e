using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// A squad member with a station guards it, patrols it or trains at it, whichever it is.
    /// </summary>
    public sealed class PerformMilitaryDuties : Sequence<Character>
    {
        public PerformMilitaryDuties()
        {
            AddNode(new Condition<Character>((c, dt) =>
                c.Squad != null && c.Squad.Station != null ? TaskResult.Success : TaskResult.Failure));
            Selector<Character> duties = new Selector<Character>();
            duties.AddNode(new GuardArea());
            duties.AddNode(new FollowPatrolRoute());
            duties.AddNode(new TrainCombat());
            AddNode(duties);
        }
    }
}
