namespace Game
{
    /// <summary>
    /// Content ids the pastures and troughs name directly: the default pasture animal (R_ race),
    /// its food and the other food items (O_ items).
    /// </summary>
    public static class Tags
    {
        public const string R_Leoterry = "Leoterry";
        public const string O_BlackGrubs = "BlackGrubs";
        /// <summary>A trough holding this is never filled by a gnome.</summary>
        public const string O_DirtSlab = "DirtSlab";
        /// <summary>Food a new trough starts with.</summary>
        public const string O_BlueFish = "BlueFish";
    }
}
