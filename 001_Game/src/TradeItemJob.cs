using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Job payload naming the market stall that receives the hauled item. Its serialized form is
    /// the workshop ID alone, as one uint.
    /// </summary>
    public sealed class TradeItemJobData : JobData
    {
        private uint mWorkshopID;

        //Use when setting up a new Job
        public TradeItemJobData(uint workshopID)
        {
            mWorkshopID = workshopID;
        }

        //Use when loading from disk
        public TradeItemJobData(BinaryReader reader)
        {
            // Reads exactly the four bytes Serialize writes, so the two must stay in step.
            mWorkshopID = reader.ReadUInt32();
        }

        public uint WorkshopID
        {
            get { return mWorkshopID; }
        }


        //Serialize
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mWorkshopID);
        }

    }

    public sealed class TradeItemJob : Game.Job
    {
        //Used from Job.Clone
        public TradeItemJob(Vector3 position, TradeItemJobData data)
            : base(JobType.TradeItem, position, false, 1f, 0, data , true)
        { }

        //Load from stream
        public TradeItemJob(BinaryReader reader) : base(reader)
        {
            // Base fields come first in the stream, so this must follow base(reader), matching the
            // order in Serialize.
            mData = new TradeItemJobData(reader);
        }


        //Save job as a stream
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Written after the base fields because the loading constructor reads them back in
            // that order.
            mData.Serialize(writer);
        }

        public override bool Progress(Character character, float dt)
        {
            // Sets progression past difficulty in one step, so the job finishes on the first
            // Progress call.
            mProgression = mDifficulty + dt;
            return true;
        }

        /// <summary>
        /// Call when the job had finished
        /// Be carefull here, job hasn't been released yet.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);

            var map = GnomanEmpire.Instance.Map;
            map.GetCell(Position);

            // A missing or wrongly typed payload ends completion here, with no stall update and no
            // skill gain.
            var jdata = GetData();
            if (jdata == null)
            {
                Console.WriteLine("TradeItemJobData is missing it's JobData");
                return;
            }

            if (AreComponentsGathered() == true)
            {
                var EntityManager = GnomanEmpire.Instance.EntityManager;



                //There is only one item claimed.
                var item = ClaimedComponents[0];
                //check first if item is still there
                if (item.Position == Position)
                {
                    // The cast gives null if the ID no longer names a MarketStall, and
                    // completion then ends here.
                    var workshop = EntityManager.Entity(jdata.WorkshopID) as MarketStall;
                    if (workshop == null)
                        return;
                    workshop.AddItemToTrade(item);

                    // Skill gain scales with difficulty, for example a difficulty of 2 gives 6.
                    character.IncreaseSkill(mSkillUsed, 3.0f * mDifficulty);
                }
            }
        }

        private TradeItemJobData GetData()
        {
            return Data as TradeItemJobData;
        }
    }
}
