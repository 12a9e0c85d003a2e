/*
 * Builds a resizable tabbed window titled with the grove's name, 320 by 256 at minimum and to
 * start, centred, with one Overview page showing that grove.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class GroveUI : TabbedWindow
    {
        public GroveUI(Manager manager, Grove grove)
            : base(manager)
        {
            MinimumHeight = 256;
            MinimumWidth = 320;
            Height = 256;
            Width = 320;
            Resizable = true;

            Center();
            Text = grove.Name;
            AddPage("Overview", new GroveOverviewUI(manager, grove, this));
        }
    }
}
