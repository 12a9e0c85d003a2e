namespace GameLibrary
{
    /// <summary>
    /// Sprite tiles named in code. A member's name is its sprite ID (ToString()); older saves
    /// store the number, so new entries go at the end.
    /// </summary>
    public enum TileID
    {
        Spotlight,
        SpotlightBad,
        Selected,
        Recruit_Sit_S,
        AquaDeep0,
        AquaShallow0
    }
}
