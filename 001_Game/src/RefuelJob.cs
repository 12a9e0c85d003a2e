/*
 * Refuels a steam engine. Each claimed fuel item is removed from its cell and from fortress stock,
 * then fed to the engine referenced by the job's PowersourceJobData. Components are set to be
 * delivered to an adjacent cell.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class RefuelJob : Job
	{
		public RefuelJob(Vector3 position, PowersourceJobData data) : base(JobType.Refuel, position, false, 1, 1, data, true)
		{
			this.AdjacentComponents = true;
		}
		public RefuelJob(BinaryReader reader) : base(reader)
		{
			// Saves at version 23 or later carry the power source record. Below that version none
			// is stored, so the engine is taken from the wall embedded in the job's cell instead.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 23u)
			{
				this.mData = new PowersourceJobData(reader);
				return;
			}
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(this.Position);
			SteamEngine steamEngine = cell.EmbeddedWall as SteamEngine;
			this.mData = new PowersourceJobData(steamEngine);
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			this.mData.Serialize(writer);
		}
		public override void Complete(Character character)
		{
			base.Complete(character);
			// The power source is cast to SteamEngine, and all fuel goes to that engine.
			SteamEngine steamEngine = this.PowersourceJobData.Powersource as SteamEngine;
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			foreach (Item fuel in this.ClaimedComponents)
			{
				fuel.Cell().RemoveObject(fuel);
				fortress.RemoveItem(fuel);
				steamEngine.AddFuel(fuel);
			}
		}
		private PowersourceJobData PowersourceJobData
		{
			get
			{
				return base.Data as PowersourceJobData;
			}
		}
	}
}
