/*
 * Builds random names for people, enemies, items, squads and factions from loaded language data.
 * The Read*Vanilla methods load content through the game's content manager, and the Read*Mod
 * methods parse XML files. Both routes feed the same private Add* methods, which fill the language
 * table, the Markov name generators keyed by name ID, and the word pools. The name rules must be
 * loaded before any Random*Name call except RandomPersonName. RandomName then walks a randomly
 * picked speech rule part by part, and SpeechPartString draws each word from the pools using the
 * shared m_rng.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using GameLibrary;
using System.IO;

namespace Game
{
	public sealed class LanguageSettings
	{
		/// <summary>
		/// Keyed by LanguageID; each entry supplies the male and female name IDs that
		/// RandomPersonName looks up in m_nameGenerators.
		/// </summary>
		Dictionary<string, LanguageDef> m_languageDefs;
		NameRules m_rules;
		Dictionary<string, MarkovNameGenerator> m_nameGenerators;
		/// <summary>
		/// Word pools filled by AddWordDef; the random pickers index them directly, so each pool
		/// used by a rule must hold at least one entry.
		/// </summary>
		List<NounDef> m_nouns;
		List<VerbDef> m_verbs;
		List<AdjectiveDef> m_adjectives;
		List<ActionNounDef> m_actionNouns;

		public Dictionary<string, MarkovNameGenerator> NameGenerators
		{
			get { return m_nameGenerators; }
		}

		Random m_rng;

		public LanguageSettings()
		{
			m_languageDefs = new Dictionary<string, LanguageDef>();
			m_nameGenerators = new Dictionary<string, MarkovNameGenerator>();
			m_nouns = new List<NounDef>();
			m_verbs = new List<VerbDef>();
			m_adjectives = new List<AdjectiveDef>();
			m_actionNouns = new List<ActionNounDef>();
			// Seeded from the game's shared generator, so this instance's sequence follows from
			// that generator's state at construction.
			m_rng = new Random(GnomanEmpire.Instance.Rand.Next());
		}

		public void ReadLanguageDefsVanilla(string path)
		{
			LanguageDef[] lds = GnomanEmpire.Instance.Content.Load<LanguageDef[]>(path);

			foreach (var ld in lds)
			{
				AddLanguageDef(ld);
			}
		}

		/// <summary>
		/// A missing file is silently skipped and nothing is logged; the log line is written only
		/// after the XML loads.
		/// </summary>
		public void ReadLanguageDefsMod(string path, StringBuilder log)
		{
			if (!File.Exists(path))
				return;
			XmlDocument doc = new XmlDocument();
			// With no resolver, external references in the document are not fetched during Load.
			doc.XmlResolver = null;
			doc.Load(path);
			log.AppendLine(string.Format("{0} loaded.", path));

			// Only direct children of the root named "Action" are parsed; all other nodes are
			// ignored.
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.Name == "Action")
				{
					AddLanguageDef(LanguageDef.ParseXML(node));
				}
			}
		}

		public void ReadNameDefsVanilla(string path)
		{
			NameDef[] nameDefs = GnomanEmpire.Instance.Content.Load<NameDef[]>(path);

			foreach (var nd in nameDefs)
			{
				AddNameDef(nd);
			}
		}

		public void ReadNameDefsMod(string path, StringBuilder log)
		{
			if (!File.Exists(path))
				return;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			log.AppendLine(string.Format("{0} loaded.", path));
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.Name == "Action")
				{
					AddNameDef(NameDef.ParseXML(node));
				}
			}
		}

		public void ReadWordDefsVanilla(string path)
		{
			WordDef[] wordDefs = GnomanEmpire.Instance.Content.Load<WordDef[]>(path);

			foreach (var wd in wordDefs)
			{
				AddWordDef(wd);
			}
		}

		public void ReadWordDefsMod(string path, StringBuilder log)
		{
			if (!File.Exists(path))
				return;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			log.AppendLine(string.Format("{0} loaded.", path));
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.Name == "Action")
				{
					AddWordDef(WordDef.ParseXML(node));
				}
			}
		}

		public void ReadNameRulesVanilla(string path)
		{
			// Replaces any previously loaded rules as a whole.
			m_rules = GnomanEmpire.Instance.Content.Load<NameRules>(path);
		}

		public void ReadNameRulesMod(string path, StringBuilder log)
		{
			if (!File.Exists(path))
				return;
			log.AppendLine(string.Format("{0} loaded.", path));
			m_rules = NameRules.ParseXML(path);
		}

		/// <summary>
		/// Appends the file's rules to each existing category rather than replacing them, so
		/// m_rules must already be loaded by one of the Read*Rules methods.
		/// </summary>
		public void AddNameRulesMod(string path, StringBuilder log)
		{
			if (!File.Exists(path))
				return;
			log.AppendLine(string.Format("{0} loaded.", path));
			NameRules rules = NameRules.ParseXML(path);

			m_rules.Faction.Rules.AddRange(rules.Faction.Rules);
			m_rules.Squad.Rules.AddRange(rules.Squad.Rules);
			m_rules.Item.Rules.AddRange(rules.Item.Rules);
			m_rules.EnemyName.Rules.AddRange(rules.EnemyName.Rules);
		}

		void AddLanguageDef(LanguageDef ld)
		{
			// The first definition read for an ID wins and later duplicates are dropped, so the
			// order of the Read* calls decides which one is kept.
			if (!m_languageDefs.ContainsKey(ld.LanguageID))
			{
				m_languageDefs.Add(ld.LanguageID, ld);
			}
			return;
		}

		void AddNameDef(NameDef nameDef)
		{
			MarkovNameGenerator nameGen;
			// A repeated NameID merges its names into the existing generator; the later def's
			// Order, MinLength and MaxLength are not applied.
			if (m_nameGenerators.TryGetValue(nameDef.NameID, out nameGen))
			{
				nameGen.AddNames(nameDef.Names);
				return;
			}

			m_nameGenerators.Add(nameDef.NameID, new MarkovNameGenerator(nameDef.Names, nameDef.Order, nameDef.MinLength, nameDef.MaxLength));
		}

		void AddWordDef(WordDef wordDef)
		{
			// One WordDef may fill several pools at once, since each non-null part is added
			// independently.
			if (wordDef.Noun != null)
			{
				m_nouns.Add(wordDef.Noun);
			}
			if (wordDef.Verb != null)
			{
				m_verbs.Add(wordDef.Verb);
			}
			if (wordDef.Adjective != null)
			{
				m_adjectives.Add(wordDef.Adjective);
			}
			if (wordDef.ActionNoun != null)
			{
				m_actionNouns.Add(wordDef.ActionNoun);
			}
		}

		/// <summary>
		/// Returns an empty string when the language or its name generator is unknown.
		/// </summary>
		public string RandomPersonName(string languageID, GenderType gender = GenderType.Male)
		{
			LanguageDef ld;
			if (!m_languageDefs.TryGetValue(languageID, out ld))
				return "";

			string nameID;
			switch (gender)
			{
				case GenderType.Male: nameID = ld.MaleNameID; break;
				case GenderType.Female: nameID = ld.FemaleNameID; break;
				// Any gender other than Male or Female, such as the Neuter passed for items, picks
				// male or female with roughly even odds.
				default:
					if (m_rng.NextDouble() > 0.5) nameID = ld.MaleNameID;
					else nameID = ld.FemaleNameID;
					break;
			}

			MarkovNameGenerator nameGen;
			if (m_nameGenerators.TryGetValue(nameID, out nameGen))
			{
				return nameGen.Name();
			}
			return "";
		}

		public string RandomEnemyName(string languageID, string race, GenderType gender = GenderType.Male)
		{
			// The category must hold at least one rule, because Next(0) returns 0 and indexing an
			// empty list throws.
			var rule = m_rules.EnemyName;
			var speechRule = rule.Rules[m_rng.Next(rule.Rules.Count)];
			var raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(race);
			// The race's name becomes the text for any GenericNoun part in the chosen rule.
			return RandomName(speechRule, languageID, gender, raceDef.Name);
		}

		public string RandomItemName(string languageID, string item)
		{
			var rule = m_rules.Item;
			var speechRule = rule.Rules[m_rng.Next(rule.Rules.Count)];
			return RandomName(speechRule, languageID, GenderType.Neuter, Item.GroupName(item));
		}

		public string RandomSquadName(string languageID)
		{
			var rule = m_rules.Squad;
			var speechRule = rule.Rules[m_rng.Next(rule.Rules.Count)];
			return RandomName(speechRule, languageID, GenderType.Male);
		}

		public string RandomFactionName(string languageID)
		{
			var rule = m_rules.Faction;
			var speechRule = rule.Rules[m_rng.Next(rule.Rules.Count)];
			return RandomName(speechRule, languageID, GenderType.Female);
		}

		/// <summary>
		/// Joins the rendered parts with single spaces. For example, parts [Adjective,
		/// Noun_Singular] yielding "old" and "stone" give "Old Stone". SpeechParts must not be
		/// empty.
		/// </summary>
		string RandomName(SpeechRule rule, string languageID, GenderType gender = GenderType.Male, string nameString = null)
		{
			var strBuilder = new StringBuilder();

			// The first part is always capitalised, even a marker part that the loop below would
			// leave unchanged.
			strBuilder.Append(UppercaseFirst(SpeechPartString(rule.SpeechParts[0], languageID, gender, nameString)));

			for(var i = 1; i < rule.SpeechParts.Count; i++) {
				var str =  SpeechPartString(rule.SpeechParts[i], languageID, gender, nameString);

				// Marker parts keep their literal text; every other part gets its first letter
				// raised.
				switch(rule.SpeechParts[i]) {
					case PartOfSpeech.NoSpace:
					case PartOfSpeech.ForceSpace:
					case PartOfSpeech.Placeholder:
						break;
					default:
						str = UppercaseFirst(str);
						break;
				}

				// Each later part is prefixed with a space, so NoSpace still adds one space and
				// Placeholder becomes " _".
				strBuilder.AppendFormat(" {0}", str);
			}

			return strBuilder.ToString();
		}

		/// <summary>
		/// Maps one part of speech to text: markers return fixed strings, ProperNoun goes to
		/// RandomPersonName, GenericNoun returns the caller's string (null if none was given), and
		/// the rest draw from the word pools.
		/// </summary>
		string SpeechPartString(PartOfSpeech part, string languageID, GenderType gender = GenderType.Male, string nameString = null) {
			switch(part) {
				case PartOfSpeech.NoSpace:
					return "";
				// Returns a literal format placeholder, which RandomName leaves unformatted in the
				// result.
				case PartOfSpeech.User:
					return " {0}";
				case PartOfSpeech.ForceSpace:
					return " _";
				case PartOfSpeech.Placeholder:
					return "_";
				case PartOfSpeech.ProperNoun:
					return RandomPersonName(languageID, gender);
				case PartOfSpeech.GenericNoun:
					return nameString;
				case PartOfSpeech.Noun_Singular:
					return NounName();
				case PartOfSpeech.Noun_Plural:
					return NounPluralName();
				case PartOfSpeech.Noun:
					return NounSinglePluralName();
				case PartOfSpeech.CalledNoun:
					// About 35% of the time the noun stands alone; otherwise it is prefixed, for
					// example "Called a Wolf".
					if(m_rng.NextDouble() < 0.35)
						return UppercaseFirst(NounSinglePluralName());
					else
						return "Called a " + UppercaseFirst(NounSinglePluralName());
				case PartOfSpeech.ActionNoun_Singular:
					return ActionNounName();
				case PartOfSpeech.ActionNoun_Plural:
					return ActionNounPluralName();
				case PartOfSpeech.ActionNoun:
					return ActionNounSinglePluralName();
				// Compounds concatenate without a space, drawing each word independently, so both
				// halves may be the same noun.
				case PartOfSpeech.Compound_Noun_Singular:
					return NounName() + NounName();
				case PartOfSpeech.Compound_Noun_Plural:
					return NounName() + NounPluralName();
				case PartOfSpeech.Compound_ActionNoun_Singular:
					return NounName() + ActionNounName();
				case PartOfSpeech.Compound_ActionNoun_Plural:
					return NounName() + ActionNounPluralName();
				case PartOfSpeech.Adjective:
					return AdjectiveName();
				case PartOfSpeech.Verb:
					return RandomVerbDef().Verb;
				case PartOfSpeech.Verb_SimplePresent:
					return RandomVerbDef().SimplePresent;
				case PartOfSpeech.Verb_SimplePast:
					return RandomVerbDef().SimplePast;
				case PartOfSpeech.Verb_PastParticiple:
					return RandomVerbDef().PastParticiple;
				case PartOfSpeech.Verb_PresentParticiple:
					return RandomVerbDef().PresentParticiple;
				case PartOfSpeech.Compound_Verb_PresentParticiple:
					return RandomVerbDef().PresentParticiple + NounName();
				default:
					return "";
			}
		}

		/// <summary>
		/// m_nouns must be non-empty; Next(0) returns 0 and the index then throws.
		/// </summary>
		NounDef RandomNounDef() {
			return m_nouns[m_rng.Next(m_nouns.Count)];
		}

		string NounName() {
			return RandomNounDef().Singular;
		}

		string NounPluralName() {
			return RandomNounDef().Plural;
		}

		string NounSinglePluralName() {
			// About one draw in four yields the plural form.
			if(m_rng.NextDouble() < 0.25)
				return NounPluralName();
			else
				return NounName();
		}

		ActionNounDef RandomActionNounDef() {
			return m_actionNouns[m_rng.Next(m_actionNouns.Count)];
		}

		string ActionNounName() {
			return RandomActionNounDef().Singular;
		}

		string ActionNounPluralName() {
			return RandomActionNounDef().Plural;
		}

		string ActionNounSinglePluralName() {
			// Plural and singular are equally likely here, unlike plain nouns.
			if(m_rng.NextDouble() < 0.5)
				return ActionNounPluralName();
			else
				return ActionNounName();
		}

		string AdjectiveName() {
			return m_adjectives[m_rng.Next(m_adjectives.Count)].Adjective;
		}

		VerbDef RandomVerbDef() {
			return m_verbs[m_rng.Next(m_verbs.Count)];
		}

		/// <summary>
		/// Raises only the first character using the current culture's rules, so "wolf" becomes
		/// "Wolf"; null or empty input returns an empty string.
		/// </summary>
		public static string UppercaseFirst(string s)
		{
			// Check for empty string.
			if (string.IsNullOrEmpty(s)) {
				return string.Empty;
			}
			char[] a = s.ToCharArray();
			a [0] = char.ToUpper(a [0]);
			return new string(a);
		}

		/// <summary>
		/// Pieces of the combat log's English sentences: an attacker and its attack verb, the word
		/// that joins the weapon phrase, and an enemy drawn into a fight ("The goblin draws the
		/// attention of the troll.").
		/// </summary>
		public const string Perform = "{0} {1}";
		public const string And = " and";
		public const string GrabSeek = "{0} draws the attention of";

		/// <summary>
		/// Checks only the five lowercase ASCII vowels; 'y' and uppercase letters return false.
		/// </summary>
		public static bool IsLowerCaseVowel(char c)
		{
			return c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u';
		}
	}
}
