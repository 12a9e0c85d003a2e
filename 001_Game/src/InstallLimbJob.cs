/*
 * Installs one artificial limb item on the patient lying in the medical bed at the job's cell. The
 * constructor makes that item the job's only required component and the next one to fetch. Claim
 * then keeps the job only while the worker can hold that item. Progress moves forward only while
 * the bed's claimant is on the bed, and cancels the job when the bed is gone or unclaimed.
 * Complete checks the same bed conditions again before it asks the patient's body to take the
 * limb.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Installs an artificial limb on a patient.
    /// </summary>
    public sealed class InstallLimbJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstallLimbJob(Vector3 position, Item item)
            : base(JobType.InstallLimb, position, false, 1.0f, 0)
        {
            mSkillUsed = CharacterSkillType.Medic.ToString();
            mAttributeUsed = CharacterAttributeType.Curiosity;
            RequiredComponents.Add(new JobComponent(item.ItemID, item.MaterialID));
            // The limb was chosen by the caller, so the worker fetches that exact item and not
            // just any item with the same ID and material.
            SetNextComponent(item);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InstallLimbJob(System.IO.BinaryReader reader)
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
            // The cell's proposed job is cleared only when the cell still has a designation.
            if (cell.HasDesignation())
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Override.
        /// </summary>
        public override void Claim(Character character)
        {
            base.Claim(character);
            // If nothing is claimed, or the first item is held by another character, the worker's
            // claim is dropped and the whole job is removed instead of put back.
            if (mClaimedComponents.Count == 0 ||
                 (mClaimedComponents[0].Claimed == true &&
                 mClaimedComponents[0].ClaimedBy != character))
            {
                mClaimedBy = null;
                RemoveJob();
                return;
            }
            foreach (Item item in mClaimedComponents)
            {
                item.Claim(character);
            }
        }

        /// <summary>
        /// Override so we can deal with progression of a patient recuperating
        /// from surgery.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            Construction c = cell.EmbeddedWall as Construction;
            if (c == null || !c.Claimed)
            {
                this.Cancel();
                return false;
            }
            else
            {
                // Time spent before the patient lies down adds no progress. With a skill modifier
                // of 1, an attribute level of 1 and mDifficulty 1, each unit of dt adds 0.1667, so
                // about 6 units are needed. With mDifficulty 2 it takes about 24, because
                // difficulty divides the rate and also sets the target.
                if (c.ClaimedBy.Position == c.Position)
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
            // If the components were not gathered, only base.Complete runs.
            if (AreComponentsGathered() == true)
            {
                Construction c = cell.EmbeddedWall as Construction;
                if (c == null || !c.Claimed)
                {
                    return;
                }
                else
                {
                    if (c.ClaimedBy.Position != c.Position)
                    {
                        return;
                    }
                }
                // When the install returns false, the items stay where they are and stay claimed.
                // The patient's need goal is still cleared and the worker still gains experience.
                if (c.ClaimedBy.Body.InstallArtificialLimb(mClaimedComponents[0]) == true)
                {
                    foreach (Item item in ClaimedComponents)
                    {
                        item.Cell().RemoveObject(item);
                    }
                    // Element 0 is the installed limb. Element 1, when present, is claimed for
                    // the patient.
                    mClaimedComponents[0].Abandon();
                    if (mClaimedComponents.Count > 1)
                    {
                        mClaimedComponents[1].Claim(c.ClaimedBy);
                    }
                    // Dropping element 0 stops the job from treating the installed limb as one of
                    // its components.
                    mClaimedComponents.RemoveAt(0);
                }
                c.ClaimedBy.CurrentNeedGoal = null;
                // Experience grows with difficulty: mDifficulty 1 gives 10 points to each
                // attribute.
                character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 10 * mDifficulty); 
                character.IncreaseAttribute(CharacterAttributeType.Curiosity, 10 * mDifficulty); 
                IncreaseSkills(character);
            }
        }
    }
}
