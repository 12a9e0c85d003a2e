/*
 * Window titled with the well's name, holding a single Overview page built for that well.
 */
using GameLibrary;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	/// <summary>
	/// Displays information about a well.
	/// </summary>
	public sealed class ViewWellUI : TabbedWindow
	{
		public ViewWellUI(Manager manager, Well well)
			: base(manager)
		{
			Text = well.Name();
			AddPage("Overview", new WellOverviewUI(manager, well));
		}
	}
}
