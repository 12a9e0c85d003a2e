using System.IO;

namespace Game
{
    /// <summary>
    /// A community room whose beds take in the wounded. Hospitals are searched by Priority (lower
    /// first), and a suspended hospital offers no bed and no job.
    /// </summary>
    public sealed class Hospital : CommunityRoom
    {
        private int mPriority;
        private bool mSuspended;

        public Hospital(RoomType type, int level) : base(type, level)
        {
            mPriority = 1;
            mSuspended = false;
        }

        public Hospital(BinaryReader reader) : base(reader)
        {
            mPriority = reader.ReadInt32();
            mSuspended = reader.ReadBoolean();
        }

        public int Priority
        {
            get { return mPriority; }
            set { mPriority = value; }
        }

        public bool Suspended
        {
            get { return mSuspended; }
            set { mSuspended = value; }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mPriority);
            writer.Write(mSuspended);
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.HospitalUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }
    }
}
