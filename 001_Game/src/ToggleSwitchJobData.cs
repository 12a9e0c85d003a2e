/*
 * Holds the switch a job acts on. On save the switch becomes its entity ID, or 0 when it is null.
 * On load the ID is resolved back through the entity manager, giving null if the entity is not a
 * ToggleSwitch.
 */
using System.IO;
using Game;
using GameLibrary;
namespace Game
{
	public sealed class ToggleSwitchJobData : JobData
	{
		private ToggleSwitch mToggleSwitch;
		public ToggleSwitchJobData(ToggleSwitch toggleSwitch)
		{
			this.mToggleSwitch = toggleSwitch;
		}
		public ToggleSwitchJobData(BinaryReader reader)
		{
			this.mToggleSwitch = (GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as ToggleSwitch);
		}
		public ToggleSwitch ToggleSwitch
		{
			get
			{
				return this.mToggleSwitch;
			}
		}
		public override void Serialize(BinaryWriter writer)
		{
			writer.Write((this.mToggleSwitch != null) ? this.mToggleSwitch.ID : 0u);
		}
	}
}
