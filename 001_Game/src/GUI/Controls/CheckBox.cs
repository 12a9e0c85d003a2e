using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A box with a label that a click checks and unchecks; it can also show a partial check.
    /// </summary>
    public class CheckBox : Control
    {
        private bool isChecked;
        private bool partialChecked;

        public CheckBox(Manager manager) : base(manager)
        {
            Width = 64;
            Height = 16;
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (CheckedChanged != null)
                    CheckedChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets whether the box shows that only some of what it stands for is checked.
        /// </summary>
        public bool PartialChecked
        {
            get { return partialChecked; }
            set
            {
                if (partialChecked == value)
                    return;
                partialChecked = value;
                if (PartialCheckedChanged != null)
                    PartialCheckedChanged(this, new EventArgs());
            }
        }

        public event EventHandler CheckedChanged;
        public event EventHandler PartialCheckedChanged;

        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            SkinLayer layer = MainLayer;
            var box = new Rectangle(rect.X, rect.Y + (rect.Height - 14) / 2, 14, 14);
            renderer.DrawLayer(this, layer, box);
            SkinLayer mark = Skin.Layers["Checked"];
            if (isChecked)
                renderer.DrawLayer(this, mark, new Rectangle(box.X + 3, box.Y + 3, 8, 8));
            else if (partialChecked)
                renderer.DrawLayer(this, mark, new Rectangle(box.X + 4, box.Y + 6, 6, 2));
            renderer.DrawString(this, layer, Text, new Rectangle(box.Right + 4, rect.Y, rect.Width - box.Width - 4, rect.Height), false, Alignment.MiddleLeft);
        }
    }
}
