using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// One per character. Finds a cell path over the map: the NavGraph answers whether the two
    /// ends are connected at all and which level changes (stairs, ramps) are linked; an A* search
    /// over the walkable cells then gives the steps, which the character follows with NextPos and
    /// StepPath. Positions are (column, row, level).
    /// </summary>
    public sealed class Pathfinder
    {
        /// <summary>
        /// Move progress a character is reset to when its path is dropped by force.
        /// </summary>
        public const float PATHFIND_COOLDOWN = 0f;

        private List<Vector3> mPath = new List<Vector3>();
        private int mStep;
        private Vector3 mEndPosition = -Vector3.One;
        private bool mAdjacent;
        private bool mPathingFlag;

        public bool Pathing
        {
            get { return mStep < mPath.Count; }
        }

        /// <summary>
        /// The position last asked for; with Adjacent the path ends next to it.
        /// </summary>
        public Vector3 EndPosition
        {
            get { return mEndPosition; }
        }

        public bool Adjacent
        {
            get { return mAdjacent; }
        }

        /// <summary>
        /// Set by a loaded save whose character was walking, so the path is searched again.
        /// </summary>
        public bool PathingFlag
        {
            get { return mPathingFlag; }
        }

        public void SetPathingInfo(Vector3 endPosition, bool adjacent, bool pathing)
        {
            mEndPosition = endPosition;
            mAdjacent = adjacent;
            mPathingFlag = pathing;
        }

        public Vector3 NextPos()
        {
            return mPath[mStep];
        }

        /// <summary>
        /// Moves on to the next step; false once the path is used up.
        /// </summary>
        public bool StepPath()
        {
            mStep += 1;
            return Pathing;
        }

        public void ClearPath()
        {
            mPath.Clear();
            mStep = 0;
            mPathingFlag = false;
        }

        public bool AtEndPosition(Vector3 position)
        {
            if (Pathing)
                return false;
            return position == mEndPosition || (mAdjacent && IsAdjacent(position, mEndPosition));
        }

        /// <summary>
        /// Neighbouring cells on one level, diagonals included; a cell is not adjacent to itself.
        /// </summary>
        public static bool IsAdjacent(Vector3 a, Vector3 b)
        {
            if (a.Z != b.Z || a == b)
                return false;
            return Math.Abs(a.X - b.X) <= 1 && Math.Abs(a.Y - b.Y) <= 1;
        }

        public bool CanReach(Vector3 from, Vector3 to, bool adjacent)
        {
            return Search(from, to, adjacent) != null;
        }

        public bool FindNavPath(Vector3 from, Vector3 to, bool adjacent)
        {
            List<Vector3> path = Search(from, to, adjacent);
            ClearPath();
            if (path == null)
                return false;
            mPath = path;
            mEndPosition = to;
            mAdjacent = adjacent;
            mPathingFlag = Pathing;
            return true;
        }

        /// <summary>
        /// Walks the NavGraph outward from the character's node and paths to the first cell that
        /// neither suffocates nor has lava.
        /// </summary>
        public bool FindDryLand(Vector3 position)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(position);
            if (cell == null || cell.NavGraphNode == null)
                return false;
            HashSet<NavGraphNode> seen = new HashSet<NavGraphNode>();
            Queue<NavGraphNode> open = new Queue<NavGraphNode>();
            open.Enqueue(cell.NavGraphNode);
            seen.Add(cell.NavGraphNode);
            while (open.Count > 0)
            {
                NavGraphNode node = open.Dequeue();
                Vector3 dry = Vector3.Zero;
                if (node.HasDryLand(ref dry) && FindNavPath(position, dry, false))
                    return true;
                foreach (NavGraphNode next in node.Connections)
                {
                    if (seen.Add(next))
                        open.Enqueue(next);
                }
            }
            return false;
        }

        private static bool IsGoal(Vector3 pos, Vector3 to, bool adjacent)
        {
            return pos == to || (adjacent && IsAdjacent(pos, to));
        }

        /// <summary>
        /// A* over cells. Returns the steps after the start (empty when already there), or null.
        /// </summary>
        private static List<Vector3> Search(Vector3 from, Vector3 to, bool adjacent)
        {
            Map map = GnomanEmpire.Instance.Map;
            if (IsGoal(from, to, adjacent))
                return new List<Vector3>();
            if (map.GetCell(from) == null || map.GetCell(to) == null)
                return null;
            // Different NavGraph ids: no walk joins the two, so the search is not started.
            if (!adjacent && !map.IsConnected(from, to))
                return null;

            Dictionary<Vector3, Vector3> cameFrom = new Dictionary<Vector3, Vector3>();
            Dictionary<Vector3, float> cost = new Dictionary<Vector3, float>();
            PriorityQueue<Vector3, float> open = new PriorityQueue<Vector3, float>();
            cost[from] = 0f;
            open.Enqueue(from, Estimate(from, to));
            while (open.Count > 0)
            {
                Vector3 current = open.Dequeue();
                if (IsGoal(current, to, adjacent))
                {
                    List<Vector3> path = new List<Vector3>();
                    for (Vector3 p = current; p != from; p = cameFrom[p])
                        path.Add(p);
                    path.Reverse();
                    return path;
                }
                float currentCost = cost[current];
                for (int dz = -1; dz <= 1; dz++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            if (dx == 0 && dy == 0 && dz == 0)
                                continue;
                            Vector3 next = current + new Vector3(dx, dy, dz);
                            if (!CanStep(map, current, next))
                                continue;
                            float nextCost = currentCost + (dx != 0 && dy != 0 ? 1.4142f : 1f);
                            float known;
                            if (cost.TryGetValue(next, out known) && known <= nextCost)
                                continue;
                            cost[next] = nextCost;
                            cameFrom[next] = current;
                            open.Enqueue(next, nextCost + Estimate(next, to));
                        }
                    }
                }
            }
            return null;
        }

        private static float Estimate(Vector3 a, Vector3 b)
        {
            return Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)) + Math.Abs(a.Z - b.Z);
        }

        /// <summary>
        /// A step on one level needs a walkable cell, and a diagonal step both cells beside it; a
        /// step between levels needs stairs or a ramp at one end and the two cells' nav nodes linked.
        /// </summary>
        private static bool CanStep(Map map, Vector3 from, Vector3 to)
        {
            if (!map.IsWalkable(to))
                return false;
            if (from.Z == to.Z)
            {
                if (from.X != to.X && from.Y != to.Y)
                    return map.IsWalkable(new Vector3(to.X, from.Y, from.Z)) && map.IsWalkable(new Vector3(from.X, to.Y, from.Z));
                return true;
            }
            MapCell fromCell = map.GetCell(from);
            MapCell toCell = map.GetCell(to);
            if (!(fromCell.HasStairs() || fromCell.HasRamp() || toCell.HasStairs() || toCell.HasRamp()))
                return false;
            NavGraphNode a = fromCell.NavGraphNode;
            NavGraphNode b = toCell.NavGraphNode;
            if (a == null || b == null || a == b)
                return false;
            return a.Connections.Contains(b);
        }
    }
}
