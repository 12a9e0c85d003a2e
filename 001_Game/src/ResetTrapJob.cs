/*
 * A job that re-arms a set-off trap. Its TrapJobData is saved right after the base job fields and
 * read back in that order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Re-arms a trap that has been set off.
    /// </summary>
    public sealed class ResetTrapJob : Job
    {
        public ResetTrapJob(Vector3 position, TrapJobData data)
            : base(JobType.ResetTrap, position, false, 1f, 0, data, true)
        {
        }

        public ResetTrapJob(BinaryReader reader)
            : base(reader)
        {
            mData = new TrapJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            Trap trap = (Data as TrapJobData).Trap;
            // When the data holds no trap, the base completion has already run, but there is no
            // reset and no skill gain.
            if (trap == null)
                return;
            trap.Reset();
            IncreaseSkills(character);
        }
    }
}
