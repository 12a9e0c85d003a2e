namespace Game.GUI
{
    /// <summary>
    /// Text looked up by number, as the difficulty window asks for it: the numbers name entries
    /// of the game's string pool.
    /// </summary>
    public static class Localizer
    {
        public static string TranslateString(uint id)
        {
            return A.StringPool.GetString(unchecked((int)id));
        }
    }
}
