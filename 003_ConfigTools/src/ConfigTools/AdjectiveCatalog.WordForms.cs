using System;
using System.Collections.Generic;
using App.Resources;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        /// <summary>
        /// The case forms of each noun closure() declines, by the lower-case word: 0 nominative,
        /// 1 after a noun, 2 after an adjective. Read from the library's string resources, one
        /// "word=form,form,form" a line.
        /// </summary>
        private static Dictionary<string, List<string>> Nouns()
        {
            return WordForms(StringResources.ResourceManager.GetString("Nouns", StringResources.Culture));
        }

        /// <summary>
        /// The forms of each adjective closure() agrees, by the lower-case word: 0 masculine,
        /// 1 neuter, 2 feminine and plural, 3 after an adjective.
        /// </summary>
        private static Dictionary<string, List<string>> Adjectives()
        {
            return WordForms(StringResources.ResourceManager.GetString("Adjectives", StringResources.Culture));
        }

        private static Dictionary<string, List<string>> WordForms(string table)
        {
            Dictionary<string, List<string>> forms = new Dictionary<string, List<string>>();
            foreach (string line in table.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] entry = line.Split('=');
                forms[entry[0].Trim().ToLower()] = new List<string>(entry[1].Split(','));
            }
            return forms;
        }
    }
}
