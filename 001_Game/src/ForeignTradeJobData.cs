using System.IO;

namespace Game
{
    public sealed class ForeignTradeJobData : JobData
    {
        /// <summary>
        /// The faction the caravan trades with; its ID is the only state this data holds, so it is all that is saved.
        /// </summary>
        private uint mFactionID;

        public ForeignTradeJobData(uint factionID)
        {
            mFactionID = factionID;
        }

        /// <summary>
        /// This reads back the single uint written by Serialize. Their formats must match.
        /// </summary>
        public ForeignTradeJobData(BinaryReader reader)
        {
            mFactionID = reader.ReadUInt32();
        }

        public uint FactionID
        {
            get
            {
                return mFactionID;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mFactionID);
        }
    }
}
