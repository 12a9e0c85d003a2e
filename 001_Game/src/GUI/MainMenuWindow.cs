/*
 * Shows the full-screen, transparent main menu: a centred column holding the logo and then buttons
 * that push Load, New Game, Test World, Options or Steam Workshop windows onto the menu stack, or
 * exit the game. CreateMenuButton places each button at the column's current height and then grows
 * the column, so the order of the calls sets the order of the buttons. Only after the last button
 * and the final padding is the column tall enough to be centred. A version label sits in the
 * bottom-right corner. A graphics device reset resizes the menu and re-places both the column and
 * the label; the handler is removed on dispose.
 */
using System.Reflection;
using System.Text;
using Game.GUI.Controls;
using Steamworks;

namespace Game.GUI
{
	public sealed class MainMenuWindow : Panel
	{
		/// <summary>
		/// The column's Height grows as items are added and doubles as the Top of the next button
		/// while the menu is being built.
		/// </summary>
		private Panel myOptionsPanel;
		private Label myVersion;

		public MainMenuWindow(Manager manager) : base(manager)
		{
			Init();
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
			Color = Microsoft.Xna.Framework.Color.Transparent;

			myOptionsPanel = new Panel(manager);
			myOptionsPanel.Width = 200;
			// Starts at zero so that the logo and buttons can accumulate its height.
			myOptionsPanel.Height = 0;
			myOptionsPanel.Color = Microsoft.Xna.Framework.Color.Transparent;
			Add(myOptionsPanel);

			var gnomanLogo = new ImageBox(manager);
			gnomanLogo.Init();
			gnomanLogo.Image = Manager.Skin.Images["GnomanEmpire_logo"].Resource;
			gnomanLogo.SizeMode = SizeMode.Centered;
			// Centres the logo horizontally within the 200-wide column.
			gnomanLogo.Left = (myOptionsPanel.Width - gnomanLogo.Width)/2;
			gnomanLogo.Top = 0;
			myOptionsPanel.Add(gnomanLogo);

			// Leaves a 40-pixel gap between the logo and the first button.
			myOptionsPanel.Height += gnomanLogo.Height + 40;

			// Load
			if (GnomanEmpire.Instance.ShowLoadButton())
			{
				// Optional buttons take no space when hidden, because positions come from the
				// accumulated height.
				var loadButton = CreateMenuButton(manager, "Load");
				loadButton.Click += delegate
				                    {
				                    	GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new LoadGameMenu(
				                    	                                                      	GnomanEmpire.Instance
				                    	                                                      		.GuiManager.Manager));
				                    };
				myOptionsPanel.Add(loadButton);
			}

			// New Game
			var newButton = CreateMenuButton(manager, "New Game");
			newButton.Click += delegate
			                   {
			                   	GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new NewGameWindow(
			                   	                                                      	GnomanEmpire.Instance.GuiManager.
			                   	                                                      		Manager));
			                   };
			myOptionsPanel.Add(newButton);

			// Fallen World
			if (GnomanEmpire.Instance.ShowFallenWorldButton())
			{
				var testButton = CreateMenuButton(manager, "Test World");
				testButton.Click += delegate
				                    {
				                    	// Opens the same load menu with the extra true argument.
				                    	GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new LoadGameMenu(
				                    	                                                      	GnomanEmpire.Instance
				                    	                                                      		.GuiManager.Manager, true));
				                    };
				myOptionsPanel.Add(testButton);
			}

			// Options
			var optionsButton = CreateMenuButton(manager, "Options");
			optionsButton.Click += delegate
			                       {
			                       	GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(new OptionsMenu(
			                       	                                                      	GnomanEmpire.Instance.GuiManager.
			                       	                                                      		Manager));
			                       };
			myOptionsPanel.Add(optionsButton);

			// Steam Workshop
			if (GnomanEmpire.Instance.SteamManager.Initialized)
			{
				var workshopButton = CreateMenuButton(manager, "Steam Workshop");
				workshopButton.Click += delegate
				                        {
				                        	GnomanEmpire.Instance.GuiManager.MenuStack.PushWindow(
				                        		new SteamWorkshopMenu(GnomanEmpire.Instance.GuiManager.Manager));
				                        };
				myOptionsPanel.Add(workshopButton);
			}

			// Exit
			var exitButton = CreateMenuButton(manager, "Exit");
			exitButton.Click += delegate { GnomanEmpire.Instance.Exit(); };
			myOptionsPanel.Add(exitButton);

			GnomanEmpire.Instance.GuiManager.Add(this);
			// Bottom padding is added before centring, so the centring takes it into account.
			myOptionsPanel.Height += 40;
			CenterPanel();

			myVersion = new Label(Manager);
			myVersion.Init();
			myVersion.Alignment = Alignment.BottomRight;
			Assembly assembly = Assembly.GetAssembly(typeof(GnomanEmpire));
			var version = assembly.GetName().Version;
			var sb = new StringBuilder("Version ");
			sb.AppendFormat("{0}.{1}", version.Major, version.Minor);
			if (version.Build > 0 || version.Revision > 0)
			{
				sb.AppendFormat(".{0}", version.Build);
			}
			if (version.Revision > 0)
			{
				sb.AppendFormat(".{0}", version.Revision);
			}
			myVersion.Text = sb.ToString();
			myVersion.Width = 200;
			// Puts the label in the bottom-right corner, inside the right and bottom margins.
			myVersion.Left = ClientWidth - myVersion.Width - myVersion.Margins.Right;
			myVersion.Top = ClientHeight - myVersion.Height - myVersion.Margins.Bottom;
			Add(myVersion);

			GnomanEmpire.Instance.Graphics.DeviceReset += ResolutionUpdated;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				GnomanEmpire.Instance.Graphics.DeviceReset -= ResolutionUpdated;
			}
		}

		/// <summary>
		/// Creates one button at the column's current height, then grows the column by the button's
		/// height plus 4, so the next button goes directly below it.
		/// </summary>
		private Button CreateMenuButton(Manager manager_in, string name_in)
		{
			var button = new Button(manager_in);
			button.Init();
			button.Width = 144;
			button.Top = myOptionsPanel.Height;
			// Centres the button horizontally in the column: (200 - 144) / 2 = 28.
			button.Left = (myOptionsPanel.Width - button.Width)/2;
			button.Margins = new Margins(10, 4, 10, 4);
			button.Text = name_in;
			myOptionsPanel.Height += button.Height + 4;
			return button;
		}

		private void CenterPanel()
		{
			// Uses integer division on this panel's current size, so the size must be set before
			// this runs.
			myOptionsPanel.Left = (Width - myOptionsPanel.Width)/2;
			myOptionsPanel.Top = (Height - myOptionsPanel.Height)/2;
		}

		private void ResolutionUpdated(object sender, System.EventArgs e)
		{
			// The new screen size is set first, because the label and column positions that follow
			// are computed from it.
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
			myVersion.Left = ClientWidth - myVersion.Width - myVersion.Margins.Right;
			myVersion.Top = ClientHeight - myVersion.Height - myVersion.Margins.Bottom;
			CenterPanel();
		}
	}
}
