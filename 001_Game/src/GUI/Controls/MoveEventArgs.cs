/*
 * Passes a control's new top-left position together with the old one, so move handlers can tell
 * how far it moved.
 */
namespace Game.GUI.Controls
{
    public delegate void MoveEventHandler(object sender, MoveEventArgs e);

    public class MoveEventArgs : EventArgs
    {
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int OldLeft { get; private set; }
        public int OldTop { get; private set; }

        public MoveEventArgs(int left, int top, int oldLeft, int oldTop)
        {
            Left = left;
            Top = top;
            OldLeft = oldLeft;
            OldTop = oldTop;
        }
    }
}
