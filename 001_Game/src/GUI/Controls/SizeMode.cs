namespace Game.GUI.Controls
{
    /// <summary>
    /// How an image is fitted into the rectangle it is drawn in.
    /// </summary>
    public enum SizeMode
    {
        Normal,
        Centered,
        Stretched,
        Fit
    }
}
