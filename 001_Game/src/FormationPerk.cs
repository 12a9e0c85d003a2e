namespace Game
{
    /// <summary>
    /// Perk of a formation. Saved as an int and shown as a combo box index.
    /// </summary>
    public enum FormationPerk
    {
        None,
        KeepYourEyesOpen,
        ShieldWall,
        BestDefense,
        FiringSquad,
        FireAtWill,
        SuppressiveFire
    }
}
