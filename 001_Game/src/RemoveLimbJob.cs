/*
 * Takes an artificial limb off the patient lying in the medical bed at the job's cell. The job
 * needs no components. Progress uses the same bed checks and the same timing as limb installation.
 * Complete asks the patient's body which limb should come off, and uninstalls it.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Remove an artificial limb from a patient.
    /// </summary>
    public sealed class RemoveLimbJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RemoveLimbJob(Vector3 position)
            : base(JobType.RemoveLimb, position, false, 1.0f, 0)
        {
            mSkillUsed = CharacterSkillType.Medic.ToString();
            mAttributeUsed = CharacterAttributeType.Curiosity;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RemoveLimbJob(System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Serializes the job.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        /// <summary>
        /// Cancel the job and put it back on the queue.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(Position);
            // ProposedJob is reset only on a cell that still carries a designation.
            if (cell.HasDesignation())
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Override so we can deal with progression of a patient recuperating
        /// from surgery.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            Construction bed = cell.EmbeddedWall as Construction;
            if (bed == null || !bed.Claimed)
            {
                this.Cancel();
                return false;
            }
            else
            {
                // Progress stays still until the bed's claimant is on the bed itself.
                if (bed.ClaimedBy.Position == bed.Position)
                {
                    dt *= 0.1667f * character.SkillModifier(mSkillUsed) * character.AttributeLevel(mAttributeUsed) / mDifficulty;
                    mProgression += dt;
                }
            }
            return (mProgression > mDifficulty);
        }

        /// <summary>
        /// Called when the job is completed.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            // No component check is made here. If the bed is gone, unclaimed or empty, nothing
            // happens after base.Complete, not even experience gain.
            Construction bed = cell.EmbeddedWall as Construction;
            if (bed == null || !bed.Claimed)
            {
                return;
            }
            else
            {
                if (bed.ClaimedBy.Position != bed.Position)
                {
                    return;
                }
            }
            // A null result means no limb needs removal. The patient's need goal is still cleared
            // and the worker is still rewarded.
            Item limb = bed.ClaimedBy.Body.NeedsArtificialLimbRemoved();
            if (limb != null)
            {
                bed.ClaimedBy.Body.UninstallArtificialLimb(limb);
            }
            bed.ClaimedBy.CurrentNeedGoal = null;
            // The reward is 10 × mDifficulty for each attribute, the same as installing a limb.
            character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 10 * mDifficulty); 
            character.IncreaseAttribute(CharacterAttributeType.Curiosity, 10 * mDifficulty); 
            IncreaseSkills(character);
        }
    }
}
