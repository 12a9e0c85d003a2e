/*
 * Ranks jobs of one type, including wall/floor build jobs currently at that type, so that work
 * across a block of cells proceeds from its open edges inward. Each job holds a priority that is
 * saved and loaded with it. UpdatePriority recomputes this priority from the four horizontal
 * neighbours, and UpdateNeighbours floods outward through connected same-type jobs, recomputing
 * each one. Setting a priority without ignoreNeighbors, clearing a job, or completing a subclass
 * job starts such a flood. Recomputations inside a flood pass ignoreNeighbors so that they do not
 * start floods of their own.
 */
namespace Game
{
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Job whose priority is derived from same-type jobs in the four horizontal neighbours, so
    /// digging spreads inward from an open edge; higher values mean nearer that edge.
    /// </summary>
    public class OrderedJob : Job
    {
        /// <summary>
        /// Defaults to 0x40000000 for new jobs and for saves older than version 0x2c. The value
        /// 0x80000001 marks a job that touches an open edge.
        /// </summary>
        protected uint mPriority;

        public OrderedJob(JobType type, Vector3 position, bool adjacent, float difficulty, int requiredSkillLevel, JobData data = null, bool setInCell = true) : base(type, position, adjacent, difficulty, requiredSkillLevel, data, setInCell)
        {
            this.mPriority = 0x40000000;
        }

        public OrderedJob(BinaryReader reader) : base(reader)
        {
            // Serialize writes the priority right after the base data, so this read has to follow
            // base(reader) in the same order. Older saves carry no such field and get the default
            // instead.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 0x2c)
            {
                this.mPriority = 0x40000000;
            }
            else
            {
                this.mPriority = reader.ReadUInt32();
            }
        }

        public virtual uint Priority
        {
            get
            {
                return this.mPriority;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(this.mPriority);
        }

        public override void Clear()
        {
            base.Clear();
            // Neighbouring same-type jobs are recomputed after the base clear so that they see
            // this cell's new state.
            this.UpdateNeighbours();
        }

        private void setPriority(uint priority, bool ignoreNeighbors)
        {
            this.mPriority = priority;
            // UpdateNeighbours passes true here, which stops each recomputation from starting
            // another flood.
            if (!ignoreNeighbors)
            {
                this.UpdateNeighbours();
            }
        }

        public virtual void UpdatePriority()
        {
            this.UpdatePriority(false);
        }

        public virtual void UpdatePriority(bool ignoreNeighbors)
        {
            Vector3[] offsets = new Vector3[] { new Vector3(0f, -1f, 0f), new Vector3(0f, 1f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f) };
            Map map = GnomanEmpire.Instance.Map;
            // Starts at 0x80000000 as the mark that no lower neighbour has been found. Neighbours
            // that are off the map, or neither walkable nor a ramp top, are skipped entirely and
            // never make this job an edge job.
            uint priority = 0x80000000;
            foreach (Vector3 offset in offsets)
            {
                MapCell cell;
                Vector3 position = this.mPosition + offset;
                if ((cell = map.GetCell(position)) == null)
                {
                    continue;
                }
                if (!map.IsWalkable(position) && !cell.HasRampTop())
                {
                    continue;
                }
                bool neighbourHasSameJob = false;
                if (cell.ProposedJob != null)
                {
                    if (cell.ProposedJob.Type == this.Type)
                    {
                        neighbourHasSameJob = true;
                    }
                    else if (cell.ProposedJob.Type == JobType.BuildWallFloor)
                    {
                        BuildWallFloorJob job = cell.ProposedJob as BuildWallFloorJob;
                        if (job.CurrentJobType == this.Type)
                        {
                            neighbourHasSameJob = true;
                        }
                    }
                }
                // A standable neighbour holding no job of the same type, direct or through a
                // wall/floor build job, is an open edge: it fixes this job at 0x80000001 and stops
                // the scan. Neighbours holding such a job pass their priority on below.
                if (!neighbourHasSameJob)
                {
                    this.setPriority(0x80000001, ignoreNeighbors);
                    return;
                }
                // Among same-type neighbours the lowest priority is kept, and a same-type job that
                // is not an OrderedJob is not counted. For example, neighbours at 0x40000000 and
                // 0x3FFFFFF0 leave 0x3FFFFFF0, and this job becomes 0x3FFFFFEF.
                OrderedJob proposedJob = cell.ProposedJob as OrderedJob;
                if (proposedJob != null && proposedJob.Priority < priority)
                {
                    priority = proposedJob.Priority;
                }
            }
            // Values of 0x80000000 and above are never taken as the minimum. If every counted
            // neighbour has such a value, or no neighbour is counted, the current priority is kept
            // unchanged.
            if (priority < 0x80000000)
            {
                this.setPriority(priority - 1, ignoreNeighbors);
            }
        }

        protected void UpdateNeighbours()
        {
            Vector3[] offsets = new Vector3[] { new Vector3(0f, -1f, 0f), new Vector3(0f, 1f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f) };
            Map map = GnomanEmpire.Instance.Map;
            // Runs a breadth-first flood from the four horizontal neighbours. visited and queued
            // keep each position from being handled twice in one call. The flood continues only
            // through cells whose job has this job's type, either directly or as a
            // BuildWallFloorJob's current type.
            HashSet<Vector3> visited = new HashSet<Vector3>();
            HashSet<Vector3> queued = new HashSet<Vector3>();
            LinkedList<Vector3> frontier = new LinkedList<Vector3>();
            foreach (Vector3 offset in offsets)
            {
                frontier.AddFirst(this.mPosition + offset);
                queued.Add(this.mPosition + offset);
            }
            while (frontier.Count > 0)
            {
                Vector3 item = frontier.First<Vector3>();
                frontier.RemoveFirst();
                queued.Remove(item);
                visited.Add(item);
                MapCell cell = map.GetCell(item);
                if (cell == null)
                {
                    continue;
                }
                // Off-map positions and cells without a proposed job end their branch of the
                // flood, as do cells whose job fails the type test below.
                if (cell.ProposedJob != null)
                {
                    if ((cell.ProposedJob.Type != this.Type) && ((cell.ProposedJob.Type != JobType.BuildWallFloor) || ((cell.ProposedJob as BuildWallFloorJob).CurrentJobType != this.Type)))
                    {
                        continue;
                    }
                    OrderedJob job = cell.ProposedJob as OrderedJob;
                    // Passing true keeps the recomputation from starting a nested flood. Each job
                    // reads its neighbours' priorities as they stand at that moment, so some of
                    // those priorities may still change later in the same pass.
                    job.UpdatePriority(true);
                    foreach (Vector3 offset in offsets)
                    {
                        Vector3 position = job.Position + offset;
                        if (!queued.Contains(position) && !visited.Contains(position))
                        {
                            frontier.AddLast(position);
                            queued.Add(position);
                        }
                    }
                    continue;
                }
            }
        }
    }
}
