/*
 * Holds one item a job needs and saves it to a binary stream. The fields are written as item ID,
 * material ID, then quality as an int, and the reader constructor reads them back in that same
 * order.
 */
using System.IO;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// One item a job needs: its item ID, material ID (Item.ANYMATERIAL for any) and least
    /// quality.
    /// </summary>
    public sealed class JobComponent
    {
        private string mItemID;
        private string mMaterialID;
        private ItemQuality mQuality;

        public JobComponent(string itemID, string materialID)
        {
            mItemID = itemID;
            mMaterialID = materialID;
            // Starts at Poor until a caller raises the least quality through the Quality setter.
            mQuality = ItemQuality.Poor;
        }

        public JobComponent(BinaryReader reader)
        {
            mItemID = reader.ReadString();
            mMaterialID = reader.ReadString();
            mQuality = (ItemQuality)reader.ReadInt32();
        }

        public string ItemID { get { return mItemID; } }

        public string MaterialID { get { return mMaterialID; } }

        public ItemQuality Quality
        {
            get { return mQuality; }
            set { mQuality = value; }
        }

        /// <summary>
        /// The write order must match the BinaryReader constructor, or loading reads the fields
        /// misaligned.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mItemID);
            writer.Write(mMaterialID);
            writer.Write((int)mQuality);
        }
    }
}
