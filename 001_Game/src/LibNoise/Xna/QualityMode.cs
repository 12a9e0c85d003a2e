namespace LibNoise.Xna
{
    /// <summary>
    /// How coherent noise is smoothed between lattice points: Low is linear, Medium a cubic and
    /// High a quintic S-curve.
    /// </summary>
    public enum QualityMode
    {
        Low,
        Medium,
        High
    }
}
