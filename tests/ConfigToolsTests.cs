/*
 * Unit tests of the AdjectiveCatalog calls that reach a result without a running game, plus the
 * calls that are expected to throw. Each test builds its rules through Rule and compares the
 * SpeechParts sequence that comes back against the expected sequence. The transliteration and
 * gender tests check Cyrillic output by character range and last letter, not by whole words.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// xunit creates a new instance of the class for each test, so every test starts with its
        /// own catalog.
        /// </summary>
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

            // The joiners Or and PAnd are dropped and ItemName comes back as IntTotalCount, so
            // four parts become two.
            Assert.Equal(new[] { PartOfSpeech.IntTotalCount, PartOfSpeech.Noun }, result.SpeechParts);
            // The rule passed in still holds all four parts, so rules builds its result without
            // shrinking the input list.
            Assert.Equal(4, rule.SpeechParts.Count);
            // In a rule that holds FloatTotalSum, both IntTotalSkill and ItemName come back as
            // ItemString.
            Assert.Equal(new[] { PartOfSpeech.FloatTotalSum, PartOfSpeech.ItemString, PartOfSpeech.ItemString },
                catalog.rules(Rule(PartOfSpeech.FloatTotalSum, PartOfSpeech.IntTotalSkill, PartOfSpeech.ItemName)).SpeechParts);
        }

        /// <summary>
        /// The float total is moved last where the rule has it, and added to no rule that has not.
        /// </summary>
        [Fact]
        public void RulesMoveTheSumLastOnlyWhereTheRuleHasOne()
        {
            // Adjective, FloatTotalSum, Noun becomes Adjective, Noun, FloatTotalSum: only the sum
            // changes place.
            Assert.Equal(new[] { PartOfSpeech.Adjective, PartOfSpeech.Noun, PartOfSpeech.FloatTotalSum },
                catalog.rules(Rule(PartOfSpeech.Adjective, PartOfSpeech.FloatTotalSum, PartOfSpeech.Noun)).SpeechParts);
            // With no sum in the rule, nothing is appended and GenericNoun is left as it is.
            Assert.Equal(new[] { PartOfSpeech.Adjective, PartOfSpeech.GenericNoun },
                catalog.rules(Rule(PartOfSpeech.Adjective, PartOfSpeech.GenericNoun)).SpeechParts);
        }

        [Fact]
        public void PartReplacesTheFirstMatchOnly()
        {
            // Of three Nouns, only the first is replaced by Verb.
            Assert.Equal(new[] { PartOfSpeech.Verb, PartOfSpeech.Noun, PartOfSpeech.Noun },
                catalog.part(Rule(PartOfSpeech.Noun, PartOfSpeech.Noun, PartOfSpeech.Noun), PartOfSpeech.Noun, PartOfSpeech.Verb).SpeechParts);
            // When the part to replace is absent, the rule comes back unchanged.
            Assert.Equal(new[] { PartOfSpeech.Adjective }, catalog.part(Rule(PartOfSpeech.Adjective), PartOfSpeech.Noun, PartOfSpeech.Verb).SpeechParts);
        }

        [Fact]
        public void GrammaticalGenderFollowsTheLastLetter()
        {
            // Each expected value follows the final letter: о gives 1, а gives 2, и gives 3, and a
            // word ending in a consonant such as л gives 0.
            Assert.Equal(1, catalog.GetGrammaticalGender("окно"));
            Assert.Equal(2, catalog.GetGrammaticalGender("вода"));
            Assert.Equal(3, catalog.GetGrammaticalGender("книги"));
            Assert.Equal(0, catalog.GetGrammaticalGender("стол"));
        }

        [Fact]
        public void CyrillicFromLatinGivesOneOrTwoCyrillicLettersALetterAndStopsOnOthers()
        {
            string result = catalog.cyrillic_from_latin("AJq");

            // Three Latin letters give five characters, so under the one-or-two rule two of them
            // map to two letters each and one maps to a single letter.
            Assert.Equal(5, result.Length);
            Assert.All(result, c => Assert.InRange(c, '\u0400', '\u04FF'));
            // A space has no mapping, and the lookup throws instead of passing the character
            // through.
            Assert.Throws<KeyNotFoundException>(() => catalog.cyrillic_from_latin("a b"));
        }

        [Fact]
        public void ClosureCapitalisesEachWordAndTransliteratesNames()
        {
            foreach (PartOfSpeech name in new[] { PartOfSpeech.ProperNoun, PartOfSpeech.FirstName, PartOfSpeech.PlaceName })
            {
                // The same input is checked with each of the three name parts in first place in
                // the second rule.
                string[] words = catalog.closure("urist big", Rule(PartOfSpeech.Noun), Rule(name, PartOfSpeech.Adjective)).Split(' ');

                Assert.Equal(2, words.Length);
                // The five Latin letters of "urist" come back as five characters.
                Assert.Equal(5, words[0].Length);
                // The first character must be capitalised and lie at or above U+0400, the start of
                // the Cyrillic block.
                Assert.True(char.IsUpper(words[0][0]) && words[0][0] >= '\u0400');
                // The adjective is only capitalised, not transliterated.
                Assert.Equal("Big", words[1]);
            }
            // A LadjectiveA word is kept as written when neither rule asks for its forms.
            Assert.Equal("Big Rock", catalog.closure("big rock", Rule(PartOfSpeech.Verb), Rule(PartOfSpeech.LadjectiveA, PartOfSpeech.Noun)));
        }

        [Fact]
        public void ClosureKeepsAWordThatComesTwice()
        {
            // A word that appears twice is not merged, so both copies are returned.
            Assert.Equal("Rock Rock", catalog.closure("rock rock", Rule(PartOfSpeech.Verb), Rule(PartOfSpeech.Noun, PartOfSpeech.Noun)));
        }

        [Fact]
        public void ClosureStopsWhenTheWordCountDiffersFromTheRule()
        {
            // Two words against a one-part second rule throw ArgumentException rather than being
            // cut or padded.
            Assert.Throws<ArgumentException>(() => catalog.closure("big rock", Rule(PartOfSpeech.Noun), Rule(PartOfSpeech.Noun)));
        }

        [Fact]
        public void ReadingAndWritingTheConfigStopAtItsEmptyPath()
        {
            // Both config calls throw ArgumentException, which is what the System.IO file calls
            // throw for an empty path.
            Assert.Throws<ArgumentException>(() => catalog.LoadConfig("rus.cfg"));
            Assert.Throws<ArgumentException>(() => catalog.CreateConfig());
        }
    }
}
