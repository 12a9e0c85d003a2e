/*
 * Passes a control's new width and height together with the old ones, so resize handlers can
 * compare sizes.
 */
namespace Game.GUI.Controls
{
    public delegate void ResizeEventHandler(object sender, ResizeEventArgs e);

    public class ResizeEventArgs : EventArgs
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int OldWidth { get; private set; }
        public int OldHeight { get; private set; }

        public ResizeEventArgs(int width, int height, int oldWidth, int oldHeight)
        {
            Width = width;
            Height = height;
            OldWidth = oldWidth;
            OldHeight = oldHeight;
        }
    }
}
