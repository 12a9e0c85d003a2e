/*
 * Reads from an XML file the core item ID and a list of item-and-amount pairs for spawning a
 * golem, each pair parsed by GolemSpawnDef.ParseXML from a child of the RequiredItems element.
 * AddGolemSettings merges the pairs of another instance by item ID and leaves CoreItemID
 * untouched. It relies on both lists having been created, as ParseXML does.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class GolemSpawnDef
    {
        public string ItemID;
        public uint Amount;

        // Paramaterless constructor required for content importing
        public GolemSpawnDef()
        {
        }

        /// <summary>
        /// Copies ItemID and Amount from the element's children; an Amount that is not a
        /// non-negative whole number leaves 0.
        /// </summary>
        public static GolemSpawnDef ParseXML(XmlNode xmlNode)
        {
            GolemSpawnDef golemSpawnDef = new GolemSpawnDef();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ItemID":
                        golemSpawnDef.ItemID = node.InnerText;
                        break;
                    case "Amount":
                        uint amount;
                        if (uint.TryParse(node.InnerText, out amount))
                            golemSpawnDef.Amount = amount;
                        break;
                }
            }

            return golemSpawnDef;
        }
    }

    // GolemSettings contains the info on how to spawn a golem.
    // There is a requirement item and a list of items to pull from for the materials.
    public sealed class GolemSettings
    {
        public string CoreItemID;
        public List<GolemSpawnDef> GolemSpawnDefs;

        // Paramaterless constructor required for content importing
        public GolemSettings()
        {
        }

        // Adds the golem settings parameter settings to this settings.
        // Only additions are added.  Possibility for overwrite later.
        public void AddGolemSettings(GolemSettings newGolemSettings)
        {
            // A new pair is added only if no existing pair has the same ItemID, so an existing
            // amount is never replaced: merging {A:3} with {A:5, B:2} gives {A:3, B:2}.
            foreach (GolemSpawnDef newDef in newGolemSettings.GolemSpawnDefs)
            {
                bool shouldAdd = true;
                foreach (GolemSpawnDef def in GolemSpawnDefs)
                {
                    if (def.ItemID == newDef.ItemID)
                    {
                        shouldAdd = false;
                        break;
                    }
                }

                if (shouldAdd)
                    GolemSpawnDefs.Add(newDef);
            }
        }

        public static GolemSettings ParseXML(string path)
        {
            GolemSettings golemSettings = new GolemSettings();
            golemSettings.GolemSpawnDefs = new List<GolemSpawnDef>();

            XmlDocument document = new XmlDocument();
            document.Load(path);

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "CoreItemID":
                        golemSettings.CoreItemID = node.InnerText;
                        break;
                    case "RequiredItems":
                        // Every child of RequiredItems becomes a spawn pair whatever its element
                        // name, and duplicates within one file are not removed.
                        foreach (XmlNode itemNode in node.ChildNodes)
                        {
                            golemSettings.GolemSpawnDefs.Add(GolemSpawnDef.ParseXML(itemNode));
                        }
                        break;
                }
            }

            return golemSettings;
        }
    }
}
