/*
 * Holds one map position for a guard to defend, either created fresh or restored from a save
 * stream. It has no drawing of its own, and loading clears any proposed-job link its cell holds to
 * it.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.IO;

namespace Game
{
    public sealed class DefendOrder : Job
    {
        public DefendOrder(Vector3 pos)
            : base(JobType.DefendOrder, pos, false, 1f, 0, null, false)
        {

        }

        public DefendOrder(BinaryReader reader)
            : base(reader)
        {
            var prCell = GnomanEmpire.Instance.Map.GetCell(this.Position);
            // A cell whose proposed job is this loaded order is reset to null.
            if (prCell.ProposedJob == this)
                prCell.ProposedJob = null;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            // don't draw it besides from the Ui drawbatch
        }
    }
}
