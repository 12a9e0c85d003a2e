using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// Walks next to the character the job needs: a path already heading to where it stands is
    /// kept, otherwise a new one is made; an unreachable character cancels the job.
    /// </summary>
    public sealed class PathToCharacter : Selector<Character>
    {
        public PathToCharacter()
        {
            AddNode(new Condition<Character>((c, dt) =>
                c.Pathfinder.Pathing && c.DesiredPosition == c.Job.RequiredCharacter.Position ? TaskResult.Running : TaskResult.Failure));
            AddNode(new BehaviorTree.Action<Character>((c, dt) =>
            {
                if (c.PathTo(c.Job.RequiredCharacter.Position, true))
                    return TaskResult.Running;
                c.CancelJob("Cannot reach character");
                return TaskResult.Failure;
            }));
        }
    }
}
