namespace Game.GUI
{
    /// <summary>
    /// Text of the load game window, and the names of a mod's info file as it reads them.
    /// </summary>
    public static class Resources
    {
        public const string LoadGameWindowBack = "Back";
        public const string LoadGameWindowLoad = "Load";
        public const string LoadGameWindowDelete = "Delete";
        public const string LoadGameWindowLastPlayed = "Last played: {0}";
        public const string LoadGameWindowModFolder = "Mod: {0}";
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm";
        /// <summary>The info file of a mod, as the new game window reads it.</summary>
        public const string ModInfoFileName = "itemInfo.txt";
        public const string ModInfoFileSuffix = "/itemInfo.txt";
    }
}
