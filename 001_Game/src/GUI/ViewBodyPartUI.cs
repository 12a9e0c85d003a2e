/*
 * Window for a body part item, with an Overview tab and a Content tab added only when the part
 * holds resources.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class ViewBodyPartUI : TabbedWindow
	{
		public ViewBodyPartUI(Manager manager, BodyPartItem bodyPart)
			: base(manager)
		{
			this.Text = bodyPart.Name();

			AddPage("Overview", new BodyPartOverviewUI(manager, bodyPart));
			if (bodyPart.ContainedResources.Count > 0)
			{
				AddPage("Content", new ContainerContentsUI(manager, bodyPart));
			}
		}
	}
}
