namespace Game
{
    /// <summary>
    /// Saved as an int (World, DifficultySetting), so the order must stay: it is the order of
    /// the difficulty switch in DifficultySetting.
    /// </summary>
    public enum GameMode
    {
        Peaceful,
        Easy,
        Normal,
        Hard,
        SuddenDeath,
        Custom
    }
}
