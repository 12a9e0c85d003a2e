using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// A panel filling one tab of a <see cref="TabbedWindow"/>. Subclasses build their controls in
    /// <see cref="SetupPanel"/> (called once, after the window has sized the panel) and refresh
    /// their contents in <see cref="OnActivate"/> (called each time their tab is shown).
    /// </summary>
    public class TabbedWindowPanel : Panel
    {
        public TabbedWindowPanel(Manager manager) : base(manager)
        {
        }

        /// <summary>
        /// Gets the height of one standard row: a line of text or a button.
        /// </summary>
        public int iStdHeight { get { return 24; } }

        public virtual void SetupPanel()
        {
        }

        public virtual void OnActivate()
        {
        }

        public void AddRange(List<Control> controls)
        {
            foreach (Control control in controls)
                Add(control);
        }
    }
}
