/*
 * Loads language, name, word and naming-rule data from content at construction and turns it into
 * random names. Person names come from Markov generators chosen by language and gender. Enemy,
 * item, squad and faction names pick a rule from a fixed slot of the naming-rule array and pass it
 * to GrammarEngineAPI. That method hands the rule to a type loaded by reflection from an assembly
 * file, fills each returned part of speech through PartOfSpeechValue and the random word helpers,
 * capitalises the tokens, and passes the joined string back to the same type for the final text.
 * Rule choice and neutral gender use the game-wide random source, while word picks use a private
 * generator seeded from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameLibrary;
using System.Reflection;

namespace Game {
    public sealed class LanguageManager {
        /// <summary>
        /// Indexed by the integer value of Language in RandomPersonName, so the order of entries in
        /// the language data must match that enum.
        /// </summary>
        private LanguageDef[] mLanguages;

        /// <summary>
        /// Kept in the order of the name data file, because LanguageDef.MaleName and FemaleName are
        /// cast to int and used as indexes into this list.
        /// </summary>
        private List<MarkovNameGenerator> mNameGenerators;

        /// <summary>
        /// Slots are fixed by the callers: 0 for factions, 1 for enemies, 2 for items and 3 for
        /// squads, so the data must hold at least four entries.
        /// </summary>
        public NameRules[] mNameRules;

        public List<NounDef> mNouns;
        public List<VerbDef> mVerbs;
        public List<AdjectiveDef> mAdjectives;
        public List<ActionNounDef> mActionNouns;

        /// <summary>
        /// Private generator for word picks, seeded once from the game-wide source in the
        /// constructor.
        /// </summary>
        private Random mRND;

        public LanguageManager() {
            mLanguages = GnomanEmpire.Instance.Content.Load<LanguageDef[]>("Data/Characters/language");

            mNameGenerators = new List<MarkovNameGenerator>();
            NameDef[] names = GnomanEmpire.Instance.Content.Load<NameDef[]>("Data/Characters/name");
            foreach (NameDef def in names) {
                mNameGenerators.Add(new MarkovNameGenerator(def.Names, def.Order, def.MinLength, def.MaxLength));
            }

            mNouns = new List<NounDef>();
            mVerbs = new List<VerbDef>();
            mAdjectives = new List<AdjectiveDef>();
            mActionNouns = new List<ActionNounDef>();
            WordDef[] words = GnomanEmpire.Instance.Content.Load<WordDef[]>("Data/Characters/word");
            // One word entry can carry several parts, and each non-null part goes to its own list,
            // so an entry with both a noun and a verb lands in both lists.
            foreach (WordDef word in words) {
                if (word.Noun != null) {
                    mNouns.Add(word.Noun);
                }
                if (word.Verb != null) {
                    mVerbs.Add(word.Verb);
                }
                if (word.Adjective != null) {
                    mAdjectives.Add(word.Adjective);
                }
                if (word.ActionNoun != null) {
                    mActionNouns.Add(word.ActionNoun);
                }
            }
            mNameRules = GnomanEmpire.Instance.Content.Load<NameRules[]>("Data/Characters/namerules");

            mRND = new Random(GnomanEmpire.Instance.Rand.Next());
        }

        public LanguageDef[] LanguageDefs {
            get { return mLanguages; }
        }

        public List<MarkovNameGenerator> NameGenerators {
            get { return mNameGenerators; }
        }

        public string RandomPersonName(Language language, GenderType gender = GenderType.Male) {
            // Both casts index collections directly, so an out-of-range language or generator
            // index throws rather than falling back.
            LanguageDef lang = mLanguages[(int)language];
            switch (gender) {
                case GenderType.Male:
                    return mNameGenerators[(int)lang.MaleName].Name();
                case GenderType.Female:
                    return mNameGenerators[(int)lang.FemaleName].Name();
                // Neuter and any other value pick at random: NextDouble above 0.5 gives a male
                // name, otherwise a female one, for an even split.
                default:
                    if (GnomanEmpire.Instance.Rand.NextDouble() > 0.5) {
                        return mNameGenerators[(int)lang.MaleName].Name();
                    } else {
                        return mNameGenerators[(int)lang.FemaleName].Name();
                    }
            }
        }

        public string RandomEnemyName(Language language, RaceID race, GenderType gender = GenderType.Male) {
            NameRules nameRule = mNameRules[1];
            // Next(Count) returns 0 for an empty rule list, and Rules[0] then throws, so each used
            // slot needs at least one rule.
            SpeechRule rule = nameRule.Rules[GnomanEmpire.Instance.Rand.Next(nameRule.Rules.Count)];
            RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(race);
            // The race's display name fills any GenericNoun part of the chosen rule.
            return GrammarEngineAPI(rule, language, gender, raceDef.Name);
        }

        public string RandomItemName(Language language, ItemID item) {
            NameRules nameRule = mNameRules[2];
            SpeechRule rule = nameRule.Rules[GnomanEmpire.Instance.Rand.Next(nameRule.Rules.Count)];
            // Items always use the neuter gender, so any ProperNoun part picks a male or female
            // name at random, and the item's group name fills GenericNoun.
            return GrammarEngineAPI(rule, language, GenderType.Neuter, Item.GroupName(item));
        }

        public string RandomSquadName(Language language) {
            NameRules nameRule = mNameRules[3];
            SpeechRule rule = nameRule.Rules[GnomanEmpire.Instance.Rand.Next(nameRule.Rules.Count)];
            // No name is passed, so a GenericNoun part yields an empty token once UppercaseFirst
            // turns null into an empty string.
            return GrammarEngineAPI(rule, language, GenderType.Neuter, null);
        }

        public string RandomFactionName(Language language) {
            NameRules nameRule = mNameRules[0];
            SpeechRule rule = nameRule.Rules[GnomanEmpire.Instance.Rand.Next(nameRule.Rules.Count)];
            return GrammarEngineAPI(rule, language, GenderType.Neuter, null);
        }

        string GrammarEngineAPI(SpeechRule SR, Language pLanguage, GenderType pGender = GenderType.Male, string name = null) {
            StringBuilder words = new StringBuilder();
            string assemblyFile = "Rus.dll";
            // The assembly file is loaded by path and the type Rus.Cls1 is created on every call.
            // Its rules method receives the chosen rule, and the SpeechRule it returns is the one
            // whose SpeechParts are rendered below.
            Assembly assembly = Assembly.LoadFrom(assemblyFile);

            Type type = assembly.GetType("Rus.Cls1");
            object speaker = Activator.CreateInstance(type);

            MethodInfo info = type.GetMethod("rules");

            SpeechRule rule = (SpeechRule)info.Invoke(speaker, new object[] { SR });

            // The first part is always capitalised, even The or Of. SpeechParts must be non-empty
            // or this index throws.
            words.Append(UppercaseFirst(PartOfSpeechValue(rule.SpeechParts[0], pLanguage, pGender, name)));

            for (int i = 1; i < rule.SpeechParts.Count; i++) {
                string token = PartOfSpeechValue(rule.SpeechParts[i], pLanguage, pGender, name);
                // Later parts are capitalised except The, Of and The_Noun, which keeps articles
                // lowercase mid-name; The_Noun already capitalises its own noun. For parts [The,
                // Adjective, Noun] with words swift and hammers this builds "The Swift Hammers". A
                // part that maps to an empty string still adds its leading space.
                if (rule.SpeechParts[i] != PartOfSpeech.The && rule.SpeechParts[i] != PartOfSpeech.Of && rule.SpeechParts[i] != PartOfSpeech.The_Noun) {
                    token = UppercaseFirst(token);
                }
                words.AppendFormat(" {0}", token);
            }

            info = type.GetMethod("closure");
            // The joined text, the rule passed in and the rule returned by rules all go to the
            // loaded type's closure method, and its string is the final result.
            return (string)info.Invoke(speaker, new object[] { words.ToString(), SR, rule });
        }

        string PartOfSpeechValue(PartOfSpeech part, Language pLanguage, GenderType pGender = GenderType.Male, string name = null) {
            switch (part) {
                case PartOfSpeech.The:
                    return "the";
                case PartOfSpeech.Of:
                    return "of";
                case PartOfSpeech.Land:
                    // Land and Kingdom return fixed literal words rather than drawing from the
                    // word lists.
                    return "земли";
                case PartOfSpeech.Kingdom:
                    return "королевство";
                case PartOfSpeech.ProperNoun:
                    return RandomPersonName(pLanguage, pGender);
                case PartOfSpeech.GenericNoun:
                    // May be null for squads and factions; the caller passes it through
                    // UppercaseFirst, which maps null to an empty string.
                    return name;
                case PartOfSpeech.Noun_Singular:
                    return RandomNounSingular();
                case PartOfSpeech.Noun_Plural:
                    return RandomNounPlural();
                case PartOfSpeech.Noun:
                    return RandomNounSingularorPlural();
                case PartOfSpeech.The_Noun:
                    // Three times in four the noun gets a lowercase "the " prefix, while the noun
                    // itself is always capitalised, as in "the Stones".
                    if (mRND.NextDouble() < 0.75) {
                        return "the " + UppercaseFirst(RandomNounSingularorPlural());
                    }
                    return UppercaseFirst(RandomNounSingularorPlural());
                case PartOfSpeech.ActionNoun_Singular:
                    return RandomActionNounSingular();
                case PartOfSpeech.ActionNoun_Plural:
                    return RandomActionNounPlural();
                case PartOfSpeech.ActionNoun:
                    return RandomActionNounSingularorPlural();
                case PartOfSpeech.Compound_Noun_Singular:
                    // Compound parts join two words with no space, so stone and hammer give
                    // "stonehammer", and only its first letter is later capitalised.
                    return RandomNounSingular() + RandomNounSingular();
                case PartOfSpeech.Compound_Noun_Plural:
                    return RandomNounSingular() + RandomNounPlural();
                case PartOfSpeech.Compound_ActionNoun_Singular:
                    return RandomNounSingular() + RandomActionNounSingular();
                case PartOfSpeech.Compound_ActionNoun_Plural:
                    return RandomNounSingular() + RandomActionNounPlural();
                case PartOfSpeech.Adjective:
                    return RandomAdjective();
                case PartOfSpeech.Verb:
                    return RandomVerb().Verb;
                case PartOfSpeech.Verb_SimplePresent:
                    return RandomVerb().SimplePresent;
                case PartOfSpeech.Verb_SimplePast:
                    return RandomVerb().SimplePast;
                case PartOfSpeech.Verb_PastParticiple:
                    return RandomVerb().PastParticiple;
                case PartOfSpeech.Verb_PresentParticiple:
                    return RandomVerb().PresentParticiple;
                case PartOfSpeech.Compound_Verb_PresentParticiple:
                    return RandomVerb().PresentParticiple + RandomNounSingular();
                default:
                    // Unhandled parts yield an empty string.
                    return "";
            }
        }

        private NounDef RandomNoun() {
            // mRND.Next(0) returns 0, so an empty word list makes this indexing throw. The same
            // holds for the action noun, adjective and verb pickers.
            return mNouns[mRND.Next(mNouns.Count)];
        }

        private string RandomNounSingular() {
            return RandomNoun().Singular;
        }

        private string RandomNounPlural() {
            return RandomNoun().Plural;
        }

        private string RandomNounSingularorPlural() {
            // Even split between the two forms, and each branch draws a fresh random noun.
            if (mRND.NextDouble() < 0.5) {
                return RandomNounSingular();
            }
            return RandomNounPlural();
        }

        private ActionNounDef RandomActionNoun() {
            return mActionNouns[mRND.Next(mActionNouns.Count)];
        }

        private string RandomActionNounSingular() {
            return RandomActionNoun().Singular;
        }

        private string RandomActionNounPlural() {
            return RandomActionNoun().Plural;
        }

        private string RandomActionNounSingularorPlural() {
            if (mRND.NextDouble() < 0.5) {
                return RandomActionNounSingular();
            }
            return RandomActionNounPlural();
        }

        private string RandomAdjective() {
            return mAdjectives[mRND.Next(mAdjectives.Count)].Adjective;
        }

        private VerbDef RandomVerb() {
            return mVerbs[mRND.Next(mVerbs.Count)];
        }

        public static string UppercaseFirst(string s) {
            // Null and empty input both give an empty string. Otherwise only the first character
            // changes, so "orc" becomes "Orc" and the rest is left as is.
            if (string.IsNullOrEmpty(s)) {
                return string.Empty;
            }
            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        public static bool IsLowerCaseVowel(char c) {
            // Only the five ASCII lowercase vowels match, so 'y' and uppercase letters return
            // false.
            return c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u';
        }
    }
}
