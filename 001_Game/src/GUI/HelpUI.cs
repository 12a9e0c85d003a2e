using Microsoft.Xna.Framework;
using Game.GUI;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// A window which contains various help tips.
    /// </summary>
    public sealed class HelpUI : TabbedWindow
    {
        /// <summary>
        /// These statics persist for the whole process, so every new help window reopens at the
        /// last size and position used.
        /// </summary>
        private static int DEFAULT_WIDTH = 720;
        private static int DEFAULT_HEIGHT = 450;

        private static Vector2 DEFAULT_POSITION = new Vector2(100);

        /// <summary>
        /// The default width of the dialog.
        /// </summary>
        public static int DefaultWidth
        {
            get { return DEFAULT_WIDTH; }
            set { DEFAULT_WIDTH = value; }
        }

        /// <summary>
        /// The default height of the dialog.
        /// </summary>
        public static int DefaultHeight
        {
            get { return DEFAULT_HEIGHT; }
            set { DEFAULT_HEIGHT = value; }
        }

        /// <summary>
        /// The default position of the dialog.
        /// </summary>
        public static Vector2 DefaultPosition
        {
            get { return DEFAULT_POSITION; }
            set { DEFAULT_POSITION = value; }
        }

        /// <summary>
        /// Creates a new instance of the help dialog.
        /// </summary>
        /// <param name="manager">The manager to use with this dialog.</param>
        public HelpUI(Manager manager)
            : base(manager)
        {
            this.Text = "Help";

            // The window is first sized to the fixed 720x450 and centred, so that the fallback
            // below has a centred on-screen geometry to copy.
            this.Width = 720;
            this.Height = 450;

            this.Resizable = true;
            this.Center();

            // make sure the size is not less than the minimum size
            if (DEFAULT_WIDTH < this.MinimumWidth)
            {
                DEFAULT_WIDTH = this.MinimumWidth;
            }
            if (DEFAULT_HEIGHT < this.MinimumHeight)
            {
                DEFAULT_HEIGHT = this.MinimumHeight;
            }

            // only alter the stored default position when the dialog is not
            // fully visible
            if ((DEFAULT_POSITION.X < 0) || (DEFAULT_POSITION.Y < 0) ||
                (((DEFAULT_POSITION.X + DEFAULT_WIDTH) >= this.Manager.ScreenWidth) ||
                ((DEFAULT_POSITION.Y + DEFAULT_HEIGHT) >= this.Manager.ScreenHeight)))
            {
                // If the stored rectangle is off screen or touches the screen edge, it is replaced
                // by the centred 720x450 geometry. This also discards the minimum-size clamp
                // applied just above.
                DEFAULT_WIDTH = this.Width;
                DEFAULT_HEIGHT = this.Height;
                DEFAULT_POSITION.X = this.Left;
                DEFAULT_POSITION.Y = this.Top;
            }

            // The page is added before the stored geometry is applied.
            this.AddPage("Help Topics", new HelpTopicsUI(this.Manager));

            this.Width = DEFAULT_WIDTH;
            this.Height = DEFAULT_HEIGHT;
            this.Left = (int)DEFAULT_POSITION.X;
            this.Top = (int)DEFAULT_POSITION.Y;

            this.Resize += new ResizeEventHandler(delegate(object sender, ResizeEventArgs e)
            {
                // Resizing can also shift the left or top edge, so the position is saved along
                // with the size.
                DEFAULT_WIDTH = this.Width;
                DEFAULT_HEIGHT = this.Height;
                DEFAULT_POSITION.X = this.Left;
                DEFAULT_POSITION.Y = this.Top;
            });

            this.Move += new MoveEventHandler(delegate(object sender, MoveEventArgs e)
            {
                DEFAULT_POSITION.X = this.Left;
                DEFAULT_POSITION.Y = this.Top;
            });
        }

        /// <summary>
        /// Close this window.
        /// </summary>
        public override void Close()
        {
            // call the base class close function
            base.Close();
            // Settings are applied after the base close runs, so UI changes take effect once the
            // window is gone.
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }
}
