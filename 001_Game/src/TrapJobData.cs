using System.IO;

namespace Game
{
    /// <summary>
    /// The trap a reset job is for. Saved as the trap's entity ID (0 for none); a trap gone from the save loads
    /// as null, and JobBoard drops such jobs.
    /// </summary>
    public sealed class TrapJobData : JobData
    {
        private Trap mTrap;

        public TrapJobData(Trap trap)
        {
            mTrap = trap;
        }

        public TrapJobData(BinaryReader reader)
        {
            mTrap = GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Trap;
        }

        public Trap Trap { get { return mTrap; } }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mTrap == null ? 0u : mTrap.ID);
        }
    }
}
