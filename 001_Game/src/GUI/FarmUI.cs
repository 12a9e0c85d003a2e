/*
 * Opens a resizable, centred 400×350 window named after the farm, with one "Overview" tab bound to
 * that farm and to this window.
 */
using GameLibrary;
using Game.GUI.Controls;
using Game;

namespace Game.GUI
{
    public sealed class FarmUI : TabbedWindow
    {
        public FarmUI(Manager manager, Farm farm) : base(manager)
        {
            MinimumHeight = 350;
            MinimumWidth = 350;
            Height = 350;
            Width = 400;
            Resizable = true;
            Center();
            Text = farm.Name;
            AddPage("Overview", new FarmOverviewUI(manager, farm, this));
        }
    }
}
