/*
 * Defines a training order job that keeps its training grounds in TrainJobData. It saves that data
 * after the base job fields and reads it back in the same order. Loading also clears the cell's
 * proposed job when it is this order, and the job draws nothing itself.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.IO;

namespace Game
{
    public sealed class TrainOrder : Job
    {
        public TrainOrder(Vector3 pos, TrainingGrounds trainingGrounds)
            : base(JobType.TrainOrder, pos, false, 1f, 0, new TrainJobData(trainingGrounds), false)
        {
            
        }

        public TrainOrder(BinaryReader reader)
            : base(reader)
        {
            // The data follows the base fields in the stream, so this read must come after
            // base(reader), matching the order in Serialize.
            mData = new TrainJobData(reader);
            var prCell = GnomanEmpire.Instance.Map.GetCell(this.Position);
            if (prCell.ProposedJob == this)
                prCell.ProposedJob = null;
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        public override bool Progress(Character character, float dt)
        {
            // we never receive visits
            return false;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            // don't draw it besides from the Ui drawbatch
        }

        private TrainJobData trainJobData
        {
            get { return Data as TrainJobData; }
        }
    }
}
