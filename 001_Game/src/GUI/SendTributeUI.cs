/*
 * Shows a resizable window for sending tribute to a faction, hosting a FactionTributeUI page. It
 * remembers its size and position across openings in static fields shared by every instance. The
 * constructor first builds a centered layout. It then raises the remembered size to the minimums
 * and drops remembered geometry that would reach the screen edge, before applying it. Resize and
 * Move handlers write the current geometry back, and Close asks the settings to apply UI changes.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLibrary;

namespace Game.GUI
{
	public sealed class SendTributeUI : TabbedWindow
	{
        /// <summary>
        /// Static, so every instance shares these values and they persist between windows. The
        /// public properties below expose them for reading and writing.
        /// </summary>
        private static int sDefaultWidth = 400;
        private static int sDefaultHeight = 400;
        private static Vector2 sDefaultPosition = new Vector2(200);

        public static int DefaultWidth
        {
            get { return SendTributeUI.sDefaultWidth; }
            set { SendTributeUI.sDefaultWidth = value; }
        }

        public static int DefaultHeight
        {
            get { return SendTributeUI.sDefaultHeight; }
            set { SendTributeUI.sDefaultHeight = value; }
        }

        public static Vector2 DefaultPosition
        {
            get { return SendTributeUI.sDefaultPosition; }
            set { SendTributeUI.sDefaultPosition = value; }
        }

		public SendTributeUI(Manager manager, Faction faction)
			: base(manager)
		{
			Init();
			this.MinimumHeight = 200;
			this.MinimumWidth = 400;
			Height = 450;
			Width = 400;
			Resizable = true;
			this.Text = string.Format("Send Tribute to {0}", faction.Name);
			AddPage("Tribute", new FactionTributeUI(Manager, faction));
			// Centering happens before the stored geometry is applied, so Left, Top, Width and
			// Height hold a centered fallback that is used when the stored values are rejected.
			OnActivate();
			Center();

            if (SendTributeUI.sDefaultWidth < this.MinimumWidth)
            {
                SendTributeUI.sDefaultWidth = this.MinimumWidth;
            }
            if (SendTributeUI.sDefaultHeight < this.MinimumHeight)
            {
                SendTributeUI.sDefaultHeight = this.MinimumHeight;
            }
            // The comparisons use >=, so touching the edge also counts as off screen. For example,
            // position X 200 with width 400 on a 600-wide screen gives 600 >= 600, which resets to
            // the centered geometry.
            if (sDefaultPosition.X < 0 || sDefaultPosition.Y < 0 ||
                SendTributeUI.sDefaultPosition.X + SendTributeUI.sDefaultWidth >= this.Manager.ScreenWidth ||
                SendTributeUI.sDefaultPosition.Y + SendTributeUI.sDefaultHeight >= this.Manager.ScreenHeight)
            {
                // if position retrieved on last use of UI is out of screen bounds, reset it anyways
                SendTributeUI.sDefaultWidth = this.Width;
                SendTributeUI.sDefaultHeight = this.Height;
                SendTributeUI.sDefaultPosition.X = this.Left;
                SendTributeUI.sDefaultPosition.Y = this.Top;
            }

            // Applies the stored, or just reset, geometry, replacing the centered layout.
            this.Width = SendTributeUI.sDefaultWidth;
            this.Height = SendTributeUI.sDefaultHeight;
            this.Left = (int)SendTributeUI.sDefaultPosition.X;
            this.Top = (int)SendTributeUI.sDefaultPosition.Y;

            // Records the full geometry on every resize so the next window opens the same way.
            this.Resize += delegate(object sender, ResizeEventArgs e)
            {
                SendTributeUI.sDefaultWidth = this.Width;
                SendTributeUI.sDefaultHeight = this.Height;
                SendTributeUI.sDefaultPosition.X = this.Left;
                SendTributeUI.sDefaultPosition.Y = this.Top;
            };

            // A move changes only the position, so the size fields are left alone.
            this.Move += delegate(object sender, MoveEventArgs e)
            {
                SendTributeUI.sDefaultPosition.X = this.Left;
                SendTributeUI.sDefaultPosition.Y = this.Top;
            };
		}

        public override void Close()
        {
            base.Close();
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
	}
}
