using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// The game's own text table, looked up by a visible key, read from Content/Text.txt (key=value
    /// lines). A key the table lacks gives the key itself, so a missing entry shows up on screen
    /// instead of failing.
    /// </summary>
    public static class Localization
    {
        static Dictionary<string, string> mStrings;

        public static string Get(string key)
        {
            if (mStrings == null)
            {
                mStrings = Load();
            }
            string text;
            return mStrings.TryGetValue(key, out text) ? text : key;
        }

        public static string BuildString(string key)
        {
            return Get(key);
        }

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine("Content", "Text.txt"))))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int split = line.IndexOf('=');
                    if (split < 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    strings[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            return strings;
        }
    }
}
