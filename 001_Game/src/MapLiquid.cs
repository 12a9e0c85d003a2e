namespace Game
{
    /// <summary>
    /// Liquid amounts the map's users name. A full cell holds 1.
    /// </summary>
    public static class MapLiquid
    {
        /// <summary>The most liquid one draw (a drink at a well) takes from a cell.</summary>
        public const float MaxLiquidAmount = 0.1f;
    }
}
