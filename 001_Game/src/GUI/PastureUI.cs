using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class PastureUI : TabbedWindow
    {
        public PastureUI(Manager manager, Pasture pasture)
            : base(manager)
        {
            MinimumHeight = 256;
            MinimumWidth = 320;
            Height = 256;
            Width = 400;
            Resizable = true;
            Center();
            Text = pasture.Name;
            // The window is passed in so the overview page can update this window's title when the
            // pasture is renamed.
            AddPage("Overview", new PastureOverviewUI(manager, pasture, this));
        }
    }
}
