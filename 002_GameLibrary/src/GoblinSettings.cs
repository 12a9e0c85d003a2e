/*
 * Holds goblin lists of desirable item IDs and material IDs, plus a map from ID to insult count,
 * read from an XML file by ParseXML and combined across files by AddGoblinSettings. ParseXML
 * creates all three collections before reading. AddGoblinSettings needs them on both sides,
 * because it enumerates and modifies them without null checks. Insult entries are nested elements
 * handled by ParseInsultAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    // Contains the specific info about desirableitemIDs for goblins
    public sealed class GoblinSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "DesirableItemID")]
        public List<string> DesirableItemIDs;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "MaterialID")]
        public List<string> MaterialIDs;
        // Contains the amount of insults per love desire
        [ContentSerializer(FlattenContent = true, CollectionItemName = "InsultAmount")]
        public Dictionary<string, uint> InsultAmounts;

        // Paramaterless constructor required for content importing
        public GoblinSettings()
        {
        }

        // Adds the goblin settings parameter settings to this settings.
        // Only additions are added.  Possibility for overwrite later.
        public void AddGoblinSettings(GoblinSettings newGoblinSettings)
        {
            // Merging keeps first-seen order and skips IDs already present, so calling it twice
            // with the same settings adds nothing the second time; List.Contains makes each check
            // a linear scan.
            foreach (string itemID in newGoblinSettings.DesirableItemIDs)
            {
                if (!DesirableItemIDs.Contains(itemID))
                    DesirableItemIDs.Add(itemID);
            }

            foreach (string materialID in newGoblinSettings.MaterialIDs)
            {
                if(!MaterialIDs.Contains(materialID))
                    MaterialIDs.Add(materialID);
            }

            // For an insult key present on both sides the existing count wins: with ours {A:2} and
            // new {A:5, B:1}, the result is {A:2, B:1}.
            foreach (KeyValuePair<string, uint> pair in newGoblinSettings.InsultAmounts)
            {
                if (!InsultAmounts.ContainsKey(pair.Key))
                    InsultAmounts.Add(pair.Key, pair.Value);
            }
        }

        public static GoblinSettings ParseXML(string path)
        {
            GoblinSettings goblinSettings = new GoblinSettings();
            goblinSettings.DesirableItemIDs = new List<string>();
            goblinSettings.MaterialIDs = new List<string>();
            goblinSettings.InsultAmounts = new Dictionary<string, uint>();

            XmlDocument document = new XmlDocument();
            document.Load(path);

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    // Desirable items are read from ItemID elements, and unlike the merge, repeats
                    // within one file are all kept.
                    case "ItemID":
                        goblinSettings.DesirableItemIDs.Add(node.InnerText);
                        break;
                    case "MaterialID":
                        goblinSettings.MaterialIDs.Add(node.InnerText);
                        break;
                    case "InsultAmount":
                        ParseInsultAmount(node, goblinSettings.InsultAmounts);
                        break;
                }
            }

            return goblinSettings;
        }

        /// <summary>
        /// Reads the ID and Count children of one InsultAmount element, with the last of each
        /// winning, and stores the pair only when both were found.
        /// </summary>
        private static void ParseInsultAmount(XmlNode insultAmountNode, Dictionary<string, uint> insultAmountsDict)
        {
            string id = null;
            uint count = 0;

            foreach (XmlNode node in insultAmountNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ID":
                        id = node.InnerText;
                        break;
                    case "Count":
                        uint tempCount;
                        if (uint.TryParse(node.InnerText, out tempCount))
                            count = tempCount;
                        break;
                }
            }

            // An entry is dropped silently if its ID is missing or its Count is 0, negative or not
            // a whole number (so uint parsing failed); a second entry whose ID is already present
            // makes Dictionary.Add throw ArgumentException.
            if (id != null && count != 0)
            {
                insultAmountsDict.Add(id, count);
            }
        }
    }

}
