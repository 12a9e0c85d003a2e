using System;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Repairs a combat companion/sentery/assassin. This job is created whenever
    /// one of these automata has destroyed body parts. The job fails/resets if the
    /// automaton is destroyed.
    /// </summary>
    public sealed class RepairAutomatonJob : Job
    {
        /// <summary>
        /// Saved by entity ID and looked up again on load.
        /// </summary>
        protected Automaton mAutomaton;

        /// <summary>
        /// Constructor
        /// </summary>
        public RepairAutomatonJob(Vector3 position, Automaton automaton)
            : base(JobType.RepairAutomaton, position, false, 1.0f, 0, null, true)
        {
            mSkillUsed = CharacterSkillType.ArmorCrafting.ToString();
            mAutomaton = automaton;
            mAttributeUsed = CharacterAttributeType.Nimbleness;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RepairAutomatonJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            // The automaton is looked up by ID; a missing entity yields null.
            mAutomaton = GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Automaton;
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Override for serialize events
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mAutomaton.ID);
        }

        /// <summary>
        /// Claims the job
        /// </summary>
        public override void Claim(Character character)
        {
            base.Claim(character);
            // The automaton is claimed as well, so Cancel and Complete must abandon it.
            mAutomaton.Claim(character);
        }

        /// <summary>
        /// Cancel the job and put it back on the queue.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            mAutomaton.Abandon();
        }

        /// <summary>
        /// Returns true if the job has finished.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            GnomanEmpire.Instance.Map.GetCell(Position);
            // Progress builds only while the automaton stands at the job position.
            if (Position == mAutomaton.Position)
            {
                dt *= 0.1667f * character.SkillModifier(mSkillUsed) * character.AttributeLevel(mAttributeUsed) / mDifficulty;
                mProgression += dt;
            }
            // Once the automaton stops heading for a workshop, the job cancels, but the return
            // value is still based on progress.
            if (!(mAutomaton.CurrentNeedGoal is Workshop))
            {
                this.Cancel();
            }
            return (mProgression > mDifficulty);
        }

        /// <summary>
        /// Called when the job is completed.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);
            // The automaton is abandoned before the checks, so it is released even when the repair
            // does not apply.
            mAutomaton.Abandon();
            GnomanEmpire.Instance.Map.GetCell(Position);
            if (AreComponentsGathered() == true)
            {
                if (mAutomaton.Position == Position)
                {
                    foreach (Item item in ClaimedComponents)
                    {
                        // Each claimed item heals one wound on the automaton.
                        mAutomaton.HealWound(item);
                    }
                    mAutomaton.CurrentNeedGoal = null;
                    character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 10 * mDifficulty);
                    character.IncreaseAttribute(CharacterAttributeType.Curiosity, 10 * mDifficulty);
                    IncreaseSkills(character);
                }
            }
        }
    }
}
