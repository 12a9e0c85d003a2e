using System.Collections.Generic;

namespace Game.GUI.Controls
{
    /// <summary>
    /// An entry of a <see cref="ContextMenu"/>; an entry with items of its own opens a submenu.
    /// </summary>
    public class MenuItem
    {
        public MenuItem()
        {
            Text = "";
            Enabled = true;
            Items = new List<MenuItem>();
        }

        public string Text { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; }
        public List<MenuItem> Items { get; private set; }

        /// <summary>
        /// Gets the hint shown for this entry; null until <see cref="CreateToolTip"/>.
        /// </summary>
        public ToolTip ToolTip { get; private set; }

        public event EventHandler Click;

        public void CreateToolTip(Manager manager)
        {
            ToolTip = new ToolTip(manager);
        }

        internal void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }
}
