using System;
using System.Linq;
using Game.BehaviorTree;

namespace Game.Behaviors
{
    /// <summary>
    /// The Goblin Tunnel Entrance is the base of operations for a goblin horde.
    /// Their invasion of the fortress begin from here.
    /// 
    /// This behavior tree node patrols the area around the tunnel entrance.
    /// </summary>
    public sealed class TunnelEntranceWander : Selector<Character>
    {
        /// <summary>
        /// The timer starts nearly expired, so the first Wait passes after about 0.1 seconds
        /// instead of a full 20.
        /// </summary>
        float m_WaitTimer = 0.1f;

        /// <summary>
        /// A selector tries children in order: an active path passes at once, otherwise the wait
        /// must finish before a new destination is picked.
        /// </summary>
        public TunnelEntranceWander() {
            AddNode(new Condition<Character>(Pathing));
            AddNode(new BehaviorTree.Action<Character>(Wait));
            AddNode(new BehaviorTree.Action<Character>(PathToNeighbourNode));
        }

        /// <summary>
        /// Check if this character is pathing.
        /// If so, leave this node for another.
        /// </summary>
        public TaskResult Pathing(Character character, float dt)
        {
            return character.Pathfinder.Pathing ? TaskResult.Success : TaskResult.Failure;
        }

        /// <summary>
        /// For now, it will simply find a neighbour nav node and path to x,y pick in the area, if applicable, if no neighbours can be found, it will just attempt to path to a position in its own nav node's Area
        /// I guess we should just prefer a neighbour node over just moving about the same node
        /// </summary>
        public TaskResult PathToNeighbourNode(Character character, float dt)
        {
            Random r = GnomanEmpire.Instance.Rand;
            var faction = GnomanEmpire.Instance.World.AIDirector.Faction( character.FactionID ) as GoblinFaction;
            if ( faction == null || faction.TunnelEntrance == null )
                return TaskResult.Failure;

            var cell = GnomanEmpire.Instance.Map.GetCell( faction.TunnelEntrance.Position );
            var navnode = cell.NavGraphNode;
            // if no nav node, fail
            if (navnode == null)
                return TaskResult.Failure;


            if ( navnode.Connections == null || navnode.Connections.Count == 0 ) {
                // Random.Next excludes its upper bound, so Right + 1 and Bottom + 1 keep the last
                // column and row of the area reachable.
                int x = r.Next( navnode.Area.Left, navnode.Area.Right + 1 );
                int y = r.Next( navnode.Area.Top, navnode.Area.Bottom + 1 );

                character.PathTo( new Microsoft.Xna.Framework.Vector3( x, y, navnode.Level ), false );
                // The PathTo result is not checked, so this passes even when no path is found; the
                // Pathing check then fails and the wait runs again.
                return TaskResult.Success;

            }

            // Pick a random neighbour
            NavGraphNode neighbour = navnode.Connections[ r.Next( navnode.Connections.Count ) ];
            int x2 = r.Next( neighbour.Area.Left, neighbour.Area.Right + 1 );
            int y2 = r.Next( neighbour.Area.Top, neighbour.Area.Bottom + 1 );

            character.PathTo( new Microsoft.Xna.Framework.Vector3( x2, y2, neighbour.Level), false );
            return TaskResult.Success;
        }

        /// <summary>
        /// Wait for a period of time.
        /// </summary>
        public TaskResult Wait(Character character, float dt)
        {
            m_WaitTimer -= dt;
            if (m_WaitTimer > 0f)
                return TaskResult.Running;

            // Adding rather than assigning keeps the overshoot: a timer at -0.3 becomes 19.7, so
            // waits average 20 seconds whatever the frame length.
            m_WaitTimer += 20f;
            return TaskResult.Failure;
        }
    }
}
