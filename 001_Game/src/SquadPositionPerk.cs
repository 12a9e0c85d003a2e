namespace Game
{
    /// <summary>
    /// Perk of a squad position. Saved as an int and shown as a combo box index, so the values
    /// run from 0 without gaps.
    /// </summary>
    public enum SquadPositionPerk
    {
        None,
        Highlander,
        Frenzy,
        WayOfTheGnome,
        Scout,
        Guard,
        Marksgnome,
        Sharpshooter,
        FinishHim,
        Cripple,
        Disarm,
        Blind,
        Taunt,
        Commander,
        SurvivalInstinct,
        Sneaky,
        Conservationist,
        Swashbuckler
    }
}
