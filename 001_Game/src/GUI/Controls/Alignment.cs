namespace Game.GUI.Controls
{
    /// <summary>
    /// Placement of a text inside its rectangle.
    /// </summary>
    public enum Alignment
    {
        None,
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Left = MiddleLeft,
        Right = MiddleRight,
        Middle_Left = MiddleLeft
    }
}
