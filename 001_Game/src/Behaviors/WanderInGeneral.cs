using System;
using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// Last fallback of every root: keep walking, else wait a while, then walk to a random cell of
    /// a neighbouring nav node (or of the character's own node when it has no neighbours).
    /// </summary>
    public sealed class WanderInGeneral : Selector<Character>
    {
        private float mWaitTimer = 5f;

        public WanderInGeneral()
        {
            AddNode(new Condition<Character>(Pathing));
            AddNode(new BehaviorTree.Action<Character>(Wait));
            AddNode(new BehaviorTree.Action<Character>(PathToNeighbourNode));
        }

        public TaskResult Pathing(Character character, float dt)
        {
            return character.Pathfinder.Pathing ? TaskResult.Running : TaskResult.Failure;
        }

        public TaskResult Wait(Character character, float dt)
        {
            mWaitTimer -= dt;
            if (mWaitTimer > 0f)
                return TaskResult.Running;
            mWaitTimer += 5f;
            return TaskResult.Failure;
        }

        public TaskResult PathToNeighbourNode(Character character, float dt)
        {
            Random rand = GnomanEmpire.Instance.Rand;
            NavGraphNode node = character.Cell().NavGraphNode;
            if (node == null)
                return TaskResult.Failure;
            if (node.Connections != null && node.Connections.Count > 0)
                node = node.Connections[rand.Next(node.Connections.Count)];
            int x = rand.Next(node.Area.Left, node.Area.Right + 1);
            int y = rand.Next(node.Area.Top, node.Area.Bottom + 1);
            return character.PathTo(new Microsoft.Xna.Framework.Vector3(x, y, node.Level)) ? TaskResult.Success : TaskResult.Failure;
        }
    }
}
