using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public Keys Key { get; private set; }

        /// <summary>
        /// Gets the typed character, or '\0' for a key that types none.
        /// </summary>
        public char Character { get; private set; }

        public KeyEventArgs(Keys key, char character)
        {
            Key = key;
            Character = character;
        }
    }
}
