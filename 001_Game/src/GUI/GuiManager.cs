using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class GuiManager
	{
		#region Fields

		/// <summary>
		/// The GUI control manager.
		/// </summary>

		private Manager manager;

		/// <summary>
		/// The window root.
		/// </summary>

		private Window windowRoot;

		/// <summary>
		/// Whether the mouse is over the GUI.
		/// </summary>

		private bool mouseOver = false;

		private MenuStack menu;

		#endregion

		#region Constructors

		public GuiManager()
		{
			GnomanEmpire gnomanEmpire = GnomanEmpire.Instance;

			manager = new Manager(gnomanEmpire, gnomanEmpire.Graphics, GnomanEmpire.Instance.Configuration.GetString( "SKN_FILE" ));
			manager.SkinDirectory = "data/skins";
			manager.AutoCreateRenderTarget = ( GnomanEmpire.Instance.Configuration.GetValue( "CREATE_RENDER_TARGET" ) != 0 );

			mouseOver = ( GnomanEmpire.Instance.Configuration.GetValue( "MOUSE_OVER_GUI" ) != 0 );

			this.Initialize();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the manager.
		/// </summary>
		/// <value>The manager.</value>

		public Manager Manager
		{
			get
			{
				return manager;
			}
		}

		/// <summary>
		/// Gets the window root.
		/// </summary>
		/// <value>The window root.</value>

		public Window Root
		{
			get
			{
				return windowRoot;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the mouse is over the GUI.
		/// </summary>
		/// <value><c>true</c> if the mouse is over the GUI; otherwise, <c>false</c>.</value>

		public bool MouseOver
		{
			get
			{
				return mouseOver;
			}
		}

		public MenuStack MenuStack
		{
			set { menu = value; }
			get { return menu; }
		}

		public InGameHUD HUD
		{
			// Returns null unless the active stack is an InGameHUD, for example while the
			// front-end menu is showing.
			get { return menu as InGameHUD; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes this instance.
		/// </summary>

		public void Initialize()
		{
			manager.Initialize();
			manager.RenderTarget = manager.CreateRenderTarget();
			// Scales input from screen space into render-target space. For example, a 1920x1080
			// screen with a 1280x720 target gives factors of 1.5 and 1.5. A target width or height
			// of zero gives an infinite factor, because float division does not throw.
			manager.Input.InputOffset = new InputOffset(
				GnomanEmpire.Instance.Configuration.GetValue( "GUI_ALIGN_X" ),
				GnomanEmpire.Instance.Configuration.GetValue( "GUI_ALIGN_Y" ),
				manager.ScreenWidth / (float)manager.TargetWidth,
				manager.ScreenHeight / (float)manager.TargetHeight );

			manager.ToolTipDelay = GnomanEmpire.Instance.Configuration.GetValue( "TOOLTIP_DELAY" );
			manager.MenuDelay = GnomanEmpire.Instance.Configuration.GetValue( "MENU_DELAY" );

			windowRoot = new Window(manager);
			windowRoot.Init();

			// The configured value is cast to a byte, so it is truncated to its low eight bits.
			windowRoot.Alpha = (byte)GnomanEmpire.Instance.Configuration.GetValue( "ROOT_OPACITY" );
			windowRoot.Width = manager.TargetWidth;
			windowRoot.Height = manager.TargetHeight;
			windowRoot.Shadow = GnomanEmpire.Instance.Configuration.GetValue( "SHOW_BG_SHADOW" ) != 0;
			windowRoot.Left = GnomanEmpire.Instance.Configuration.GetValue( "BG_OFFSET_X" );
			windowRoot.Top = GnomanEmpire.Instance.Configuration.GetValue( "BG_OFFSET_Y" );

			windowRoot.CloseButtonVisible = GnomanEmpire.Instance.Configuration.GetValue( "CLOSE_BUTTON_VISIBLE" ) != 0;
			windowRoot.Resizable = GnomanEmpire.Instance.Configuration.GetValue( "RESIZABLE" ) != 0;
			windowRoot.Movable = GnomanEmpire.Instance.Configuration.GetValue( "MOVABLE" ) != 0;
			windowRoot.Text = "";

			windowRoot.MouseOver += new MouseEventHandler(windowRoot_MouseOver);
			windowRoot.MouseOut += new MouseEventHandler(windowRoot_MouseOut);
			windowRoot.FocusGained += new Controls.EventHandler(windowRoot_FocusGained);
			windowRoot.FocusLost += new Controls.EventHandler( windowRoot_FocusLost);

			windowRoot.BorderVisible = GnomanEmpire.Instance.Configuration.GetValue( "BORDER_VISIBLE" ) != 0;
			windowRoot.StayOnBack = GnomanEmpire.Instance.Configuration.GetValue( "ALWAYS_ON_BACK" ) != 0;
			windowRoot.CanFocus = GnomanEmpire.Instance.Configuration.GetValue( "CAN_FOCUS" ) != 0;
			windowRoot.Passive = GnomanEmpire.Instance.Configuration.GetValue( "PASSIVE" ) != 0;
			// The integer setting is cast directly to Anchors flags without a range check.
			windowRoot.Anchor = (Anchors)GnomanEmpire.Instance.Configuration.GetValue( "ANCHORED" );
			manager.Add(windowRoot);
			// Sent to the back after being added, so that controls added later draw above the
			// background window.
			windowRoot.SendToBack();

			// Subscribes every time Initialize runs, so calling it twice attaches the reset
			// handler twice.
			GnomanEmpire.Instance.Graphics.DeviceReset += new EventHandler<System.EventArgs>(Graphics_DeviceReset);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>

		public void Clear()
		{
			GnomanEmpire gnomanEmpire = GnomanEmpire.Instance;

			// Builds a new manager but does not initialize it, rebuild the root window or set a
			// render target. Initialize must run again before the manager is used. The root window
			// and the DeviceReset subscription from the previous Initialize remain in place.
			manager = new Manager( gnomanEmpire, gnomanEmpire.Graphics, GnomanEmpire.Instance.Configuration.GetString( "SKN_FILE" ) );
			manager.SkinDirectory = "data/skins";
			manager.AutoCreateRenderTarget = ( GnomanEmpire.Instance.Configuration.GetValue( "CREATE_RENDER_TARGET" ) != 0 );

			mouseOver = ( GnomanEmpire.Instance.Configuration.GetValue( "MOUSE_OVER_GUI" ) != 0 );
		}

		/// <summary>
		/// Handles the DeviceReset event of the Graphics control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>

		void Graphics_DeviceReset(object sender, System.EventArgs e)
		{
			// Runs only when a render target exists. The old target is disposed before its
			// replacement is created, and the input offset is rebuilt from the new size. Without
			// this, mouse positions would keep the scale factors of the old target.
			if (manager.RenderTarget != null)
			{
				manager.RenderTarget.Dispose();
				manager.RenderTarget = manager.CreateRenderTarget();
				manager.Input.InputOffset = new InputOffset(
				GnomanEmpire.Instance.Configuration.GetValue( "GUI_ALIGN_X" ),
				GnomanEmpire.Instance.Configuration.GetValue( "GUI_ALIGN_Y" ),
				manager.ScreenWidth / (float)manager.TargetWidth,
				manager.ScreenHeight / (float)manager.TargetHeight );
			}

			// Keeps the background window covering the whole target after the device resets, even
			// when no render target was recreated.
			if (windowRoot != null)
			{
				windowRoot.Height = manager.TargetHeight;
				windowRoot.Width = manager.TargetWidth;
			}
		}

		/// <summary>
		/// Handles the MouseOver event of the windowRoot control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Controls.MouseEventArgs"/> instance containing the event data.</param>

		void windowRoot_MouseOver(object sender, MouseEventArgs e)
		{
			// The flag comes from configuration, so a zero MOUSE_OVER_GUI keeps MouseOver false
			// even while the pointer is over the root window.
			mouseOver = GnomanEmpire.Instance.Configuration.GetValue( "MOUSE_OVER_GUI" ) != 0;
		}

		/// <summary>
		/// Handles the MouseOut event of the windowRoot control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Controls.MouseEventArgs"/> instance containing the event data.</param>

		void windowRoot_MouseOut(object sender, MouseEventArgs e)
		{
			// On mouse-out the flag follows CONSOLE_VISIBLE, not MOUSE_OVER_GUI. This means it can
			// stay true after the pointer leaves the root window.
			mouseOver = GnomanEmpire.Instance.Configuration.GetValue( "CONSOLE_VISIBLE" ) != 0;
		}

		/// <summary>
		/// Handles the FocusGained event of the windowRoot control
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Controls.EventArgs"/> instance containing the event data.</param>

		void windowRoot_FocusGained(object sender, Controls.EventArgs e)
		{
		}

		/// <summary>
		/// Handles the FocusLost event of the windowRoot control
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Controls.EventArgs"/> instance containing the event data.</param>

		void windowRoot_FocusLost(object sender, Controls.EventArgs e)
		{
		}

		/// <summary>
		/// Adds the specified control.
		/// </summary>
		/// <param name="control">The control.</param>

		public void Add(Control control)
		{
			manager.Add( control );
		}

		/// <summary>
		/// Removes the specified control.
		/// </summary>
		/// <param name="control">The control.</param>

		public void Remove(Control control)
		{
			// The control is disposed before it is removed from the manager. Callers must not use
			// the control after this call.
			control.Dispose();
			manager.Remove( control );
		}

		/// <summary>
		/// Adds the message.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="channel">The channel.</param>

		public void AddMessage( string msg, ConsoleWindow.Channel channel )
		{

		}

		/// <summary>
		/// Updates the state of this instance.
		/// </summary>
		/// <param name="gameTime">The game time.</param>

		public void Update(GameTime gameTime)
		{
			manager.Update(gameTime);

			// Menus receive elapsed game time in seconds as a float. They are updated after the
			// manager, so they see the manager's state for this frame.
			if (menu != null)
				menu.Update( (float) gameTime.ElapsedGameTime.TotalSeconds );
		}

		/// <summary>
		/// Draws this instance.
		/// </summary>
		/// <param name="gameTime">The game time.</param>

		public void BeginDraw(GameTime gameTime)
		{
			manager.Draw(gameTime);
		}

		/// <summary>
		/// Must be paired with BeginDraw each frame. BeginDraw calls manager.Draw and this call
		/// calls manager.EndDraw.
		/// </summary>
		public void EndDraw()
		{
			manager.EndDraw();
		}

		#region Menu Handling

		public void CreateMainMenu()
		{
			// Clears the current stack's contents before replacing it. The old stack object is
			// then dropped and is not kept anywhere else here.
			ClearMenus();

			CreateMenu( new FrontEndMenu() );
		}

		public void CreateInGameHUD()
		{
			// Set before the menus are switched, so the root window's passivity is already in
			// effect when the HUD is created.
			windowRoot.Passive = ( GnomanEmpire.Instance.Configuration.GetValue( "SHOW_ROOT_WINDOW" ) != 0 );

			ClearMenus();

			CreateMenu( new InGameHUD() );
		}

		private void CreateMenu( MenuStack stack )
		{
			menu = stack;
		}

		private void ClearMenus()
		{
			if (menu != null)
				menu.Clear();
		}

		#endregion

		#endregion
	}
}
