using System;
using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Import/Export combination dialog used for exporting or importing the military setup.
	/// </summary>
	public sealed class ImportExportMilitaryDialog : Panel
	{
		private TabControl mTabControl;

		private List<TabbedWindowPanel> mTabPanels;

		public ImportExportMilitaryDialog(Manager manager)
			: base(manager)
		{
			Init();
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
			Color = Microsoft.Xna.Framework.Color.Transparent;

			mTabControl = new TabControl(Manager);
			mTabControl.Init();
			mTabControl.Width = 450;
			mTabControl.Height = 640;
			mTabControl.PageChanged += new Game.GUI.Controls.EventHandler(OnTabChanged);
			Add(mTabControl);

			mTabPanels = new List<TabbedWindowPanel>();

			GnomanEmpire.Instance.GuiManager.Add(this);

			CalculateSize();
			GnomanEmpire.Instance.Graphics.DeviceReset += new EventHandler<System.EventArgs>(OnScreenSizeChanged);

			AddPage("Import Military", new ImportMilitaryDialog(Manager));
			AddPage("Export Military", new ExportMilitaryDialog(Manager));
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				GnomanEmpire.Instance.Graphics.DeviceReset -= new EventHandler<System.EventArgs>(OnScreenSizeChanged);
				mTabPanels.Clear();
			}
		}

		private void OnTabChanged(object sender, Game.GUI.Controls.EventArgs e)
		{
			if (mTabControl.SelectedIndex < mTabPanels.Count)
				mTabPanels[mTabControl.SelectedIndex].OnActivate();
		}

		private void AddPage(String name, TabbedWindowPanel panel)
		{
			TabPage page = mTabControl.AddPage(name);
			panel.Init();
			panel.AutoScroll = true;
			panel.Passive = true;
			panel.CanFocus = false;
			panel.Top = panel.Margins.Top;
			panel.Left = panel.Margins.Left;
			panel.Width = mTabControl.ClientWidth - panel.Margins.Horizontal;
			panel.Height = mTabControl.ClientHeight - panel.Margins.Vertical;
			panel.Anchor = Anchors.All;
			panel.Color = Microsoft.Xna.Framework.Color.Transparent;
			page.Add(panel);
			panel.SetupPanel();
			mTabPanels.Add(panel);
		}

		private void CalculateSize()
		{
			mTabControl.Left = (Width - mTabControl.Width) / 2;
			mTabControl.Top = (Height - mTabControl.Height) / 2;
		}

		private void OnScreenSizeChanged(object sender, System.EventArgs e)
		{
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
			CalculateSize();
		}
	}
}
