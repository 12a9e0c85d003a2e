/*
 * A room shared by the kingdom, named after its room type, drawn on hover or when its settings
 * toggle is on, and opening a CommunityRoomUI window for itself.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// A room shared by the whole kingdom (great hall, dining room, ...); RoomManager keeps them
    /// by RoomType.
    /// </summary>
    public class CommunityRoom : Room
    {
        public CommunityRoom(RoomType type, int level) : base(type, level)
        {
            mColor = new Color(0, 96, 160, 128);
        }

        public CommunityRoom(BinaryReader reader) : base(reader)
        {
        }

        protected override string GenerateName()
        {
            return mRoomType.ToString();
        }

        protected override bool ShouldDraw()
        {
            // A hovered room always draws; otherwise a dining room follows ShowDiningRoom and
            // every other room type falls back to ShowDormitory.
            return mMouseHovered || (mRoomType == RoomType.DiningRoom
                ? GnomanEmpire.Instance.Settings.ShowDiningRoom : GnomanEmpire.Instance.Settings.ShowDormitory);
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.CommunityRoomUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }
    }
}
