namespace Game.GUI.Controls
{
    /// <summary>
    /// Maps the mouse from screen space into the space of the GUI's render target: the target is
    /// drawn at (X, Y) and scaled by (RatioX, RatioY).
    /// </summary>
    public struct InputOffset
    {
        public int X;
        public int Y;
        public float RatioX;
        public float RatioY;

        public InputOffset(int x, int y, float ratioX, float ratioY)
        {
            X = x;
            Y = y;
            RatioX = ratioX;
            RatioY = ratioY;
        }
    }
}
