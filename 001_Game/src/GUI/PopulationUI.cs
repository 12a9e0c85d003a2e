/*
 * Builds a resizable tabbed window with four population pages and keeps its size and position in
 * static fields shared by every instance, so the next window opens with the bounds the last one
 * had. The constructor starts from a small centred window and raises the stored size to at least
 * the minimum. If the stored rectangle crosses a screen edge, it falls back to the centred bounds.
 * After adding the pages it applies the stored bounds. The Resize and Move handlers write the
 * current bounds back to the statics.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class PopulationUI : TabbedWindow
    {
        private static int s_DefaultWidth = 740;

        private static int s_DefaultHeight = 500;

        /// <summary>
        /// The single-argument constructor sets both X and Y to 155.
        /// </summary>
        private static Vector2 s_DefaultPosition = new Vector2(155f);

        public static int DefaultWidth { get => PopulationUI.s_DefaultWidth; set => PopulationUI.s_DefaultWidth = value; }

        public static int DefaultHeight { get => PopulationUI.s_DefaultHeight; set => PopulationUI.s_DefaultHeight = value; }

        public static Vector2 DefaultPosition { get => PopulationUI.s_DefaultPosition; set => PopulationUI.s_DefaultPosition = value; }

        public PopulationUI(Manager manager)
            : base(manager)
        {
            this.Text = "Population";
            this.Width = 230;
            this.MinimumWidth = 230;
            this.Height = 110;
            this.MinimumHeight = 110;
            this.Resizable = true;
            this.Center();
            if (PopulationUI.s_DefaultWidth < this.MinimumWidth)
            {
                PopulationUI.s_DefaultWidth = this.MinimumWidth;
            }
            if (PopulationUI.s_DefaultHeight < this.MinimumHeight)
            {
                PopulationUI.s_DefaultHeight = this.MinimumHeight;
            }
            // Example: a stored X of 155 plus a width of 740 gives 895, which on an 800-wide
            // screen triggers the reset.
            if (PopulationUI.s_DefaultPosition.X < 0f || (PopulationUI.s_DefaultPosition.Y < 0f || PopulationUI.s_DefaultPosition.X + PopulationUI.s_DefaultWidth >= this.Manager.ScreenWidth || PopulationUI.s_DefaultPosition.Y + PopulationUI.s_DefaultHeight >= this.Manager.ScreenHeight))
            {
                PopulationUI.s_DefaultWidth = this.Width;
                PopulationUI.s_DefaultHeight = this.Height;
                // Center() has already run, so Left and Top here are the centred coordinates.
                PopulationUI.s_DefaultPosition.X = this.Left;
                PopulationUI.s_DefaultPosition.Y = this.Top;
            }
            this.AddPage("Overview", new PopulationOverviewUI(this.Manager));
            this.AddPage("Professions", new PopulationProfessionStatusUI(this.Manager));
            this.AddPage("Profession Assignment", new PopulationProfessionUI(manager));
            this.AddPage("Deceased", new PopulationDeceasedUI(this.Manager, Faction.PlayerFactionID));
            // The stored bounds are applied only after the pages are added.
            this.Width = PopulationUI.s_DefaultWidth;
            this.Height = PopulationUI.s_DefaultHeight;
            this.Left = (int)PopulationUI.s_DefaultPosition.X;
            this.Top = (int)PopulationUI.s_DefaultPosition.Y;
            base.Resize += new ResizeEventHandler(
                delegate (object _, ResizeEventArgs __)
                {
                    // Position is saved along with size so the stored rectangle matches the
                    // window.
                    PopulationUI.s_DefaultWidth = this.Width;
                    PopulationUI.s_DefaultHeight = this.Height;
                    PopulationUI.s_DefaultPosition.X = this.Left;
                    PopulationUI.s_DefaultPosition.Y = this.Top;
                });
            base.Move += new MoveEventHandler(
                delegate (object _, MoveEventArgs __)
                {
                    PopulationUI.s_DefaultPosition.X = this.Left;
                    PopulationUI.s_DefaultPosition.Y = this.Top;
                });
        }

        public override void Close()
        {
            base.Close();
            // Runs only after the base close has finished.
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }
}
