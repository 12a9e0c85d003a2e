using System;
using System.Collections.Generic;
using System.Resources;
using ConfigTools;
using Game;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ConfigTools calls that run to a result without the game, and where the others stop.
    /// </summary>
    public class ConfigToolsTests
    {
        readonly AdjectiveCatalog catalog = new AdjectiveCatalog();

        static SpeechRule Rule(params PartOfSpeech[] parts)
        {
            return new SpeechRule { SpeechParts = new List<PartOfSpeech>(parts) };
        }

        [Fact]
        public void RulesDropsTheJoinersMovesTheSumLastAndRenamesTheItemParts()
        {
            SpeechRule rule = Rule(PartOfSpeech.ItemName, PartOfSpeech.Or, PartOfSpeech.PAnd, PartOfSpeech.Noun);

            SpeechRule result = catalog.rules(rule);

            Assert.Equal(new[] { PartOfSpeech.IntTotalCount, PartOfSpeech.Noun, PartOfSpeech.FloatTotalSum }, result.SpeechParts);
            Assert.Equal(4, rule.SpeechParts.Count);
            Assert.Equal(new[] { PartOfSpeech.FloatTotalSum, PartOfSpeech.ItemString, PartOfSpeech.ItemString },
                catalog.rules(Rule(PartOfSpeech.FloatTotalSum, PartOfSpeech.IntTotalSkill, PartOfSpeech.ItemName)).SpeechParts);
        }

        [Fact]
        public void PartReplacesTheFirstMatchOnly()
        {
            Assert.Equal(new[] { PartOfSpeech.Verb, PartOfSpeech.Noun, PartOfSpeech.Noun },
                catalog.part(Rule(PartOfSpeech.Noun, PartOfSpeech.Noun, PartOfSpeech.Noun), PartOfSpeech.Noun, PartOfSpeech.Verb).SpeechParts);
            Assert.Equal(new[] { PartOfSpeech.Adjective }, catalog.part(Rule(PartOfSpeech.Adjective), PartOfSpeech.Noun, PartOfSpeech.Verb).SpeechParts);
        }

        [Fact]
        public void GrammaticalGenderFollowsTheLastLetter()
        {
            Assert.Equal(1, catalog.GetGrammaticalGender("окно"));
            Assert.Equal(2, catalog.GetGrammaticalGender("вода"));
            Assert.Equal(3, catalog.GetGrammaticalGender("книги"));
            Assert.Equal(0, catalog.GetGrammaticalGender("стол"));
        }

        [Fact]
        public void CyrillicFromLatinMapsEachLetterAndStopsOnOthers()
        {
            Assert.Equal(StringDecoder.Decode("б") + StringDecoder.Decode("жԷ"), catalog.cyrillic_from_latin("AJ"));
            Assert.Throws<KeyNotFoundException>(() => catalog.cyrillic_from_latin("a b"));
        }

        [Fact]
        public void ClosureCapitalisesAndTransliteratesProperNouns()
        {
            string space = StringDecoder.Decode("!");
            string result = catalog.closure("urist big", Rule(PartOfSpeech.Noun), Rule(PartOfSpeech.ProperNoun, PartOfSpeech.Adjective));

            Assert.Equal((space + LanguageSettings.UppercaseFirst(catalog.cyrillic_from_latin("urist")) + space + "Big").Trim(), result);
        }

        [Fact]
        public void ClosureStopsAtTheAdjectiveFormsResource()
        {
            Assert.Throws<MissingManifestResourceException>(() => catalog.closure("big rock", Rule(PartOfSpeech.Noun), Rule(PartOfSpeech.LadjectiveA, PartOfSpeech.Noun)));
        }

        [Fact]
        public void EveryConfigCallStopsAtTheEmptyConfigPath()
        {
            Assert.Throws<ArgumentException>(() => catalog.LoadConfig("rus.cfg"));
            Assert.Throws<ArgumentException>(() => catalog.skilldef(new SkillDef[0]));
            Assert.Throws<ArgumentException>(() => catalog.CreateConfig());
        }
    }
}
