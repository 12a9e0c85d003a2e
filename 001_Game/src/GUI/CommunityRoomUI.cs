/*
 * A small resizable window titled with the room name that holds one overview page. It passes
 * itself to that page so the page can update the title.
 */
#pragma warning disable 108 // new keyword hiding

using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class CommunityRoomUI : TabbedWindow 
    {
        public CommunityRoomUI(Manager manager, CommunityRoom room) : base(manager)
        {
            this.Text = room.Name;
            this.MinimumHeight = 135;
            this.MinimumWidth = 180;
            this.Height = 135;
            this.Width = 190;
            this.Resizable = true;
            Center();
            AddPage("Overview", new CommunityRoomOverviewUI(manager, room, this));
        }
    }
}
