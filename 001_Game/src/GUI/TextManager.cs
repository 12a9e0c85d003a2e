using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Game.GUI
{
    /// <summary>
    /// Fills the "#Name#" marks of a text with the game's interface text of that name; a name the
    /// table lacks is left as it stands.
    /// </summary>
    public sealed class TextManager
    {
        public static readonly TextManager Instance = new TextManager();

        readonly Dictionary<string, string> mTexts = new Dictionary<string, string>
        {
            { "GameUI_Overview", "Overview" },
            { "GameUI_Skills", "Skills" },
            { "GameUI_Kills", "Kills" },
        };

        public string FillTextMarks(string text)
        {
            return Regex.Replace(text, "#([A-Za-z0-9_]+)#", m =>
            {
                string value;
                return mTexts.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
            });
        }
    }
}
