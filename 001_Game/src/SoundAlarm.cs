/*
 * Job that switches the fortress lockdown on or off. The wanted state is stored as a bool and
 * saved after the base job fields. On completion that value is written to the fortress's LockDown.
 * On clearing or completing, an AlarmBell embedded in the cell's wall is told to drop this job.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    public sealed class SoundAlarm
        : Job
    {
        /// <summary>
        /// Lockdown state to apply on completion: true turns it on, false turns it off.
        /// </summary>
        private bool mAlarmStatus;
        #region Constructors
        public SoundAlarm(Vector3 position, bool alarmStatus)
            : base(JobType.SoundAlarm, position, false, 1f, 0)
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
            mAlarmStatus = alarmStatus;
        }

        public SoundAlarm(BinaryReader reader)
            : base(reader)
        {
            mAlarmStatus = reader.ReadBoolean();
        }

        public bool AlarmStatus
        {
            get { return mAlarmStatus; }
        }
        #endregion
        #region Serialization

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mAlarmStatus);
        }
        #endregion
        #region Job Functions

        /// <summary>
        /// Lets the bell forget this job when the job is cleared, as Complete does.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            if (cell.EmbeddedWall is AlarmBell)
            {
                AlarmBell bell = cell.EmbeddedWall as AlarmBell;
                bell.RemovingJob(this);
            }
        }
        #endregion
        #region Update

        public override void Complete(Character character)
        {
            base.Complete(character);
            // Sets lockdown straight to the stored value instead of toggling it.
            GnomanEmpire.Instance.Fortress.LockDown.Value = mAlarmStatus;

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            if (cell.EmbeddedWall is AlarmBell)
            {
                AlarmBell bell = cell.EmbeddedWall as AlarmBell;
                bell.RemovingJob(this);
            }
        }
        #endregion
    }
}
