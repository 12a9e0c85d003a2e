using Microsoft.Xna.Framework;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Represents an item of a <see cref="ListBox"/> control.
    /// </summary>
    public sealed class ListItem
    {
        private string mText;
        private string mToolTip;

        /// <summary>
        /// Initializes an item for a <see cref="ListBox"/> control.
        /// </summary>
        /// <param name="text">Text to display in the <see cref="ListBox"/>.</param>
        /// <param name="toolTip">Tooltip to display when pointing at this item.</param>
        public ListItem(string text, string toolTip = "")
        {
            mText = text;
            mToolTip = toolTip;
        }

        /// <summary>
        /// Gets or sets the item text.
        /// </summary>
        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /// <summary>
        /// Gets or sets the item tool tip.
        /// </summary>
        public string ToolTipText
        {
            get { return mToolTip; }
            set { mToolTip = value; }
        }

        /// <summary>
        /// Returns a string that represents this item.
        /// </summary>
        /// <returns>Item's text.</returns>
        public override string ToString()
        {
            return mText;
        }
    }
}
