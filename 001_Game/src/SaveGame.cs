namespace Game
{
    /// <summary>
    /// Save versions at which the character's save format changed; a save older than one of them
    /// is read in the old format.
    /// </summary>
    public static class SaveGame
    {
        public const uint RACEID_REWRITE_FIXED_VERSION = 72;
        public const uint PAW_ANIMATION_CHANGES = 93;
        public const uint MERCIFUL_JOB_SERIALIZATION = 97;
    }
}
