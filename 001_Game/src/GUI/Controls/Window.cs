using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A top-level container with a caption, a close box and a frame; it can be dragged by its
    /// caption, resized by its edges and shown modally.
    /// </summary>
    public class Window : Container
    {
        private bool borderVisible = true;

        public Window(Manager manager) : base(manager)
        {
            Width = 320;
            Height = 240;
            Movable = true;
            Resizable = true;
            CloseButtonVisible = true;
        }

        #region Properties

        public bool Shadow { get; set; }
        public Texture2D Icon { get; set; }
        public bool CloseButtonVisible { get; set; }

        /// <summary>
        /// Gets or sets whether the frame and caption are drawn; without them the client area
        /// fills the window.
        /// </summary>
        public bool BorderVisible
        {
            get { return borderVisible; }
            set
            {
                int oldWidth = ClientWidth, oldHeight = ClientHeight;
                borderVisible = value;
                foreach (Control control in ClientControls.ToArray())
                    control.AdjustToParent(ClientWidth - oldWidth, ClientHeight - oldHeight);
            }
        }

        public override Margins ClientMargins
        {
            get { return borderVisible ? base.ClientMargins : new Margins(0); }
            set { base.ClientMargins = value; }
        }

        /// <summary>
        /// Gets the close box in the GUI's space.
        /// </summary>
        private Rectangle CloseBox
        {
            get
            {
                Rectangle rect = AbsoluteRect;
                int size = base.ClientMargins.Top - 6;
                return new Rectangle(rect.Right - size - 4, rect.Y + 3, size, size);
            }
        }

        #endregion

        #region Events

        public event WindowClosingEventHandler Closing;

        #endregion

        #region Methods

        /// <summary>
        /// Places the window in the middle of its parent, or of the GUI.
        /// </summary>
        public void Center()
        {
            int w = Parent is Container ? ((Container)Parent).ClientWidth : Manager.TargetWidth;
            int h = Parent is Container ? ((Container)Parent).ClientHeight : Manager.TargetHeight;
            Left = (w - Width) / 2;
            Top = (h - Height) / 2;
        }

        public void Show()
        {
            Visible = true;
            BringToFront();
            Focused = true;
        }

        /// <summary>
        /// Shows the window; until it closes only it takes the mouse.
        /// </summary>
        public void ShowModal()
        {
            Show();
            Manager.ModalWindow = this;
        }

        public void Hide()
        {
            Visible = false;
        }

        /// <summary>
        /// Hides the window unless a <see cref="Closing"/> handler cancels.
        /// </summary>
        public virtual void Close()
        {
            var e = new WindowClosingEventArgs();
            if (Closing != null)
                Closing(this, e);
            if (e.Cancel)
                return;
            if (Manager.ModalWindow == this)
                Manager.ModalWindow = null;
            Hide();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e != null && borderVisible && CloseButtonVisible && CloseBox.Contains(e.Position))
                Close();
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            if (Shadow)
                renderer.Draw(renderer.Pixel, new Rectangle(rect.X + 4, rect.Y + 4, rect.Width, rect.Height), new Color(0, 0, 0, 96));
            if (!borderVisible)
            {
                // Without a frame only the client background is drawn.
                SkinLayer client = Skin.Layers["Client"];
                if (client != null)
                    renderer.DrawLayer(this, client, rect);
                return;
            }
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            Rectangle caption = new Rectangle(rect.X, rect.Y, rect.Width, base.ClientMargins.Top);
            if (Icon != null)
            {
                renderer.Draw(Icon, new Rectangle(caption.X + 4, caption.Y + 2, caption.Height - 4, caption.Height - 4), Color.White);
                caption.X += caption.Height;
                caption.Width -= caption.Height;
            }
            renderer.DrawString(this, layer, Text, caption, true);
            if (CloseButtonVisible)
            {
                SkinLayer box = Skin.Layers["CloseButton"] ?? layer;
                renderer.DrawLayer(this, box, CloseBox);
                renderer.DrawString(this, box, "x", CloseBox, false, Alignment.MiddleCenter);
            }
        }

        #endregion
    }
}
