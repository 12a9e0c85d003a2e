using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Tears down what was built on a cell: a workshop, else a construction standing in the cell,
    /// else a constructed wall or floor. A wall is worked on from a neighbouring cell.
    /// </summary>
    public sealed class DeconstructJob : Job
    {
        public DeconstructJob(Vector3 position)
            : base(JobType.Deconstruct, position, GnomanEmpire.Instance.Map.GetCell(position).HasWall(), 1f, 0)
        {
        }

        public DeconstructJob(BinaryReader reader)
            : base(reader)
        {
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            if (cell.EmbeddedWall is Workshop)
            {
                (cell.EmbeddedWall as Workshop).Deconstruct();
            }
            else
            {
                Construction construction = cell.Objects.Find(obj => obj is Construction) as Construction;
                if (construction == null)
                    construction = (cell.EmbeddedWall as Construction) ?? (cell.EmbeddedFloor as Construction);
                if (construction == null)
                    return;
                construction.Deconstruct();
            }
            IncreaseSkills(character);
        }
    }
}
