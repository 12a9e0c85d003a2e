namespace Game
{
    /// <summary>
    /// Kind of a combat log line; picks its colour and prefix. Saved as an int.
    /// </summary>
    public enum CombatMessageType
    {
        Hit,
        Miss,
        Defended,
        Status,
        Death
    }
}
