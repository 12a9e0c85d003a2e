/*
 * Shows a fixed-size 200x390 window, centred and titled with the hospital's name, that holds one
 * Overview tab for that hospital.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class HospitalUI : TabbedWindow
	{
		public HospitalUI(Manager manager, Hospital hospital)
			: base(manager)
		{
			MinimumHeight = 390;
			MinimumWidth = 200;
			Height = 390;
			Width = 200;
			Resizable = false;
			Center();
			Text = hospital.Name;

			AddPage("Overview", new HospitalOverviewUI(manager, hospital, this));
		}
	}
}
