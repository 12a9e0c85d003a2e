namespace Game
{
    public sealed class MakeCocoonJob : Job
    {
        public MakeCocoonJob(Microsoft.Xna.Framework.Vector3 position)
            : base((GameLibrary.JobType)A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67408), position, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67412) != 0, A.c06e20ef4ff40d34b3efb1fbaea234a1b.c4d14004e36fb94c7a25cae5c71e848e5(67416), A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67420), null, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67424) != 0)
        {
            this.mAttributeUsed = (GameLibrary.CharacterAttributeType)A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67428);
        }

        /// <summary>
        /// A loaded job clears itself from its cell's proposed job so the cell is not left pointing
        /// at it.
        /// </summary>
        public MakeCocoonJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(this.Position);
            if (mapCell.ProposedJob == this)
            {
                mapCell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Only a beetle lays an egg on completion; any other character just finishes the base job.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);
            Beetle beetle = character as Beetle;
            if (beetle == null)
            {
                return;
            }
            beetle.LayEgg();
        }
    }
}
