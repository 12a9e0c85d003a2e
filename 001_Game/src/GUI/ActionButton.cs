using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    /// <summary>
    /// One entry of the action bar's icon menu: its tooltip, its icon's place in the icon sheet,
    /// the command it runs (or null when it opens its children), its submenu and the menu that
    /// the back button returns to.
    /// </summary>
    public sealed class ActionButton
    {
        public string ToolTip;
        public Rectangle SourceRect;
        public Game.GUI.Controls.EventHandler OnClick;
        public List<ActionButton> ChildButtons;
        public List<ActionButton> PreviousButtons;

        public ActionButton(string toolTip, Rectangle sourceRect, Game.GUI.Controls.EventHandler onClick, List<ActionButton> previousButtons)
        {
            ToolTip = toolTip;
            SourceRect = sourceRect;
            OnClick = onClick;
            ChildButtons = new List<ActionButton>();
            PreviousButtons = previousButtons;
        }

        public void AddChild(ActionButton child)
        {
            ChildButtons.Add(child);
        }
    }
}
