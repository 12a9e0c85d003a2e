namespace Game
{
    /// <summary>
    /// Save versions at which the map entities' save format changed; a save older than a flag is
    /// read in the old format.
    /// </summary>
    public enum SaveFlag : uint
    {
        Grass_WeightedSpriteRefactor = 3,
        MaterialID_Converted = GnomanEmpire.Numeric_Materials,
        MaterialIDStringSerialized = GnomanEmpire.Full_MaterialID,
        MaterialID_Reconverted = GnomanEmpire.New_RND_MaterialIDs,
    }
}
