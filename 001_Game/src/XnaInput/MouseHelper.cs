/*
 * Keeps the mouse state of this frame and the previous one, shifted by Update, and answers
 * position, movement and button changes by comparing the two. The button methods return
 * InputMethod closures.
 */
using Microsoft.Xna.Framework.Input;

namespace XnaInput
{
	public sealed class MouseHelper
	{
		/// <summary>
		/// Values equal Game.MouseButtons.
		/// </summary>
		public enum Button
		{
			Left,
			Right,
			Middle,
		}

		public MouseState State;
		public MouseState PreviousState;

		public void Update()
		{
			// Copying before polling keeps the two states one frame apart; the other order would
			// make every delta and edge test read zero.
			PreviousState = State;
			State = Mouse.GetState();
		}

		public int X() { return State.X; }
		public int Y() { return State.Y; }

		public void X(int x)
		{
			Mouse.SetPosition(x, State.Y);
			// Re-reading at once makes the next Update measure from the set position, so the jump
			// is not counted as movement.
			State = Mouse.GetState();
		}

		public void Y(int y)
		{
			Mouse.SetPosition(State.X, y);
			State = Mouse.GetState();
		}

		public int DeltaX() { return State.X - PreviousState.X; }
		public int DeltaY() { return State.Y - PreviousState.Y; }
		public int DeltaScrollWheelValue() { return State.ScrollWheelValue - PreviousState.ScrollWheelValue; }

		static ButtonState Of(MouseState state, Button button)
		{
			switch (button)
			{
				case Button.Right: return state.RightButton;
				case Button.Middle: return state.MiddleButton;
				default: return state.LeftButton;
			}
		}

		public InputMethod JustPressed(Button button)
		{
			// The closure reads State when it is called, not when it is built, so one returned
			// method stays current across frames and gives 1 for a single Update after a press.
			return () => Of(State, button) == ButtonState.Pressed && Of(PreviousState, button) == ButtonState.Released ? 1f : 0f;
		}

		public InputMethod JustReleased(Button button)
		{
			return () => Of(State, button) == ButtonState.Released && Of(PreviousState, button) == ButtonState.Pressed ? 1f : 0f;
		}

		public InputMethod Up(Button button)
		{
			return () => Of(State, button) == ButtonState.Released ? 1f : 0f;
		}

		public InputMethod Down(Button button)
		{
			return () => Of(State, button) == ButtonState.Pressed ? 1f : 0f;
		}
	}
}
