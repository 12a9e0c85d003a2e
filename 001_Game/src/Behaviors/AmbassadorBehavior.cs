using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// A visiting ambassador breathes, defends itself, leaves once it has decided to go, sleeps
    /// when tired and otherwise wanders.
    /// </summary>
    public sealed class AmbassadorBehavior : Selector<Character>
    {
        public AmbassadorBehavior()
        {
            AddNode(new SatisfyBreathing());
            AddNode(new SenseThreats());
            Sequence<Character> leave = new Sequence<Character>();
            leave.AddNode(new Condition<Character>((c, dt) =>
                ((Ambassador)c).ReadyToLeave ? TaskResult.Success : TaskResult.Failure));
            leave.AddNode(new BehaviorTree.Action<Character>((c, dt) =>
            {
                Ambassador ambassador = (Ambassador)c;
                if (ambassador.IsLeaving() && c.Pathfinder.Pathing)
                    return TaskResult.Running;
                return ambassador.PathToExit() ? TaskResult.Running : TaskResult.Failure;
            }));
            AddNode(leave);
            AddNode(new SatisfyTiredness());
            AddNode(new WanderInGeneral());
        }
    }
}
