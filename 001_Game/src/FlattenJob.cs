/*
 * Defines the job of removing a ramp from a cell, using the worker's fitness. Both constructors
 * choose a stone strike sound or a wood hit sound from the material of the cell's wall. Completion
 * deconstructs any ramp found there, then rewards the worker's fitness and skills.
 */
using System;
using Microsoft.Xna.Framework;
using GameLibrary;
using System.IO;
using Color = Microsoft.Xna.Framework.Color;

namespace Game
{
    public sealed class FlattenJob : Job
    {
        public FlattenJob(Vector3 position) :
            base(JobType.RemoveRamp, position, true, JobConstants.JOB_AVERAGE_AMT, 25)
        {
            mAttributeUsed = CharacterAttributeType.Fitness;

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(Position);

            // Any wall material whose type is not Stone falls through to the wood sound.
            if (gameDefs.MaterialDef(cell.Wall).Type == MaterialType.Stone)
            {
                mSFX = new SFXEvent("stonestrike", mPosition);
            }
            else
            {
                mSFX = new SFXEvent("woodhit", mPosition);
            }
        }
        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        public FlattenJob(BinaryReader reader) :
            base(reader)
        {
            // The sound is not read from the stream but chosen again from the cell's current wall
            // material, so the map must be loaded before jobs are deserialized.
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(Position);

            if (gameDefs.MaterialDef(cell.Wall).Type == MaterialType.Stone)
            {
                mSFX = new SFXEvent("stonestrike", mPosition);
            }
            else
            {
                mSFX = new SFXEvent("woodhit", mPosition);
            }
        }
        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;

            //remove the ramp on this cell, if there is one
            MapCell cell = map.GetCell(Position);

            // A cell with no ramp still completes the job and still rewards the character.
            if (cell.Ramp != null)
            {
                cell.Ramp.Deconstruct();
            }
            

            // The fitness gain grows with difficulty: with an mDifficulty of 2, fitness rises by
            // 50.
            character.IncreaseAttribute(CharacterAttributeType.Fitness, 25 * mDifficulty);
            this.IncreaseSkills(character);
        }
    }
}
