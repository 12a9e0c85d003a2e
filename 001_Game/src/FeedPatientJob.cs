using System;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Feeds a patient. This job is created whenever a construction that is 
    /// a medical bed is attached to a character. The job fails/resets if the 
    /// construction or character is destroyed.
    /// </summary>
    public sealed class FeedPatientJob : Job
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FeedPatientJob(Vector3 position)
            : base(JobType.FeedPatientJob, position, false, 1.0f, 0)
        {
            mSkillUsed = CharacterSkillType.Medic.ToString();
            // Intelligence scales the progress rate in Progress, together with the Medic skill.
            mAttributeUsed = CharacterAttributeType.Curiosity;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FeedPatientJob(System.IO.BinaryReader reader)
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
                if (c.ClaimedBy.Position == c.Position)
                {
                    // Same rate as healing: at difficulty 1 with unit skill and attribute, about 6
                    // units of time.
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
                // Only the first claimed item is eaten by the patient; every claimed item is then
                // removed from its cell and destroyed.
                c.ClaimedBy.ConsumeItem(ClaimedComponents[0]);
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
