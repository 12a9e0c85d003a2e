/*
 * Holds the ID of the faction an insult job targets, and saves or loads it as one unsigned 32-bit
 * value.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Game.GUI;

namespace Game
{
    public sealed class SendInsultJobData : JobData
    {
        private uint mFactionID;
        public SendInsultJobData(uint factionID)
        {
            mFactionID = factionID;
        }

        /// <summary>
        /// Must read exactly what Serialize writes, so any new field needs the same order in both
        /// places.
        /// </summary>
        public SendInsultJobData(System.IO.BinaryReader reader)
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
