using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Reads MonoGame's mouse and keyboard once a frame and tells what changed since the last.
    /// </summary>
    public class InputSystem
    {
        private MouseState mouse;
        private MouseState oldMouse;
        private KeyboardState keyboard;
        private KeyboardState oldKeyboard;
        private List<char> characters = new List<char>();
        private List<char> typed = new List<char>();

        public InputSystem()
        {
            InputOffset = new InputOffset(0, 0, 1f, 1f);
        }

        /// <summary>
        /// Gets or sets where the GUI lies on the screen and how it is scaled.
        /// </summary>
        public InputOffset InputOffset { get; set; }

        /// <summary>
        /// Gets or sets where Update reads the mouse and the keyboard: MonoGame's devices.
        /// </summary>
        internal System.Func<MouseState> MouseSource = Mouse.GetState;
        internal System.Func<KeyboardState> KeyboardSource = Keyboard.GetState;

        internal MouseState MouseState { get { return mouse; } }

        /// <summary>
        /// Gets the mouse position in the GUI's space.
        /// </summary>
        internal Point Position
        {
            get
            {
                return new Point((int)((mouse.X - InputOffset.X) / InputOffset.RatioX),
                                 (int)((mouse.Y - InputOffset.Y) / InputOffset.RatioY));
            }
        }

        internal bool Moved { get { return mouse.X != oldMouse.X || mouse.Y != oldMouse.Y; } }
        internal int WheelDelta { get { return mouse.ScrollWheelValue - oldMouse.ScrollWheelValue; } }

        /// <summary>
        /// Gets the keys that went down this frame.
        /// </summary>
        internal IEnumerable<Keys> PressedKeys
        {
            get { return keyboard.GetPressedKeys().Where(k => !oldKeyboard.IsKeyDown(k)); }
        }

        /// <summary>
        /// Gets the characters typed since the last frame.
        /// </summary>
        internal IEnumerable<char> Characters { get { return characters; } }

        internal void Update()
        {
            oldMouse = mouse;
            mouse = MouseSource();
            oldKeyboard = keyboard;
            keyboard = KeyboardSource();
            lock (typed)
            {
                characters.AddRange(typed);
                typed.Clear();
            }
        }

        internal void AddCharacter(char c)
        {
            lock (typed)
                typed.Add(c);
        }

        internal void ClearCharacters()
        {
            characters.Clear();
        }

        private static ButtonState StateOf(MouseState state, MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left: return state.LeftButton;
                case MouseButton.Right: return state.RightButton;
                case MouseButton.Middle: return state.MiddleButton;
            }
            return ButtonState.Released;
        }

        internal bool IsPressed(MouseButton button)
        {
            return StateOf(mouse, button) == ButtonState.Pressed && StateOf(oldMouse, button) == ButtonState.Released;
        }

        internal bool IsReleased(MouseButton button)
        {
            return StateOf(mouse, button) == ButtonState.Released && StateOf(oldMouse, button) == ButtonState.Pressed;
        }
    }
}
