namespace GameLibrary
{
    /// <summary>
    /// Sizes of the world's sprite grid, in pixels.
    /// </summary>
    public static class WorldConstants
    {
        public const float HalfTileSize = 16f;
    }
}
