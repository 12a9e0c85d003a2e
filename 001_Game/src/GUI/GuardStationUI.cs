/*
 * Window for a single guard station, titled with its name, resizable only from the bottom edge
 * down to 256x192, and holding one page.
 */
using Game.GUI.Controls;
using System.Runtime.CompilerServices;
namespace Game.GUI
{
	public sealed class GuardStationUI : TabbedWindow
	{
		public GuardStationUI(Manager manager, GuardStation station) : base(manager)
		{
			this.Text = station.Name;
			this.MinimumHeight = 192;
			this.MinimumWidth = 256;
			this.Height = 192;
			this.Width = 256;
			this.Resizable = true;
			this.ResizeEdge = Anchors.Bottom;
			this.AddPage("#GUARD#", new GuardStationOverviewUI(manager, station, this));
		}
	}
}
