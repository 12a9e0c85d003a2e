/*
 * Builds a full-screen transparent overlay that pauses the world and holds a centred column of
 * menu buttons. Save and quit both push a SavingMenu onto the HUD and start an asynchronous save.
 * Update polls that task each frame, pops the window when it completes, and moves to the main menu
 * if quit asked for it. Once the game is over, the save button is left out and quit goes straight
 * to the main menu.
 */
using System.Threading.Tasks;
using Game.GUI;
using Game.GUI.Controls;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	public sealed class PauseMenu : Panel
	{
		/// <summary>
		/// True from the moment a save starts until Update sees the save task complete or the menu
		/// is disposed.
		/// </summary>
		public bool IsSaving
		{
			get
			{
				return l_SavingMenu != null;
			}
		}

		private Panel m_Panel;

		private SavingMenu l_SavingMenu;

		private Task m_SaveTask;

		/// <summary>
		/// Set only by OnQuitClick, so Update leaves for the main menu after the save; a plain save
		/// clears it.
		/// </summary>
		private bool m_ReturnToMenu;

		public PauseMenu(Manager manager)
			: base(manager)
		{
			Init();
			Width = base.Manager.ScreenWidth;
			Height = base.Manager.ScreenHeight;
			base.Anchor = Anchors.All;
			base.Color = Color.Transparent;
			l_SavingMenu = null;
			m_SaveTask = null;
			m_ReturnToMenu = false;
			GnomanEmpire.Instance.World.Paused.Value = true;
			m_Panel = new Panel(base.Manager);
			m_Panel.Init();
			m_Panel.Anchor = Anchors.None;
			m_Panel.Color = Color.Transparent;
			m_Panel.Passive = false;
			m_Panel.CanFocus = true;
			Add(m_Panel);
			Button button = new Button(base.Manager);
			button.Init();
			button.Width = 120;
			button.Text = A.StringPool.GetString(43);
			button.Click += OnResumeClick;
			m_Panel.Add(button);
			Button button2 = new Button(base.Manager);
			button2.Init();
			button2.Width = 120;
			// Each button sits below the one before it, separated by that button's bottom margin
			// plus this button's top margin.
			button2.Top = button.Top + button.Height + button.Margins.Bottom + button2.Margins.Top;
			button2.Text = A.StringPool.GetString(44);
			button2.Click += OnOptionsClick;
			m_Panel.Add(button2);
			Button button3 = new Button(base.Manager);
			button3.Init();
			button3.Width = 120;
			button3.Top = button2.Top + button2.Height + button2.Margins.Bottom + button3.Margins.Top;
			button3.Text = A.StringPool.GetString(45);
			button3.Click += OnImportExportClick;
			m_Panel.Add(button3);
			// Running bottom edge: the optional save button adds its height and bottom margin, so
			// quit stacks below whichever button came last.
			int top = button3.Top + button3.Height + button3.Margins.Bottom;
			if (!GnomanEmpire.Instance.IsGameOver())
			{
				Button button4 = new Button(base.Manager);
				button4.Init();
				button4.Width = 120;
				button4.Top = top + button4.Margins.Top;
				top += button4.Height + button4.Margins.Bottom;
				button4.Text = Strings.Get("WindowTitles", "SaveGame");
				button4.Click += OnSaveClick;
				m_Panel.Add(button4);
			}
			Button button5 = new Button(base.Manager);
			button5.Init();
			button5.Width = 120;
			button5.Top = top + button5.Margins.Top;
			button5.Text = (GnomanEmpire.Instance.IsGameOver() ? Strings.Get("Button", "MainMenu") : Strings.Get("Button", "QuitToMenu"));
			button5.Click += OnQuitClick;
			m_Panel.Add(button5);
			m_Panel.Width = 120;
			m_Panel.Height = button5.Top + button5.Height;
			CenterPanel();
			GnomanEmpire.Instance.GuiManager.Add(this);
			// Re-centres the panel after a graphics device reset; Dispose removes this handler.
			GnomanEmpire.Instance.Graphics.DeviceReset += OnDeviceReset;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GnomanEmpire.Instance.Graphics.DeviceReset -= OnDeviceReset;
			}
			l_SavingMenu = null;
			base.Dispose(disposing);
		}

		private void CenterPanel()
		{
			Width = base.Manager.ScreenWidth;
			Height = base.Manager.ScreenHeight;
			// Integer centring: on a 1280-wide screen the 120-wide panel gets Left = (1280 - 120)
			// / 2 = 580.
			m_Panel.Left = (Width - m_Panel.Width) / 2;
			m_Panel.Top = (Height - m_Panel.Height) / 2;
		}

		private void OnDeviceReset(object sender, System.EventArgs e)
		{
			CenterPanel();
		}

		protected internal override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// The save runs as a Task, so completion is checked here each frame; popping the
			// window and any move to the main menu happen here, not in the click handlers.
			if (m_SaveTask != null && m_SaveTask.IsCompleted)
			{
				GnomanEmpire.Instance.GuiManager.HUD.PopWindow();
				l_SavingMenu = null;
				m_SaveTask = null;
				if (m_ReturnToMenu)
				{
					GnomanEmpire.Instance.MoveToMainMenu();
				}
				m_ReturnToMenu = false;
			}
		}

		private static void OnResumeClick(object sender, EventArgs e)
		{
			InGameHUD inGameHUD = GnomanEmpire.Instance.GuiManager.MenuStack as InGameHUD;
			if (inGameHUD != null)
			{
				inGameHUD.TogglePauseMenu();
			}
		}

		private void OnOptionsClick(object sender, EventArgs e)
		{
			GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new OptionsMenu(base.Manager));
		}

		private void OnImportExportClick(object sender, EventArgs e)
		{
			GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new ImportExportMenu(base.Manager));
		}

		private void OnSaveClick(object sender, EventArgs e)
		{
			m_ReturnToMenu = false;
			l_SavingMenu = new SavingMenu(GnomanEmpire.Instance.GuiManager.Manager);
			GnomanEmpire.Instance.GuiManager.HUD.PushWindow(l_SavingMenu);
			m_SaveTask = GnomanEmpire.Instance.SaveGame(false);
		}

		private void OnQuitClick(object sender, EventArgs e)
		{
			if (GnomanEmpire.Instance.IsGameOver())
			{
				GnomanEmpire.Instance.MoveToMainMenu();
				return;
			}
			l_SavingMenu = new SavingMenu(GnomanEmpire.Instance.GuiManager.Manager);
			GnomanEmpire.Instance.GuiManager.HUD.PushWindow(l_SavingMenu);
			// The game is saved in place and the switch to the main menu happens in Update after
			// the task completes.
			m_ReturnToMenu = true;
			m_SaveTask = GnomanEmpire.Instance.SaveGame(false);
		}
	}
}
