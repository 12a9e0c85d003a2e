/*
 * Holds the power source a job acts on and saves it as an entity ID, which is resolved again
 * through the entity manager on load.
 */
using System.IO;
using Game;
using GameLibrary;
namespace Game
{
	public sealed class PowersourceJobData : JobData
	{
		private Powersource mPowersource;
		public PowersourceJobData(Powersource powersource)
		{
			this.mPowersource = powersource;
		}
		public PowersourceJobData(BinaryReader reader)
		{
			// An ID that resolves to an entity that is not a Powersource gives null through the as
			// cast.
			this.mPowersource = (GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Powersource);
		}
		public Powersource Powersource
		{
			get
			{
				return this.mPowersource;
			}
		}
		public override void Serialize(BinaryWriter writer)
		{
			// A null source is written as ID 0.
			writer.Write((this.mPowersource != null) ? this.mPowersource.ID : 0u);
		}
	}
}
