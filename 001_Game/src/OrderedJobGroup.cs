/*
 * Turns a rectangle of cells on one z-level into one job per cell that passes the group's job-type
 * test, and tracks those jobs in two lists. Unclaimed jobs sit in the visible list, which is all
 * GetJob searches. ClaimJob moves a job to the active list, CancelJob moves it back, and
 * CompleteJob drops it. Serialize and the BinaryReader constructor use one fixed order: visible
 * count and jobs, active count and jobs, then the job type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary;
using System.IO;

namespace Game
{
    public sealed class OrderedJobGroup
    {
        #region Data

        /// <summary>
        /// Jobs not yet claimed, offered to characters by GetJob.
        /// </summary>
        List<OrderedJob> m_VisibleJobs;
        /// <summary>
        /// Jobs that have been claimed and are being worked on.
        /// </summary>
        List<OrderedJob> m_ActiveJobs;

        JobType m_JobType;

        #endregion

        public OrderedJobGroup(Rectangle rect, int z, JobType jobType, string constructionID = "CONSTRUCTIONID_NONE", CameraOrientation orientation = CameraOrientation.FrontLeft, List<JobComponent> components = null)
        {
            m_VisibleJobs = new List<OrderedJob>();
            m_ActiveJobs = new List<OrderedJob>();

            m_JobType = jobType;

            // The bounds are inclusive: a rect at X 0 with Right 2 yields columns 0, 1 and 2.
            for(int y = rect.Y; y <= rect.Bottom; y++)
            {
                for(int x = rect.X; x <= rect.Right; x++)
                    AddPositionToJob(new Vector3(x, y, z), constructionID, orientation, components);
            }

            // Priorities are set once, after every cell has been added, and only for the visible
            // list, since a new group has no active jobs.
            foreach(var job in m_VisibleJobs)
                job.UpdatePriority();
        }

        public OrderedJobGroup(System.IO.BinaryReader reader)
        {
            int visibleCount = reader.ReadInt32();
            m_VisibleJobs = new List<OrderedJob>(visibleCount);
            for(int i = 0; i < visibleCount; ++i)
            {
                // Entries that do not come back as an OrderedJob are skipped, so the list can end
                // up shorter than visibleCount.
                OrderedJob job = JobBoard.CreateJob(reader) as OrderedJob;
                if(job != null)
                    m_VisibleJobs.Add(job);
            }

            int activeCount = reader.ReadInt32();
            m_ActiveJobs = new List<OrderedJob>(activeCount);
            for(int i = 0; i < activeCount; ++i)
            {
                OrderedJob job = JobBoard.CreateJob(reader) as OrderedJob;
                if(job != null)
                {
                    m_ActiveJobs.Add(job);

                    // Each claimed job loaded into the active list is passed back to the character
                    // in its ClaimedBy.
                    if(job.Claimed)
                    {
                        job.ClaimedBy.UnlistedJobSerializationComplete(job);
                    }
                }
            }

            // The job type is read last because Serialize writes it last.
            m_JobType = (JobType)reader.ReadUInt32();
        }

        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(m_VisibleJobs.Count);
            foreach(Job job in m_VisibleJobs)
                JobBoard.SerializeJob(writer, job);

            writer.Write(m_ActiveJobs.Count);
            foreach(Job job in m_ActiveJobs)
                JobBoard.SerializeJob(writer, job);

            writer.Write((uint)m_JobType);
        }

        #region Misc

        /// <summary>
        /// Cells off the map are skipped, and job types with no case add nothing. Most cases refuse
        /// a cell that already has a designation.
        /// </summary>
        void AddPositionToJob(Vector3 position, string constructionID, CameraOrientation orientation, List<JobComponent> components)
        {
            var zoneMap = GnomanEmpire.Instance.Map;

            var cell = zoneMap.GetCell(position);
            if(cell == null)
                return;

            switch(m_JobType)
            {
            case JobType.Mine:
            {
                if(cell.HasNaturalWall() && !cell.HasDesignation())
                    m_VisibleJobs.Add(new MineJob(position));
            }
            break;
            case JobType.DigHole:
            {
                // The cell one world level down is looked up in Z, Y, X argument order. It lets a
                // floorless cell still be dug when natural wall lies beneath it.
                var cellBelow = zoneMap.GetCell((int)position.Z - JobConstants.Z_LEVELS_PER_WORLD_LEVEL, (int)position.Y, (int)position.X);
                if(!cell.HasWall() && (cell.HasNaturalFloor() || cell.HasRampTop() || (!cell.HasFloor() && cellBelow != null && cellBelow.HasNaturalWall())) && !cell.HasDesignation())
                    m_VisibleJobs.Add(new DigFloorJob(position));
            }
            break;
            case JobType.RemoveFloor:
            {
                if(cell.HasWall() || !cell.HasNaturalFloor() || cell.HasDesignation())
                    break;

                m_VisibleJobs.Add(new RemoveFloorJob(position));
            }
            break;
            case JobType.BuildWall:
            {
                // A wall job needs at least one component. Each one is copied into the job's
                // RequiredComponents.
                if(!cell.HasWall() && cell.HasFloor() && !cell.HasRamp() && !cell.HasDesignation() && zoneMap.IsWalkable(position) && components != null && components.Count > 0)
                {
                    BuildWallJob j = new BuildWallJob(position, new BuildConstructionJobData(constructionID, orientation), true);
                    foreach(JobComponent c in components)
                        j.RequiredComponents.Add(c);
                    this.m_VisibleJobs.Add(j);
                }
            }
            break;
            case JobType.BuildWallFloor:
            {
                // An air cell qualifies at once and skips the wall, floor, ramp, designation and
                // walkability checks.
                if(cell.IsAir() || (!cell.HasWall() && cell.HasFloor() && !cell.HasRamp() && !cell.HasDesignation() && zoneMap.IsWalkable(position)))
                {
                    BuildWallFloorJob job = new BuildWallFloorJob(position, new BuildConstructionJobData(constructionID, orientation));
                    job.AddComponents(components);
                    m_VisibleJobs.Add(job);
                }
            }
            break;
            }
        }

        public Job GetJob(Character character)
        {
            // Only visible jobs with a priority at least as high as the highest active job
            // qualify. For example, if the active jobs have priorities 3 and 7, a visible job of
            // priority 5 is passed over.
            uint highestPriority = JobConstants.GOAL_MANAGER_MINIMUM_PRIORITY;
            foreach(OrderedJob job in m_ActiveJobs)
            {
                if(job.Priority > highestPriority)
                    highestPriority = job.Priority;
            }

            // Every visible job is sorted by priority, highest first, and ties go to the nearest
            // job by biased squared distance. The filters then run in that order. The tool test
            // passes if no tool is needed, the character carries it, or the stock manager reports
            // one available.
            var query = from job in m_VisibleJobs orderby job.Priority descending, Map.DistanceSquaredWithBias(character.Position, job.Position)
                        where !job.Claimed && !job.IsSuspended() && character.Mind.AllowedToPerformJob(job) && job.Priority >= highestPriority
                        && (!job.ToolRequired() || character.Body.HasItem(job.ToolID) || GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(character.Position, job.ToolID, Map.ANY, JobConstants.MIN_QUALITY_TOOL, true))
                        where job.CanReach(character) && job.AllComponentsExist(character)
                        select job;

            // Returns the first job that passes all filters, or null when none does.
            foreach(OrderedJob job in query)
            {
                return job;
            }
            return null;
        }

        public bool ClaimJob(OrderedJob job, Character character)
        {
            // A job can be claimed only while it is in the visible list, which prevents claiming
            // the same job twice.
            if(m_VisibleJobs.Remove(job))
            {
                m_ActiveJobs.Add(job);
                job.Claim(character);
                return true;
            }
            return false;
        }

        public bool CompleteJob(OrderedJob job)
        {
            // A completed job leaves the active list and is not returned to the visible list.
            if(m_ActiveJobs.Remove(job))
                return true;
            return false;
        }

        public bool CancelJob(OrderedJob job)
        {
            if(m_ActiveJobs.Remove(job))
            {
                m_VisibleJobs.Add(job);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The visible list is checked first, then the active list.
        /// </summary>
        public bool RemoveJob(OrderedJob job)
        {
            if(m_VisibleJobs.Remove(job))
                return true;
            if(m_ActiveJobs.Remove(job))
                return true;
            return false;
        }

        public bool IsInProgress(OrderedJob job)
        {
            return m_ActiveJobs.Contains(job);
        }
        #endregion
    }
}
