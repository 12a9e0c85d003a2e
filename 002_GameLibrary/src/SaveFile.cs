namespace GameLibrary
{
    /// <summary>
    /// Save file versions at which the definitions' own serialized layout changed.
    /// </summary>
    public static class SaveFile
    {
        public const uint SERIALIZEDSPRITEMATERIAL_VERSION = 63;
    }
}
