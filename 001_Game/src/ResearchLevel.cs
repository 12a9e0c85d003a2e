namespace Game
{
    /// <summary>
    /// Tinkering levels of the blueprint research; a blueprint's Difficulty is the level that
    /// unlocks it, and research ends at Master.
    /// </summary>
    public enum ResearchLevel
    {
        None = 0,
        Master = 5,
    }
}
