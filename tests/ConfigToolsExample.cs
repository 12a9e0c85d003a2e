/*
 * Runs the game's shipped definitions through each public AdjectiveCatalog call and writes one
 * output line per call: either the value returned or the exception type, message and first source
 * location where it stopped. The test asserts nothing and only reports through the xunit output
 * helper. Show runs each call inside its own try, so one failing call does not keep the later ones
 * from being reported. Calls that return void are wrapped to return null, which Describe prints as
 * "(nothing returned)". The "Game" collection keeps xunit from running this class in parallel with
 * the other classes that share the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ConfigTools;
using Game;
using GameLibrary;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>
    /// The README's ConfigTools example: the game's defs, read as the game reads them, passed
    /// through each public call of the library; prints what came back or where the call stops.
    /// </summary>
    [Collection("Game")]
    public class ConfigToolsExample
    {
        readonly ITestOutputHelper output;

        public ConfigToolsExample(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void PassTheGameDefsThroughConfigTools()
        {
            GnomanEmpire game = GameStart.Game;
            GameDefs defs = game.GameDefs;
            // The definitions are read before any lookup below touches the def dictionaries.
            defs.ReadDefs();
            AdjectiveCatalog catalog = new AdjectiveCatalog();

            Show("workshopdef", () => catalog.workshopdef(defs.WorkshopDefs.Values.ToArray()));
            Show("itemdef", () => catalog.itemdef(defs.ItemDefs.Values.ToArray()));
            Show("constructiondef", () => catalog.constructiondef(new ConstructionDef[0]));   // Defs/constructions ships empty
            Show("plantdef", () => catalog.plantdef(new[] { defs.PlantDef("Tree") }));
            Show("storagedef", () => catalog.storagedef(new[] { defs.StorageDef("Barrel") }));
            Show("mechanismdef", () => catalog.mechanismdef(new[] { defs.MechanismDef("SpikeTrap") }));
            Show("trapdef", () => catalog.trapdef(new[] { defs.TrapDef("SpikeTrap") }));
            Show("blueprintdef", () => catalog.blueprintdef(defs.BlueprintDefs.Values.ToArray()));
            Show("liquiddef", () => catalog.liquiddef(new[] { defs.LiquidDefFromMaterial(defs.TerrainSettings.WaterMaterialID), defs.LiquidDefFromMaterial(defs.TerrainSettings.LavaMaterialID) }));
            Show("skilldef", () => catalog.skilldef(defs.SkillDefs.Values.ToArray()));
            Show("racedef", () => catalog.racedef(defs.RaceDefs.Values.ToArray()));
            Show("bodydef", () => catalog.bodydef(defs.BodyDefs.Values.ToArray()));
            Show("bodypartdef", () => catalog.bodypartdef(defs.BodyPartDefs.Values.ToArray()));
            Show("factiondef", () => catalog.factiondef(defs.FactionDefs.Values.ToArray()));
            Show("helptopicdef", () => catalog.helptopicdef(game.Content.Load<HelpTopic[]>("Help/Help_Topics_All")));
            Show("materialproperty", () => { catalog.materialproperty(defs.Materials.Values.ToArray()); return null; });
            Show("words", () => { catalog.words(); return null; });
            Show("CreateConfig", () => { catalog.CreateConfig(); return null; });
            Show("rules", () => catalog.rules(new SpeechRule { SpeechParts = new List<PartOfSpeech> { PartOfSpeech.ItemName, PartOfSpeech.Or, PartOfSpeech.Noun } }).SpeechParts);
            Show("cyrillic_from_latin", () => catalog.cyrillic_from_latin(defs.SkillDefs.Values.First().Name));
            string skill = defs.SkillDefs.Values.First().Name;
            // The input is the first skill's name plus " big", a two-word string. It is checked
            // against a one-part rule and a two-part rule.
            Show("closure", () => catalog.closure(skill + " big", Rule(PartOfSpeech.Noun), Rule(PartOfSpeech.ProperNoun, PartOfSpeech.Adjective)));
            // ConfigToolsTests expects a two-word string against a one-part second rule to throw
            // ArgumentException, so this line reports where it stops.
            Show("closure (two words, one part)", () => catalog.closure(skill + " big", Rule(PartOfSpeech.Noun), Rule(PartOfSpeech.Noun)));
            Show("part", () => catalog.part(Rule(PartOfSpeech.Noun, PartOfSpeech.Adjective), PartOfSpeech.Noun, PartOfSpeech.ProperNoun).SpeechParts);
            // The skill name is first turned into Cyrillic, so the gender is taken from the
            // transliterated word.
            Show("GetGrammaticalGender", () => catalog.GetGrammaticalGender(catalog.cyrillic_from_latin(skill)));
            Show("LoadConfig", () => catalog.LoadConfig(skill));
            // Each key is pressed alone in the current state against an empty previous state, and
            // the keys held in the returned state are listed.
            foreach (Keys key in new[] { Keys.F12, Keys.F10, Keys.F5, Keys.F1, Keys.F2, Keys.F9 })
                Show("keys " + key, () => catalog.keys(new KeyboardState(key), new KeyboardState()).GetPressedKeys());
        }

        /// <summary>
        /// Each rule gets a list of its own, so changes made through one rule reach no other.
        /// </summary>
        static SpeechRule Rule(params PartOfSpeech[] parts)
        {
            return new SpeechRule { SpeechParts = new List<PartOfSpeech>(parts) };
        }

        void Show(string call, Func<object> run)
        {
            try
            {
                object result = run();
                IEnumerable list = result as IEnumerable;
                // A string is also IEnumerable, so it is excluded here and printed whole rather
                // than one character per entry. A list such as [IntTotalCount, Noun] prints as
                // "rules: IntTotalCount, Noun".
                output.WriteLine("{0}: {1}", call, list != null && !(result is string) ? string.Join(", ", list.Cast<object>().Select(Describe)) : Describe(result));
            }
            catch (Exception e)
            {
                // Passing true captures file and line details. Frames without symbol information
                // have a null file name and are skipped, and "?" is printed when no frame has one.
                StackFrame frame = new StackTrace(e, true).GetFrames().FirstOrDefault(f => f.GetFileName() != null);
                output.WriteLine("{0} stops: {1}: {2} at {3}", call, e.GetType().Name, e.Message, frame == null ? "?" : System.IO.Path.GetFileName(frame.GetFileName()) + ":" + frame.GetFileLineNumber());
            }
        }

        static string Describe(object o)
        {
            if (o == null) return "(nothing returned)";
            // GetField finds only public instance fields, not properties. Name is tried before
            // Title, which covers types that have only a Title field.
            var name = o.GetType().GetField("Name") ?? o.GetType().GetField("Title");
            return name == null ? o.ToString() : (string)name.GetValue(o);
        }
    }
}
