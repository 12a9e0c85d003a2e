/*
 * Describes a job to build a downward ramp from a BuildConstructionJobData, which is written after
 * the base job data and read back in the same order. It also supplies the build UI window and the
 * names shown for the job.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;
using Game.GUI;

namespace Game
{
    /// <summary>
    /// Creates a BuildRampDown Job instance with options set.
    /// </summary>
    public sealed class BuildRampDownJob : Job
    {
        public BuildRampDownJob(Microsoft.Xna.Framework.Vector3 position, BuildConstructionJobData data)
            : base(JobType.BuildRampDown, position, false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildWell).Time, 0, data, false)
        {
            mAdjacentComponents = false;
            mAttributeUsed = CharacterAttributeType.Count;
        }

        public BuildRampDownJob(BinaryReader reader)
            : base(reader)
        {
            // The construction data follows the base job fields in the stream, matching the order
            // in which Serialize writes them, so the two must change together.
            mData = new BuildConstructionJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        public override string JobName()
        {
            BuildConstructionJobData jobData = this.JobData;
            // JobData is an as-cast, so it is also null when Data holds a different JobData type;
            // a placeholder name is returned in either case.
            if (jobData == null)
            {
                return "!!NO JOB NAME!!";
            }
            // The shown name uses the construction's group name, not its individual ID.
            return String.Format("Build {0}", Construction.GroupName(jobData.ConstructionID));
        }

        public override string JobActionName()
        {
            BuildConstructionJobData jobData = this.JobData;
            if (jobData == null)
            {
                return "!!NO JOB DESC!!";
            }
            return String.Format("Building {0}", Construction.GroupName(jobData.ConstructionID));
        }

        private BuildConstructionJobData JobData
        {
            get
            {
                return this.Data as BuildConstructionJobData;
            }
        }
    }
}
