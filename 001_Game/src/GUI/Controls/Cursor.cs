using System;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A mouse cursor read by <see cref="CursorReader"/>: the handle user32 gave for the cursor
    /// file. Only Windows has that loader; nothing in the game loads or shows a cursor.
    /// </summary>
    public sealed class Cursor
    {
        public Cursor(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
