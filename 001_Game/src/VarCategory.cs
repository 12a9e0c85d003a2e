/*
 * Wraps one category name in each of five fixed instances, and the private constructor keeps these
 * as the only categories; Get passes the name on to Var's lookup.
 */
namespace Game
{
    /// <summary>
    /// A group of tuning values in Content/Vars.txt, read by name.
    /// </summary>
    public sealed class VarCategory
    {
        public static readonly VarCategory Solar = new VarCategory("Solar");
        public static readonly VarCategory Weather = new VarCategory("Weather");
        public static readonly VarCategory Calendar = new VarCategory("Calendar");
        public static readonly VarCategory Keys = new VarCategory("Keys");
        public static readonly VarCategory Notifications = new VarCategory("Notifications");

        private readonly string mName;

        private VarCategory(string name)
        {
            mName = name;
        }

        /// <summary>
        /// Throws KeyNotFoundException when Vars.txt has no line for this category and name.
        /// </summary>
        public Var Get(string name)
        {
            return Var.Get(mName, name);
        }
    }
}
