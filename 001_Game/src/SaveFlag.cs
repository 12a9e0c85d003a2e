namespace Game
{
    /// <summary>
    /// Save versions at which the map entities' save format changed; a save older than a flag is
    /// read in the old format. The material ID steps are GnomanEmpire's Numeric_Materials,
    /// Full_MaterialID and New_RND_MaterialIDs.
    /// </summary>
    public enum SaveFlag : uint
    {
        Grass_WeightedSpriteRefactor = 3,
        MaterialID_Converted = 66,
        MaterialIDStringSerialized = 76,
        MaterialID_Reconverted = 78,
    }
}
