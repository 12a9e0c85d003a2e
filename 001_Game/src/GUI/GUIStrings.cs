/*
 * Holds one fixed string for each page of the character window, each value spelled the same as its
 * constant's name.
 */
namespace Game.GUI
{
    /// <summary>
    /// Page names of the character window.
    /// </summary>
    public static class GUIStrings
    {
        public const string Overview = "Overview";
        public const string Attack = "Attack";
        public const string Health = "Health";
        public const string Inventory = "Inventory";
        public const string Skills = "Skills";
        public const string Rooms = "Rooms";
        public const string Kills = "Kills";
    }
}
