/*
 * Switches a steam engine through ToggleEngine when the job completes. The engine is the power
 * source in its PowersourceJobData, cast to SteamEngine. The data follows the base state in the
 * save stream and is written and read in the same order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class ToggleEngineJob : Job
	{
		public ToggleEngineJob(Vector3 position, PowersourceJobData data) : base(JobType.ToggleEngine, position, false, 1, 1, data, false)
		{
		}
		public ToggleEngineJob(BinaryReader reader) : base(reader)
		{
			this.mData = new PowersourceJobData(reader);
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			this.mData.Serialize(writer);
		}
		public override void Complete(Character character)
		{
			base.Complete(character);
			SteamEngine steamEngine = this.PowersourceJobData.Powersource as SteamEngine;
			steamEngine.ToggleEngine();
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
