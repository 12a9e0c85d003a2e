/*
 * Covers the whole screen with a transparent panel that shows a "Press Escape to return." hint at
 * the bottom. The constructor adds the panel to the GUI manager and subscribes to graphics device
 * resets so it can resize to the new screen; Dispose drops that subscription. Each Update checks
 * Escape and pops whatever window is on top of the menu stack.
 */
#region Using Directives

using System;

using Game.GUI.Controls;
using EventArgs = System.EventArgs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Game.GUI
{
  public sealed class PreviewGameWindow : Game.GUI.Controls.Panel
  {
    private CreateWorldOptions mWorldOptions;

    public PreviewGameWindow( Manager manager, CreateWorldOptions worldOptions )
      : base( manager )
    {
      Init();

      Width = Manager.ScreenWidth;
      Height = Manager.ScreenHeight;
      Color = Microsoft.Xna.Framework.Color.Transparent;

      Label label = new Label( Manager );

      label.Left = label.Margins.Left;
      // Placed from ClientHeight at construction; onDeviceReset only resizes the panel and leaves
      // the label where it is.
      label.Top = ClientHeight - ClientMargins.Bottom - label.Height - label.Margins.Bottom;
      label.Text = "Press Escape to return.";
      label.Width = 400;
      Add( label );

      mWorldOptions = worldOptions;

      GnomanEmpire.Instance.GuiManager.Add( this );

      GnomanEmpire.Instance.Graphics.DeviceReset += onDeviceReset;
    }

    protected override void Dispose( bool disposing )
    {
      base.Dispose(disposing);
      
      if( disposing )
      {
        GnomanEmpire.Instance.Graphics.DeviceReset -= onDeviceReset;
      }
    }

    protected internal override void Update( GameTime gameTime )
    {
      base.Update(gameTime);
      if( GnomanEmpire.Instance.InputManager.IsDown(Microsoft.Xna.Framework.Input.Keys.Escape) )
        GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
    }

    private void onDeviceReset( object sender, EventArgs e )
    {
      Width = Manager.ScreenWidth;
      Height = Manager.ScreenHeight;
    }
  }
}
