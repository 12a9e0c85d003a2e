/*
 * Job that has a character take apart an automaton. It keeps a reference to the automaton, which
 * is saved as its entity ID. Claiming or cancelling the job also claims or abandons the automaton.
 * Progress builds up only while the automaton stands on the job's cell, and the job cancels itself
 * once the automaton's need goal is no longer a Workshop. On completion the automaton is always
 * abandoned, but it is disassembled only if it is still in place.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    public sealed class DisassembleAutomatonJob
        : Job
    {
        protected Automaton mAutomaton;

        #region Constructor

        public DisassembleAutomatonJob(Vector3 position, Automaton automaton)
            : base(JobType.DisassembleAutomaton, position, false, 1f, 0, null, true)
        {
            mAutomaton = automaton;
            mAttributeUsed = CharacterAttributeType.Curiosity;
        }

        /// <summary>
        /// Resolves the saved entity ID back into an Automaton. It also detaches this job from the
        /// cell's ProposedJob slot if that slot refers to it.
        /// </summary>
        public DisassembleAutomatonJob(BinaryReader reader)
            : base(reader)
        {
            mAutomaton = GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Automaton;
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            if (cell.ProposedJob == this)
                cell.ProposedJob = null;
        }
        #endregion
        #region Serialization
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mAutomaton.ID);
        }
        #endregion
        #region Job Functions
        public override void Claim(Character character)
        {
            base.Claim(character);

            mAutomaton.Claim(character);
        }

        public override void Cancel()
        {
            base.Cancel();

            mAutomaton.Abandon();
        }
        #endregion
        #region Update
        public override bool Progress(Character character, float dt)
        {
            GnomanEmpire.Instance.Map.GetCell(Position);

            if (Position == mAutomaton.Position)
            {
                // Each tick adds dt × JOB_PROGRESSION_PER_SECOND × skill modifier × attribute
                // level ÷ difficulty. For example, with skill and attribute at 1 and a difficulty
                // of 2, progression gains half the base rate. The job finishes once progression
                // exceeds the difficulty.
                dt *= GameConstants.JOB_PROGRESSION_PER_SECOND * character.SkillModifier(mSkillUsed) * character.AttributeLevel(mAttributeUsed) / mDifficulty;
                mProgression += dt;
            }

            // Progress still returns the completion test after the job has been cancelled.
            if (!(mAutomaton.CurrentNeedGoal is Workshop))
            {
                Cancel();
            }

            return mProgression > mDifficulty;
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            // The automaton is released before the position check, so it is abandoned even when it
            // has moved away.
            mAutomaton.Abandon();
            GnomanEmpire.Instance.Map.GetCell(Position);

            if (mAutomaton.Position == Position)
            {
                mAutomaton.Disassemble();

                // Gains are Focus and Fitness, scaled by difficulty, and are given only when
                // disassembly happens.
                character.IncreaseAttribute(CharacterAttributeType.Focus, GameConstants.JOB_WISDOM_PER_UNIT_DIFFICULTY * mDifficulty);
                character.IncreaseAttribute(CharacterAttributeType.Fitness, GameConstants.JOB_STRENGTH_PER_UNIT_DIFFICULTY * mDifficulty);

                IncreaseSkills(character);
            }
        }
        #endregion
    }
}
