/*
 * Reverses a pressure plate. Completion calls ToggleReversed on the ToggleSwitch in its data,
 * where FlipLeverJob calls Toggle on the same kind of data. The job is saved as the base job state
 * followed by the switch's entity ID.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class ReversePressurePlateJob : Job
	{
		public ReversePressurePlateJob(Vector3 position, ToggleSwitchJobData data) : base(JobType.ReversePressurePlate, position, false, 1, 1, data, false)
		{
		}
		public ReversePressurePlateJob(BinaryReader reader) : base(reader)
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
			this.ToggleSwitchJobData.ToggleSwitch.ToggleReversed();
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
