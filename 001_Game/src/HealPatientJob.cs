using System;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Heals a patient. This job is created whenever a construction that is 
    /// a medical bed is attached to a character. The job fails/resets if the 
    /// construction or character is destroyed.
    /// </summary>
    public sealed class HealPatientJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HealPatientJob(Vector3 position)
            : base(JobType.HealPatientJob, position, false, 1.0f, 0)
        {
            mSkillUsed = CharacterSkillType.Medic.ToString();
            // Intelligence scales the progress rate in Progress, together with the Medic skill.
            mAttributeUsed = CharacterAttributeType.Curiosity;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HealPatientJob(System.IO.BinaryReader reader)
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
            // The proposed job is released only when the cell still has a designation.
            if (cell.HasDesignation())
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Returns true if the job has finished.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            Construction c = cell.EmbeddedWall as Construction;
            // Bed removed or no longer occupied: the job cancels and reports unfinished.
            if (c == null || !c.Claimed)
            {
                this.Cancel();
                return false;
            }
            else
            {
                // Progress builds only while the patient lies on the bed.
                if (c.ClaimedBy.Position == c.Position)
                {
                    // Each unit of dt adds 0.1667 × skill modifier × attribute level ÷ difficulty.
                    // At difficulty 1 with both factors at 1, finishing takes about 6 units of
                    // time.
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
            // Bed and patient are checked again, since either can change between the last Progress
            // and Complete.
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
                // The patient's need goal is cleared so the patient stops waiting on the bed.
                c.ClaimedBy.HealDestroyedBodySection();
                c.ClaimedBy.CurrentNeedGoal = null;
                foreach (Item item in ClaimedComponents)
                {
                    item.Cell().RemoveObject(item);
                    item.Destroy();
                }
                // Experience grows with job difficulty: 10 × mDifficulty for each attribute.
                character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 10 * mDifficulty);
                character.IncreaseAttribute(CharacterAttributeType.Curiosity, 10 * mDifficulty);
                IncreaseSkills(character);
            }
        }
    }
}
