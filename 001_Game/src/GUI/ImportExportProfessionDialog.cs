/*
 * Shows a full-screen transparent panel that centres a fixed 450x640 tab control holding an import
 * page and an export page. The constructor registers the panel with the GUI manager and subscribes
 * to graphics device resets so it can re-centre after a resolution change. It then adds each page
 * through AddPage, which sizes the panel to the tab control, attaches it, lets it build its
 * controls, and records it. Switching tabs calls OnActivate on the matching page. Dispose
 * unsubscribes from resets and clears the page list.
 */
using System;
using System.Collections.Generic;
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Import/Export combination dialog used for exporting or importing user-defined professions.
	/// </summary>
	public class ImportExportProfessionDialog : Panel
	{
		#region Member Variables
		protected TabControl	mTabControl;

		/// <summary>
		/// Pages in the order they were added, so a tab's index selects its panel.
		/// </summary>
		List<TabbedWindowPanel>	mTabPanels;
		#endregion Member Variables

		public ImportExportProfessionDialog(Manager manager)
			: this(manager, "Import Profession", new ImportProfessionDialog(manager), "Export Profession", new ExportProfessionDialog(manager))
		{
		}

		/// <summary>
		/// The same dialog with other import and export pages (the military one uses it).
		/// </summary>
		protected ImportExportProfessionDialog(Manager manager, string importName, TabbedWindowPanel importPanel,
			string exportName, TabbedWindowPanel exportPanel)
			: base(manager)
		{
			Init();

			// Covers the whole screen; the transparent colour leaves only the tab control visible.
			Width	= Manager.ScreenWidth;
			Height	= Manager.ScreenHeight;

			Color = Microsoft.Xna.Framework.Color.Transparent;

			mTabControl = new TabControl(Manager);
			mTabControl.Init();
			mTabControl.Width	= 450;
			mTabControl.Height	= 640;

			mTabControl.PageChanged		+= new Game.GUI.Controls.EventHandler(OnOptionsTabChanged);

			Add(mTabControl);

			mTabPanels = new List<TabbedWindowPanel>();

			GnomanEmpire.Instance.GuiManager.Add(this);

			//	Handle re-sizing
			CalculateSize();
			// CalculateSize centres the tab control once now; after each device reset the handler
			// re-reads the screen size and centres it again.
			GnomanEmpire.Instance.Graphics.DeviceReset += new EventHandler<System.EventArgs>(OnScreenSizeChanged);

			//	Add the import dialog.
			AddPage(importName, importPanel);

			//	Add the export dialog.
			AddPage(exportName, exportPanel);
			
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Removing a fresh delegate instance still works because delegates compare by
				// target and method, so this detaches the handler added in the constructor.
				GnomanEmpire.Instance.Graphics.DeviceReset -= new EventHandler<System.EventArgs>(OnScreenSizeChanged);
				
				if (null != mTabControl)
					mTabControl = null;

				mTabPanels.Clear();
			}
		}

		private void OnOptionsTabChanged( object sender, Game.GUI.Controls.EventArgs e)
		{
			// Guards against a tab whose index has no recorded panel, such as a page added to
			// mTabControl other than through AddPage.
			if(mTabControl.SelectedIndex < mTabPanels.Count)
				mTabPanels[mTabControl.SelectedIndex].OnActivate();
		}

		/// <summary>
		/// SetupTabPanel must run before SetupPanel so the panel's size is set when its children
		/// lay themselves out against ClientWidth.
		/// </summary>
		protected void AddPage( String name, TabbedWindowPanel panel )
		{
			TabPage	page = mTabControl.AddPage( name );

			SetupTabPanel( ref panel );

			page.Add( panel );

			panel.SetupPanel();

			mTabPanels.Add( panel );
		}

		/// <summary>
		/// Returns a configured but empty page panel; the caller still has to add it to a tab page.
		/// </summary>
		protected TabbedWindowPanel CreateTabPanel()
		{
			TabbedWindowPanel	panel = new TabbedWindowPanel( Manager );

			SetupTabPanel( ref panel );

			return panel;
		}

		/// <summary>
		/// Fits the panel inside the tab control's client area minus its own margins, anchored on
		/// all sides so it stretches with the tab control; mTabControl must already exist.
		/// </summary>
		protected void SetupTabPanel( ref TabbedWindowPanel panel )
		{
			panel.Init();
			panel.AutoScroll	= true;
			panel.Passive		= true;
			panel.CanFocus		= false;
			panel.Top		= panel.Margins.Top;
			panel.Left		= panel.Margins.Left;
			panel.Width		= mTabControl.ClientWidth  - panel.Margins.Horizontal;
			panel.Height	= mTabControl.ClientHeight - panel.Margins.Vertical;
			panel.Anchor	= Anchors.All;
			panel.Color		= Microsoft.Xna.Framework.Color.Transparent;
		}

		private void CalculateSize()
		{
			// Example: a 1280x720 screen gives Left = (1280-450)/2 = 415 and Top = (720-640)/2 =
			// 40; a screen smaller than the tab control gives negative offsets.
			mTabControl.Left	= (Width - mTabControl.Width) / 2;
			mTabControl.Top		= (Height - mTabControl.Height) / 2;
		}

		private void OnScreenSizeChanged( object sender, System.EventArgs e)
		{
			Width	= Manager.ScreenWidth;
			Height	= Manager.ScreenHeight;
			CalculateSize();
		}
	}
}
