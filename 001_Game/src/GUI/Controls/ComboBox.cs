using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A text field whose value is picked from a list that drops down on a click.
    /// </summary>
    public class ComboBox : TextBox
    {
        private ListBox listBox;
        private int itemIndex = ListBox.InvalidIndex;

        public ComboBox(Manager manager) : base(manager)
        {
            MaxItems = 5;
            listBox = new ListBox(manager);
            listBox.StayOnTop = true;
            listBox.Visible = false;
            listBox.ItemIndexChanged += delegate { ItemIndex = listBox.ItemIndex; };
            listBox.Click += delegate { listBox.Visible = false; };
            listBox.FocusLost += delegate
            {
                if (Manager.FocusedControl != this)
                    listBox.Visible = false;
            };
        }

        public List<object> Items { get { return listBox.Items; } }

        /// <summary>
        /// Gets the list that drops down.
        /// </summary>
        public ListBox ListBox { get { return listBox; } }

        /// <summary>
        /// Gets or sets how many items the dropped list shows at once.
        /// </summary>
        public int MaxItems { get; set; }

        public int ItemIndex
        {
            get { return itemIndex; }
            set
            {
                bool changed = itemIndex != value;
                itemIndex = value;
                listBox.ItemIndex = value;
                Text = value >= 0 && value < Items.Count && Items[value] != null ? Items[value].ToString() : "";
                if (changed && ItemIndexChanged != null)
                    ItemIndexChanged(this, new EventArgs());
            }
        }

        public event EventHandler ItemIndexChanged;

        public override void Init()
        {
            base.Init();
            listBox.Init();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (listBox.Visible)
            {
                listBox.Visible = false;
                return;
            }
            Rectangle rect = AbsoluteRect;
            int lines = System.Math.Max(1, System.Math.Min(MaxItems, Items.Count));
            listBox.Left = rect.X;
            listBox.Top = rect.Bottom;
            listBox.Width = rect.Width;
            SkinLayer layer = listBox.Skin != null ? listBox.Skin.Layers["Control"] : null;
            int line = layer != null && layer.Text != null && layer.Text.Font != null ? layer.Text.Font.Resource.LineSpacing : 16;
            listBox.Height = lines * line + (layer != null ? layer.ContentMargins.Vertical : 0);
            listBox.ScrollToSelection();
            Manager.Add(listBox);
            listBox.Visible = true;
            listBox.BringToFront();
            listBox.Focused = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                listBox.Dispose();
            base.Dispose(disposing);
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            var arrow = new Rectangle(rect.Right - rect.Height, rect.Y, rect.Height, rect.Height);
            renderer.DrawLayer(this, Skin.Layers["Button"], arrow);
            renderer.DrawString(this, MainLayer, "v", arrow, false, Alignment.MiddleCenter);
        }
    }
}
