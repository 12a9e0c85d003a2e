namespace GameLibrary
{
    /// <summary>
    /// Names shared by the definitions.
    /// </summary>
    public static class ApplicationDef
    {
        /// <summary>
        /// Format of the placeholder text of a definition that has none; {0} is the kind's name key.
        /// </summary>
        public const string NONE_NAME = "{0}_NONE";
    }
}
