namespace Game
{
    /// <summary>
    /// Saved as a byte by ConstructedTerrain, so the values must stay.
    /// </summary>
    public enum ConstructedTerrainType : byte
    {
        Wall,
        Floor,
        Chiseled
    }
}
