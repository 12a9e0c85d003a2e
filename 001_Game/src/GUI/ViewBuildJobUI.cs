/*
 * Opens a non-resizable, centred window titled with the job name, holding one Overview tab.
 */
using Game;
using Game.GUI.Controls;

namespace Game.GUI
{
  public sealed class ViewBuildJobUI : TabbedWindow
  {
        public ViewBuildJobUI(Manager manager, Job job) : base(manager)
    {
      this.Text = job.JobName();
      this.Height = 100;
      // The window widens only when more than three components are required.
      if (job.RequiredComponents.Count > 3)
        this.Width = 250;
      this.Resizable = false;
      this.Center();
      this.AddPage ("Overview", new ViewBuildJobOverviewUI(manager, job));
    }
  }
}
