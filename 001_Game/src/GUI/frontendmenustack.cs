/*
 * Tracks GUI windows on a stack where only the top one is visible: pushing hides the current top,
 * and popping removes the top from the GUI manager and shows the window beneath. Clear removes
 * every window without making any visible. FrontEndMenu starts the stack with the main menu
 * window.
 */
#region Using Directives

using System.Collections.Generic;

using GameLibrary;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Game.GUI
{
  public class MenuStack
  {
    private Stack<Control> mWindowStack;

    public MenuStack()
    {
      mWindowStack = new Stack<Control>();
    }

    public virtual void Update(float dt)
    {
    }

    /// <summary>
    /// Only tracks the window; adding it to the GUI manager is left to the caller, as
    /// PreviewGameWindow does in its constructor.
    /// </summary>
    public void PushWindow( Control window )
    {
      if( mWindowStack.Count > 0 )
        mWindowStack.Peek().Visible = false;

      mWindowStack.Push( window );
    }

    public void PopWindow()
    {
      // Stack.Pop throws InvalidOperationException if the stack is empty, so callers need at least
      // one pushed window.
      internalPopWindow();

      if( mWindowStack.Count > 0 )
        mWindowStack.Peek().Visible = true;
    }

    private void internalPopWindow()
    {
      Control window = mWindowStack.Pop();

      GnomanEmpire.Instance.GuiManager.Remove( window );
    }

    public Control PeekTop()
    {
      if( mWindowStack.Count > 0 )
        return mWindowStack.Peek();

      return null;
    }

    public virtual void Clear()
    {
      while( mWindowStack.Count > 0 )
        internalPopWindow();
    }
  }

  public sealed class FrontEndMenu : MenuStack
  {
    public FrontEndMenu()
    {
      this.PushWindow( new MainMenuWindow( GnomanEmpire.Instance.GuiManager.Manager ) );
    }
  }
}
