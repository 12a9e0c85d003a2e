/*
 * Makes a patrol route, a station whose waypoints are stored in order and whose map cells point
 * back to the route as their designation. Each of the three shifts has its own PatrolRouteStatus
 * cursor, and FindPatrolWaypoint hands the squad on a shift a defend order at its current waypoint
 * while advancing that cursor. The cursor either wraps around when the route loops or turns back
 * at the ends. Serialize and the reader constructor write and read the same sequence: base data,
 * waypoint count, each waypoint's X, Y and Z, the loop flag, then three cursors.
 */
namespace Game
{
    using Game.GUI;
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public sealed class PatrolRoute : MilitaryStation
    {
        // Fields
        private List<Vector3> mPath;
        private bool mLoop;
        private PatrolRouteStatus[] mPatrolStatus;

        // Methods
        public PatrolRoute(List<Vector3> waypoints) : base(0)
        {
            // Sets the station type and tint, copies the waypoints, and marks each waypoint cell
            // as belonging to this route; looping is on by default.
            this.mType = MilitaryStationType.PatrolRoute;
            this.mColor = new Color(100, 50, 0xff, 0x40);
            this.mPath = new List<Vector3>();
            Map mmap = GnomanEmpire.Instance.Map;
            foreach (Vector3 waypoint in waypoints)
            {
                this.mPath.Add(waypoint);
                mmap.GetCell(waypoint).Designation = this;
            }
            this.mLoop = true;
            this.mPatrolStatus = new PatrolRouteStatus[3];
            for (int i = 0; i < this.mPatrolStatus.Length; i++)
            {
                this.mPatrolStatus[i] = new PatrolRouteStatus();
            }
        }

        public PatrolRoute(BinaryReader reader) : base(reader)
        {
            Map mmap = GnomanEmpire.Instance.Map;
            int capacity = reader.ReadInt32();
            this.mPath = new List<Vector3>(capacity);
            for (int i = 0; i < capacity; i++)
            {
                Vector3 waypoint = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                this.mPath.Add(waypoint);
                // Saves older than version 0x12 do not re-mark waypoint cells with this route.
                if (GnomanEmpire.Instance.LoadingSaveVersion >= 0x12)
                {
                    mmap.GetCell(waypoint).Designation = this;
                }
            }
            this.mLoop = reader.ReadBoolean();
            this.mPatrolStatus = new PatrolRouteStatus[3];
            for (int j = 0; j < this.mPatrolStatus.Length; j++)
            {
                this.mPatrolStatus[j] = new PatrolRouteStatus(reader);
            }
        }

        protected override void AddingCell(MapCell cell)
        {
        }

        /// <summary>
        /// Uses the first waypoint, so the path must not be empty.
        /// </summary>
        public override Vector3 CenterPosition()
        {
            return this.mPath[0];
        }

        protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
        {
            // A cell qualifies only if it is walkable, has no wall, has no pending job, and
            // holds no designation yet.
            return ((GnomanEmpire.Instance.Map.IsWalkable(pos) && (!cell.HasWall() && (cell.ProposedJob == null))) && !cell.HasDesignation());
        }

        /// <summary>
        /// The index selects a shift's cursor, and out-of-range values yield null. The waypoint is
        /// read before Step, so the current one is returned and the next call gets the following
        /// one. With three waypoints and looping, index 2 returns path[2] and moves the cursor to
        /// 0.
        /// </summary>
        public DefendOrder FindPatrolWaypoint(uint positionIndex)
        {
            if (positionIndex >= this.mPatrolStatus.Length)
            {
                return null;
            }
            int waypointIndex = this.mPatrolStatus[(int)positionIndex].WaypointIndex;
            this.mPatrolStatus[(int)positionIndex].Step(this.mPath.Count, this.mLoop);
            return new DefendOrder(this.mPath[waypointIndex]);
        }

        protected override void FinishedDividingAreas()
        {
        }

        protected override string GenerateName()
        {
            return "PatrolAreaName";
        }

        /// <summary>
        /// Clears only cells that still point to this route, then releases all three shift squads;
        /// it handles its own cells instead of calling the base Remove.
        /// </summary>
        public override void Remove()
        {
            Map mmap = GnomanEmpire.Instance.Map;
            foreach (Vector3 waypoint in this.mPath)
            {
                MapCell cell = mmap.GetCell(waypoint);
                if (cell.Designation == this)
                {
                    cell.Designation = null;
                }
                this.RemovingCell(cell);
            }
            this.UnassignSquad(0);
            this.UnassignSquad(1);
            this.UnassignSquad(2);
        }

        protected override void RemovingCell(MapCell cell)
        {
        }

        public override void RemoveFromManager()
        {
            GnomanEmpire.Instance.Fortress.Military.RemovePatrolRoute(this);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(this.mPath.Count);
            foreach (Vector3 waypoint in this.mPath)
            {
                writer.Write(waypoint.X);
                writer.Write(waypoint.Y);
                writer.Write(waypoint.Z);
            }
            writer.Write(this.mLoop);
            PatrolRouteStatus[] mPatrolStatus = this.mPatrolStatus;
            for (int i = 0; i < mPatrolStatus.Length; i++)
            {
                mPatrolStatus[i].Serialize(writer);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new PatrolRouteUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        /// <summary>
        /// Draws the route while it is hovered, while a job tool is pending in tile selection, or
        /// when the patrol-route setting is on.
        /// </summary>
        protected override bool ShouldDraw()
        {
            return ((this.mMouseHovered || (GnomanEmpire.Instance.Region.TileSelectionManager.NextJob != GameLibrary.JobType.Invalid)) || GnomanEmpire.Instance.Settings.ShowPatrolRoute);
        }

        // Properties
        public bool Loop
        {
            get
            {
                return this.mLoop;
            }
            set
            {
                this.mLoop = value;
            }
        }
    }

    /// <summary>
    /// Per-shift cursor along a route, holding a waypoint index and a direction. It starts at index
    /// 0 going forward.
    /// </summary>
    public sealed class PatrolRouteStatus
    {
        // Fields
        private int mWaypointIndex;
        private bool mReverse;

        // Methods
        public PatrolRouteStatus()
        {
        }

        public PatrolRouteStatus(BinaryReader reader)
        {
            this.mWaypointIndex = reader.ReadInt32();
            this.mReverse = reader.ReadBoolean();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.mWaypointIndex);
            writer.Write(this.mReverse);
        }

        /// <summary>
        /// When looping, the index wraps: going forward past max-1 it returns to 0, and going back
        /// below 0 it goes to max-1. When not looping, the index bounces. Going forward past the
        /// end, it sets max-1 and reverses, so the last waypoint comes up twice in a row. Going
        /// back below 0, it jumps to 1 and goes forward. With max 3 the visits run
        /// 0,1,2,2,1,0,1,2,2.
        /// </summary>
        public void Step(int max, bool loop)
        {
            if (this.mReverse)
            {
                if (--this.mWaypointIndex < 0x0)
                {
                    if (loop)
                    {
                        this.mWaypointIndex = max - 0x1;
                    }
                    else
                    {
                        this.mWaypointIndex = 0x1;
                        this.mReverse = false;
                    }
                }
            }
            else if (++this.mWaypointIndex >= max)
            {
                if (loop)
                {
                    this.mWaypointIndex = 0x0;
                }
                else
                {
                    this.mWaypointIndex = max - 0x1;
                    this.mReverse = true;
                }
            }
        }

        // Properties
        public int WaypointIndex
        {
            get
            {
                return this.mWaypointIndex;
            }
        }
    }
}
