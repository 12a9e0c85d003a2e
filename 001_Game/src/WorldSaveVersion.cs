namespace Game
{
    /// <summary>
    /// Save versions at which the save format of bodies and golems changed, oldest first. They
    /// come after the difficulty settings (100); saves are stamped with
    /// GameSaveHeader.CurrentVersion, which is above all of them.
    /// </summary>
    public enum WorldSaveVersion : uint
    {
        FINAL5 = 101,
        FINAL6,
        FINAL7,
        FINAL8,
        FINAL9,
        IrregularSizedItemsUpdate,
        GolemSerializationUpdate,
    }
}
