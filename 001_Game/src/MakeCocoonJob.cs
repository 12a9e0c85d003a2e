/*
 * Job whose completion lets a completing Beetle lay an egg; other characters only get the base
 * completion. It is built either at a position with pooled settings or from a saved stream, and
 * loading clears it from its cell's proposed slot.
 */
namespace Game
{
    public sealed class MakeCocoonJob : Job
    {
        public MakeCocoonJob(Microsoft.Xna.Framework.Vector3 position)
            : base((GameLibrary.JobType)A.ConstantPool.GetInt32(67408), position, A.ConstantPool.GetInt32(67412) != 0, A.ConstantPool.GetSingle(67416), A.ConstantPool.GetInt32(67420), null, A.ConstantPool.GetInt32(67424) != 0)
        {
            // Only the position constructor assigns the attribute used; the reader constructor
            // does not set it here.
            this.mAttributeUsed = (GameLibrary.CharacterAttributeType)A.ConstantPool.GetInt32(67428);
        }

        public MakeCocoonJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(this.Position);
            // A loaded job that its cell still lists as proposed is removed from that slot.
            if (mapCell.ProposedJob == this)
            {
                mapCell.ProposedJob = null;
            }
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            // The as-cast yields null for any non-Beetle, which ends completion after the base
            // step.
            Beetle beetle = character as Beetle;
            if (beetle == null)
            {
                return;
            }
            beetle.LayEgg();
        }
    }
}
