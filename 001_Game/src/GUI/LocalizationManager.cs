/*
 * Holds fixed English text and label widths for the pasture window, looked up by key; the pasture
 * overview tab reads both while laying out its labels and filling their text.
 */
using System.Collections.Generic;

namespace Game.GUI
{
    /// <summary>
    /// Text and label widths of the pasture window, read by a visible name. A name the table lacks
    /// gives the name itself.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Keys match case-sensitively with the default comparer, and entries holding {0} or {1}
        /// are format strings that callers fill through string.Format.
        /// </summary>
        static readonly Dictionary<string, string> sStrings = new Dictionary<string, string>
        {
            { "PasturedAnimalsLabel", "Animals: {0} / {1}" },
            { "PastureTotalSpace", "Space: {0}" },
            { "PastureAnimalSize", "Animal size: {0}" },
            { "PastureMaxFood", "Food: {0}" },
            { "PastureTypeLabel", "Animal" },
            { "PastureFoodLabel", "Food" },
            { "PastureFoodMaterial1", "{0} ({1})" },
            { "PastureAnimalPriorityLabel", "Priority" },
            { "Suspend", "Suspend" },
            { "MaleSlots", "Males" },
            { "FemaleSlots", "Females" },
            { "jumptopasture", "Go to" },
        };

        static readonly Dictionary<string, int> sWidths = new Dictionary<string, int>
        {
            { "PastureTypeLabel", 60 },
            { "PastureFoodLabel", 60 },
        };

        public static string GetString(string name)
        {
            string text;
            return sStrings.TryGetValue(name, out text) ? text : name;
        }

        public static int GetControlWidth(string name)
        {
            // The indexer throws KeyNotFoundException for a name missing from sWidths, unlike
            // GetString, so only the two listed names can be asked for.
            return sWidths[name];
        }
    }
}
