/*
 * Holds character configuration: skill name lists, a dodge skill, status sprite paths, a zombie
 * race ID and default trade modifiers. It can be filled by the XNA content serializer, guided by
 * the attributes on its fields, or by ParseXML, which reads an XML file by hand and always creates
 * the three skill lists and the trade array. AddCharacterSettings then merges a second instance
 * into this one. It keeps existing entries and appends only new ones, so the instance being merged
 * into wins on any overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class CharacterSettings
    {
        /// <summary>
        /// Each skill list is serialized with every entry as a Skill element, and ParseXML likewise
        /// collects only children named Skill.
        /// </summary>
        [ContentSerializer(CollectionItemName = "Skill")]
        public List<string> LaborSkills;
        [ContentSerializer(CollectionItemName = "Skill")]
        public List<string> CombatSkills;
        [ContentSerializer(CollectionItemName = "Skill")]
        public List<string> DefaultAllowedSkills;

        public string DodgeSkill;

        /// <summary>
        /// These optional sprite paths keep their initializer values when the content or XML omits
        /// the element, because ParseXML overwrites a field only when it finds that element.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string ThoughtBubbleSprite = "Content/Sprites/Interface/EatJobs";
        [ContentSerializer(Optional = true)]
        public string CombatSprite = "Content/Sprites/Interface/CombatJobs";


        [ContentSerializer(Optional = true)]
        public string DyingOfThirstSprite = "Content/Sprites/Interface/EatJobs";
        [ContentSerializer(Optional = true)]
        public string ThirstySprite = "Content/Sprites/Interface/EatJobs";

        [ContentSerializer(Optional = true)]
        public string StarvingSprite = "Content/Sprites/Interface/SleepJobs";
        [ContentSerializer(Optional = true)]
        public string HungrySprite = "Content/Sprites/Interface/SleepJobs";

        [ContentSerializer(Optional = true)]
        public string TiredSprite = "Content/Sprites/Interface/CombatJobs";

        [ContentSerializer(Optional = true)]
        public string SleepingSprite = "Content/Sprites/Interface/LaborJobs";
        /// <summary>
        /// ZombieRaceID and DodgeSkill have no initializer, so they stay null unless content or XML
        /// sets them.
        /// </summary>
        public string ZombieRaceID;
        /// <summary>
        /// ParseXML always sets this to an array, possibly empty, so AddCharacterSettings can
        /// enumerate the incoming one; content that omits it leaves it null.
        /// </summary>
        [ContentSerializer(Optional = true, CollectionItemName = "TradeGood")]
        public TradeModifier[] DefaultTradeModifiers;

        public CharacterSettings()
        {
        }



        /// <summary>
        /// Method to add given settings but don't replace existing ones
        /// </summary>
        /// <param name="newCharacterSettings"></param>
        public void AddCharacterSettings(CharacterSettings newCharacterSettings)
        {

            // Each skill list is merged with a Contains check, which keeps the existing order and
            // appends only names not yet present. For example, this {Mining, Farming} merged with
            // {Farming, Cooking} gives {Mining, Farming, Cooking}. A name repeated in the incoming
            // list is added once, but duplicates already in this list stay. Contains is a linear
            // scan, so each merge costs roughly the product of the two list lengths.
            foreach (string labor in newCharacterSettings.LaborSkills)
            {
                if (!this.LaborSkills.Contains(labor))
                {
                    this.LaborSkills.Add(labor);
                }
            }
            foreach (string combat in newCharacterSettings.CombatSkills)
            {
                if (!this.CombatSkills.Contains(combat))
                {
                    this.CombatSkills.Add(combat);
                }
            }
            foreach (string allowed in newCharacterSettings.DefaultAllowedSkills)
            {
                if (!this.DefaultAllowedSkills.Contains(allowed))
                {
                    this.DefaultAllowedSkills.Add(allowed);
                }
            }
            // A null array on this instance counts as empty, so merging into content that omitted
            // DefaultTradeModifiers still works, and the result is written back as a new array.
            List<TradeModifier> combinedDefaultTrade = (this.DefaultTradeModifiers ?? new TradeModifier[0]).ToList();
            foreach (TradeModifier newTrade in newCharacterSettings.DefaultTradeModifiers)
            {
                bool AddToList = true;
                // Modifiers match on ItemID alone. An incoming modifier whose ItemID is already
                // present is dropped even if its other values differ, whether the match comes from
                // this instance or from one added earlier in this loop. So two incoming modifiers
                // with the same ItemID keep only the first.
                foreach (TradeModifier oldTrade in combinedDefaultTrade)
                {
                    if (oldTrade.ItemID == newTrade.ItemID)
                    {
                        AddToList = false;
                        break;
                    }
                }
                if (AddToList)
                {
                    combinedDefaultTrade.Add(newTrade);
                }
            }
            this.DefaultTradeModifiers = combinedDefaultTrade.ToArray();
        }

        /// <summary>
        /// Loads the file at path and maps each child of the root element onto a field by element
        /// name. Unknown names are ignored, and a repeated element overwrites a string field or
        /// appends to a list again. Errors from XmlDocument.Load are not caught.
        /// </summary>
        public static CharacterSettings ParseXML(string path)
        {
            CharacterSettings newCharacterSettings = new CharacterSettings();
            // The lists are created up front, so they exist even when the file has no matching
            // section, and AddCharacterSettings can enumerate them.
            newCharacterSettings.LaborSkills = new List<string>();
            newCharacterSettings.CombatSkills = new List<string>();
            newCharacterSettings.DefaultAllowedSkills = new List<string>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);

            List<TradeModifier> combinedDefaultTrade = new List<TradeModifier>();
            foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "ThoughtBubbleSprite":
                        newCharacterSettings.ThoughtBubbleSprite = xmlNode.InnerText;
                        break;
                    case "CombatSprite":
                        newCharacterSettings.CombatSprite = xmlNode.InnerText;
                        break;
                    case "DyingOfThirstSprite":
                        newCharacterSettings.DyingOfThirstSprite = xmlNode.InnerText;
                        break;
                    case "ThirstySprite":
                        newCharacterSettings.ThirstySprite = xmlNode.InnerText;
                        break;
                    case "StarvingSprite":
                        newCharacterSettings.StarvingSprite = xmlNode.InnerText;
                        break;
                    case "HungrySprite":
                        newCharacterSettings.HungrySprite = xmlNode.InnerText;
                        break;
                    case "TiredSprite":
                        newCharacterSettings.TiredSprite = xmlNode.InnerText;
                        break;
                    case "SleepingSprite":
                        newCharacterSettings.SleepingSprite = xmlNode.InnerText;
                        break;
                    case "LaborSkills":
                        // Only Skill children are kept, so XML comments and other elements under
                        // the section are skipped, and InnerText is stored without trimming.
                        foreach (XmlNode skill in xmlNode.ChildNodes)
                        {
                            if (skill.Name == "Skill")
                            {
                                newCharacterSettings.LaborSkills.Add(skill.InnerText);
                            }
                        }
                        break;
                    case "CombatSkills":
                        foreach (XmlNode skill in xmlNode.ChildNodes)
                        {
                            if (skill.Name == "Skill")
                            {
                                newCharacterSettings.CombatSkills.Add(skill.InnerText);
                            }
                        }
                        break;
                    case "DefaultAllowedSkills":
                        foreach (XmlNode skill in xmlNode.ChildNodes)
                        {
                            if (skill.Name == "Skill")
                            {
                                newCharacterSettings.DefaultAllowedSkills.Add(skill.InnerText);
                            }
                        }
                        break;
                    case "DodgeSkill":
                        newCharacterSettings.DodgeSkill = xmlNode.InnerText;
                        break;
                    case "ZombieRaceID":
                        newCharacterSettings.ZombieRaceID = xmlNode.InnerText;
                        break;
                    case "DefaultTradeModifiers":
                        // Each TradeGood child goes to TradeModifier.ParseXML, and other child
                        // names are ignored.
                        foreach (XmlNode xmlchild in xmlNode.ChildNodes)
                        {
                            switch (xmlchild.Name)
                            {
                                case "TradeGood":
                                    combinedDefaultTrade.Add(TradeModifier.ParseXML(xmlchild));
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // The array is built after the loop, so it holds TradeGood entries from every
            // DefaultTradeModifiers section, in document order.
            newCharacterSettings.DefaultTradeModifiers = combinedDefaultTrade.ToArray();
            return newCharacterSettings;
        }
    }
}
