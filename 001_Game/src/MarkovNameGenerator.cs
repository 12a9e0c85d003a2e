/*
 * Generates random names from sample names with a character-level Markov chain whose key length is
 * the order. Each sample adds its opening characters to a list of starting prefixes. It also adds
 * mappings from every run of order characters to the character that follows it, with the separator
 * marking where the name ended. Name then grows a random starting prefix one character at a time
 * from that table and title-cases the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    /// <summary>
    /// A simple name generator using markov chains.
    /// </summary>
    public sealed class MarkovNameGenerator
    {
        private const char NameSeparator = ';';
        /// <summary>
        /// Each prefix maps to a list that keeps duplicates, so a successor seen more often in the
        /// samples is picked more often.
        /// </summary>
        Dictionary<string, List<char>> m_dicMapping;
        List<string> m_sampleNames;
        private Random m_rand;
        private int m_order;
        private int m_minLen;
        private int m_maxLen;

        List<string> m_generatedNames = new List<string>();

        public MarkovNameGenerator(List<string> sampleNames, int order, int minLength, int maxLength)
        {
            m_dicMapping = new Dictionary<string, List<char>>();
            m_sampleNames = new List<string>();
            // Seeded from the game-wide random source, so name generation follows that source's
            // sequence.
            m_rand = new Random(GnomanEmpire.Instance.Rand.Next());
            m_order = order;
            m_minLen = minLength;
            m_maxLen = maxLength;
            AddSampleNames(sampleNames);
        }

        public void AddNames(List<string> names)
        {
            AddSampleNames(names);
        }

        private void AddSampleNames(List<string> samples)
        {
            foreach (string sample in samples)
            {
                // invalid sample
                if (sample.Length < m_minLen)
                    continue;

                if (sample.Length < m_order)
                    continue;

                // With order 2, "anna" adds the start "an" and the mappings an→n and nn→a, then
                // na→separator so chains can end where the sample ended.
                string first = sample.Substring(0, m_order);
                m_sampleNames.Add(first);
                for (int i = 0; i < (sample.Length - m_order); ++i)
                {
                    string key = sample.Substring(i, m_order);
                    AssignMapping(key, sample[i + m_order]);
                }
                string last = sample.Substring(sample.Length - m_order, m_order);
                AssignMapping(last, NameSeparator);
            }
        }

        private void AssignMapping(string prefix, char next)
        {
            List<char> chars;
            if (m_dicMapping.TryGetValue(prefix, out chars) == true)
            {
                chars.Add(next);
            }
            else
            {
                chars = new List<char>();
                chars.Add(next);
                m_dicMapping[prefix] = chars;
            }
        }

        public string Name()
        {
            const int lengthLimit = 20;
            string generated = "";
            // Whole attempts repeat until a name reaches the minimum length; a short result is
            // discarded, not extended.
            while (generated.Length < m_minLen)
            {
                generated = IntialPrefix();
                // The hard cap of 20 stops chains that never reach a separator.
                while (generated.Length < lengthLimit)
                {
                    string prefix = generated.Substring(generated.Length - m_order, m_order);
                    // Once the name reaches the maximum length, the separator wins whenever the
                    // current prefix has ever ended a sample.
                    char nextLetter = RandomCharFor(prefix, generated.Length >= m_maxLen);
                    if (nextLetter == NameSeparator)
                        break;
                    generated += nextLetter;
                }
            }

            generated = generated.Substring(0, 1).ToUpper() + generated.Substring(1);

            string generatedWithRaceName = generated;
            // The starting prefix comes straight from a sample and may hold separators, so the
            // name is split on them, each part is capitalized, and the parts are joined by spaces:
            // "ab;cd" becomes "Ab Cd".
            string[] generatedWithRaceNames = generatedWithRaceName.Split(NameSeparator);
            string toBeBigName = "";
            for (int i = 0; i < generatedWithRaceNames.Length; ++i )
            {
                if (generatedWithRaceNames[i] == "")
                    continue;

                if(generatedWithRaceNames[i].Length == 1)
                {
                    generatedWithRaceNames[i] = generatedWithRaceNames[i].ToUpper();
                }
                else
                {
                    generatedWithRaceNames[i] = generatedWithRaceNames[i].Substring(0, 1).ToUpper() + generatedWithRaceNames[i].Substring(1).ToLower();
                }
                if (toBeBigName != "")
                    toBeBigName += " ";
                toBeBigName += generatedWithRaceNames[i];
            }
            // If every part was empty, the capitalized name is kept.
            if (toBeBigName.Length > 0)
                generated = toBeBigName;

            return generated;
        }

        private string IntialPrefix()
        {
            if (m_sampleNames.Count == 0)
                return "";
            return m_sampleNames[m_rand.Next(m_sampleNames.Count)];
        }

        private char RandomCharFor(string prefix, bool possiblyEnd)
        {
            List<char> possible;
            if (m_dicMapping.TryGetValue(prefix, out possible) == true)
            {
                if (possiblyEnd)
                {
                    if (possible.Contains(NameSeparator))
                    {
                        return NameSeparator;
                    }
                }
                return possible[m_rand.Next(possible.Count)];
            }
            // A prefix with no recorded successor ends the name.
            return NameSeparator;
        }
    }
}
