/*
 * Lets the player start or cancel an alarm by managing a single SoundAlarm job at the bell's
 * position. ToggleAlarm either creates the job and posts it to the fortress job board or asks the
 * held job to remove itself. RemovingJob drops the held reference only when it is given that same
 * job. The job is not written by Serialize, so after loading the reference is rebuilt from the
 * proposed job on the bell's map cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
	public sealed class AlarmBell : Construction
	{
		#region Fields

		SoundAlarm mAlarmJob = null;

		#endregion

		public AlarmBell(Vector3 position,string constructionID, List<Item> components)
			: base(position, constructionID, components)
		{
		}

		public AlarmBell(System.IO.BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
		}

		public override void Serialize(System.IO.BinaryWriter writer)
		{
			base.Serialize(writer);
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

			var map = GnomanEmpire.Instance.Map;

			var cell = map.GetCell(Position);

			if (cell != null)
				mAlarmJob = cell.ProposedJob as SoundAlarm;
		}

		public override int TypeID()
		{
			return (int)GameEntityType.AlarmBell;
		}

		public override void ShowDetailsUI()
		{
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.ViewAlarmBellUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
		}

		public void ToggleAlarm()
		{
			if (mAlarmJob == null)
			{
				// The flag passed is the inverse of the fortress lock-down state: true when not
				// locked down, false when it is.
				mAlarmJob = new SoundAlarm(Position, GnomanEmpire.Instance.Fortress.LockDown == true ? false : true);
				GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mAlarmJob);
			}
			else
			{
				// mAlarmJob is not cleared here; it stays set until RemovingJob is called with
				// this same job.
				mAlarmJob.RemoveJob();
			}
		}

		public void RemovingJob(SoundAlarm job)
		{
			if (mAlarmJob == job)
				mAlarmJob = null;
		}

		protected override string MaterialAtIndex(int index)
		{
			var allComponents = mComponents[0].History.Components;

			if (index >= 0 && index < allComponents.Count)
			{
				// Moves past entries whose ItemID matches the previous entry's, e.g. ItemIDs [A,
				// A, B] with index 1 steps to 2 and returns B's material; indexes out of range
				// fall back to MaterialID.
				while (index > 0 && index < allComponents.Count && allComponents[index].ItemID == allComponents[index - 1].ItemID)
				{
					index += 1;

				}
				if (index < allComponents.Count)
					return allComponents[index].MaterialID;
			}

			return MaterialID;
		}
	}
}
