/*
 * Digs out the wall at one map cell. The position constructor multiplies the base difficulty by
 * the strength of the wall's material, plus the strength of an embedded mineral if there is one.
 * It also picks a heavy or a soft chopping sound, depending on whether the wall is metal. Complete
 * removes the wall and trains the worker.
 */
using System;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Game
{
    /// <summary>
    /// A mining job
    /// </summary>
    public sealed class MineJob : OrderedJob
    {
        /// <summary>
        /// Create a new mining job
        /// </summary>
        public MineJob(Vector3 position)
            : base(JobType.Mine, position, false, JobConstants.JOB_AVERAGE_AMT, JobConstants.JOB_AVERAGE_TIME)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            float strength = defs.MaterialDef(cell.Wall).Strength;
            if (cell.HasEmbeddedWall())
            {
                Mineral mineral = cell.EmbeddedWall as Mineral;
                if (mineral != null)
                    strength += defs.MaterialDef(mineral.MaterialID).Strength;
            }
            // For example, a wall of strength 2 holding a mineral of strength 3 multiplies
            // mDifficulty by 5.
            mDifficulty *= strength;

            mAttributeUsed = CharacterAttributeType.Fitness;

            if (defs.MaterialDef(cell.Wall).Type == MaterialType.Metal)
                mSFX = new SFXEvent("chop_heavy", mPosition);
            else
                mSFX = new SFXEvent("chop_soft", mPosition);
        }

        /// <summary>
        /// Only the sound is rebuilt here; mDifficulty is not scaled by material strength again.
        /// </summary>
        public MineJob(BinaryReader reader)
            : base(reader)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            GameDefs defs = GnomanEmpire.Instance.GameDefs;

            if (defs.MaterialDef(cell.Wall).Type == MaterialType.Metal)
                mSFX = new SFXEvent("chop_heavy", mPosition);
            else
                mSFX = new SFXEvent("chop_soft", mPosition);
        }

        public override Item FindTool()
        {
            if (!ToolRequired())
                return null;
            // The search starts from mClaimedBy's position, so the job must already be claimed.
            return GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(mClaimedBy.Position, mRequiredTool, Map.ANY, ItemQuality.Average, true, true);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            GnomanEmpire.Instance.Map.RemoveWall(Position);
            // The fitness gain scales with mDifficulty, so harder rock trains more.
            if (character != null)
            {
                character.IncreaseAttribute(CharacterAttributeType.Fitness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                IncreaseSkills(character);
            }
        }
    }
}
