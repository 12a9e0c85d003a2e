namespace Game.GUI.Controls
{
    /// <summary>
    /// Distances from the four edges of a rectangle.
    /// </summary>
    public struct Margins
    {
        private int left;
        private int top;
        private int right;
        private int bottom;

        public Margins(int all) : this(all, all, all, all)
        {
        }

        public Margins(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public int Left { get { return left; } }
        public int Top { get { return top; } }
        public int Right { get { return right; } }
        public int Bottom { get { return bottom; } }

        /// <summary>
        /// Gets the sum of the left and right margins.
        /// </summary>
        public int Horizontal { get { return left + right; } }

        /// <summary>
        /// Gets the sum of the top and bottom margins.
        /// </summary>
        public int Vertical { get { return top + bottom; } }
    }
}
