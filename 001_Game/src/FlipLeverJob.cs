/*
 * A job that flips a lever. On completion it toggles the ToggleSwitch held in its
 * ToggleSwitchJobData and plays the lever sound at the job position. Its save record is the base
 * job state followed by the switch reference, read back in the same order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class FlipLeverJob : Job
	{
		public FlipLeverJob(Vector3 position, ToggleSwitchJobData data) : base(JobType.FlipLever, position, false, 1, 1, data, false)
		{
		}
		public FlipLeverJob(BinaryReader reader) : base(reader)
		{
			this.mData = new ToggleSwitchJobData(reader);
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			this.mData.Serialize(writer);
		}
		public override void Complete(Character character)
		{
			base.Complete(character);
			this.ToggleSwitchJobData.ToggleSwitch.Toggle();
			GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("game/item_lever_01", this.Position);
		}
		private ToggleSwitchJobData ToggleSwitchJobData
		{
			get
			{
				return base.Data as ToggleSwitchJobData;
			}
		}
	}
}
