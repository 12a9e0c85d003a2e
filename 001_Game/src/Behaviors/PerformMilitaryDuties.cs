using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// A squad member hunts the squad's attack targets; otherwise, with a station, it guards it,
    /// patrols it or trains at it, whichever it is.
    /// </summary>
    public sealed class PerformMilitaryDuties : Sequence<Character>
    {
        public PerformMilitaryDuties()
        {
            AddNode(new Condition<Character>((c, dt) =>
                c.Squad != null ? TaskResult.Success : TaskResult.Failure));
            Selector<Character> duties = new Selector<Character>();
            duties.AddNode(new LookForTarget());
            duties.AddNode(new GuardArea());
            duties.AddNode(new FollowPatrolRoute());
            duties.AddNode(new TrainCombat());
            AddNode(duties);
        }
    }
}
