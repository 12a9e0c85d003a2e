/*
 * Job data that stores only a workshop ID, written and read as a single unsigned 32-bit value.
 */
using System.IO;
using Game;
using GameLibrary;
namespace Game
{
	public sealed class TinkerJobData : JobData
	{
		/// <summary>
		/// Kept as a raw ID rather than an entity reference, so no lookup happens on load.
		/// </summary>
		private uint mWorkshopID;
		public TinkerJobData(uint workshopID)
		{
			this.mWorkshopID = workshopID;
		}
		public TinkerJobData(BinaryReader reader)
		{
			this.mWorkshopID = reader.ReadUInt32();
		}
		public uint WorkshopID
		{
			get
			{
				return this.mWorkshopID;
			}
		}
		public override void Serialize(BinaryWriter writer)
		{
			writer.Write(this.mWorkshopID);
		}
	}
}
