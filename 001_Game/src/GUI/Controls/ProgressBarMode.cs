namespace Game.GUI.Controls
{
    /// <summary>
    /// Whether a <see cref="ProgressBar"/> shows its value or a running indicator.
    /// </summary>
    public enum ProgressBarMode
    {
        Default,
        Indefinite
    }
}
