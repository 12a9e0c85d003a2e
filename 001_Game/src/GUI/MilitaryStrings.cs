namespace Game.GUI
{
    /// <summary>
    /// Text of the military windows.
    /// </summary>
    public static class MilitaryStrings
    {
        /// <summary>The entry above the weapon groups in a hand slot's item list.</summary>
        public const string WeaponGroupItemHeader = "Weapon groups";
    }
}
