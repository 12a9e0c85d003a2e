/*
 * Creates a fixed-size, centered window titled with the tinker bench's definition name, holding a
 * single Overview tab.
 */
namespace Game.GUI
{
    public sealed class TinkerBenchUI : TabbedWindow
    {
        public TinkerBenchUI(Controls.Manager manager, TinkerBench workshop) : base(manager)
        {
            GameLibrary.WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(workshop.WorkshopID);

            this.Text = def.Name;
            this.MinimumHeight = 0x30e;
            this.MinimumWidth = 0x436;
            this.Width = 0x55d;
            this.Height = 0x3be;
            // Always false, so the window cannot be resized.
            this.Resizable = 0 != 0;
            this.AddPage(Localization.Get("Overview"), new TinkerBenchOverviewUI(manager, workshop));
            this.Center();
        }

    }
}
