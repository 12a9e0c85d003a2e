namespace Game
{
    /// <summary>
    /// The game's own tuning values for how often a worker looks for hauling work, in seconds.
    /// </summary>
    public static class MindConstants
    {
        public const float MinSeekWorkDelay = 0f;
        public const float SeekWorkBaseDelay = 1f;
        public const float SeekWorkJitter = 1f;
    }
}
