/*
 * Keeps the current and previous keyboard snapshots so that key input can be read either as a
 * change since the last frame or as a held state. Update must be called once per frame; it shifts
 * State into PreviousState before polling. If Update is never called, both snapshots stay default
 * and JustPressed and JustReleased never fire. The delegate methods wrap the same tests as
 * InputMethod callbacks that return 1 or 0. They read the snapshots when invoked, not when
 * created.
 */
using Microsoft.Xna.Framework.Input;

namespace XnaInput
{
	public sealed class KeyboardHelper
	{
		public KeyboardState State;
		public KeyboardState PreviousState;

		public KeyboardHelper()
		{

		}

		public void Update()
		{
			PreviousState = State;
			State = Keyboard.GetState();
		}

		public Keys[] GetPressedKeys()
		{
			return State.GetPressedKeys();
		}

		/// <summary>
		/// True only on the first frame the key is down: for example, up last frame and down now.
		/// </summary>
		public bool JustPressed( Keys key )
		{
			if ( State.IsKeyDown( key ) )
				return PreviousState.IsKeyUp( key );
			return false;
		}

		public bool JustReleased( Keys key )
		{
			if ( State.IsKeyUp( key ) )
				return PreviousState.IsKeyDown( key );
			return false;
		}

		public bool Up( Keys key )
		{
			return State.IsKeyUp( key );
		}

		public bool Down( Keys key )
		{
			return State.IsKeyDown( key );
		}

		public bool NoModifierHeld() 
		{
			return ! Down( Keys.LeftAlt ) && 
				   ! Down( Keys.RightAlt ) &&
				   ! Down( Keys.LeftControl ) && 
				   ! Down( Keys.RightControl ) &&
				   ! Down( Keys.LeftShift ) && 
				   ! Down( Keys.RightShift );
		}
		/// <summary>
		/// Unlike JustPressed, this also requires that no Alt, Control or Shift key is held, so the
		/// plain binding does not fire for a modified combination.
		/// </summary>
		public InputMethod JustPressedDelegate( Keys key ) 
		{
			return delegate() 
			{
			  if ( State.IsKeyDown( key ) && PreviousState.IsKeyUp( key ) && NoModifierHeld() )
			   return 1.0f;
			  return 0f;
			};
		} 
		public InputMethod JustReleasedDelegate( Keys key ) 
		{
			return delegate() 
			{
				 if ( State.IsKeyUp( key ) && PreviousState.IsKeyDown( key ) )
			   return 1.0f;
			   return 0.0f;
			  };
		} 
		public InputMethod UpDelegate( Keys key ) 
		{
			return delegate() 
			{
			   if ( State.IsKeyUp( key ) )
			   return 1.0f;
			   return 0f;
			};
		}

		public InputMethod DownDelegate( Keys key ) 
		{
			return delegate() 
			{
			   if ( State.IsKeyDown( key ) )
			   return 1.0f;
			   return 0.0f;
			};
		}

		/// <summary>
		/// Fires when low is first pressed while high is already held; pressing them in the other
		/// order does not fire.
		/// </summary>
		public InputMethod TwoKeyJustPressedDelegate( Keys high, Keys low ) 
		{
			return delegate() 
			{
			   if ( Down( high ) && JustPressed( low ) )
			   return 1.0f;
			   return 0f;
			};
		}

		/// <summary>
		/// Fires on the frame the pair breaks, whichever key lets go first; if both are released in
		/// the same frame, the first test passes.
		/// </summary>
		public InputMethod TwoKeyJustReleasedDelegate( Keys high, Keys low ) 
		{
			return delegate() 
			{
			   // Lower key is released while higher key was held, or
			   if ( PreviousState.IsKeyDown( high ) && JustReleased( low ) )
			   return 1f;

			   // Higher key is released, and low key is held
			   if ( JustReleased( high ) && Down( low ) )
			   return 1f;

			   return 0f;
			};
		}

		/// <summary>
		/// A held test that is true on every frame both keys are down, whatever order they were
		/// pressed in.
		/// </summary>
		public InputMethod TwoKeyDown( Keys high, Keys low )
		{
			return delegate()
			{
				if ( Down( high ) && Down( low ) )
				return 1f;
				return 0f;
			};
		}

	}
}
