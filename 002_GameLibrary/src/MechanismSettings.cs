/*
 * Loads lists of mechanism IDs grouped by kind, plus two string-to-string lookup tables, from an
 * XML file. ParseXML creates all nine lists up front. For each top-level element it then either
 * collects the text of its MechanismID children into the matching list or passes each Item child
 * to ParseXMLHelper.StringStringDictionary to fill a table. The content pipeline uses the same
 * field layout and writes each list's items under the MechanismID element name that the parser
 * also reads.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class MechanismSettings
    {
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Axles;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Switches;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Traps;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> MechanicalWalls;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Hatches;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Pumps;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Handcranks;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> SteamEngines;
        [ContentSerializer(CollectionItemName = "MechanismID")]
        public List<string> Windmills;
        /// <summary>
        /// Unlike the lists, these two tables are created only when their XML element exists, so
        /// they are null after ParseXML if the file lacks them.
        /// </summary>
        public Dictionary<string, string> ConstructionIDToMechanismID;
        public Dictionary<string, string> MechanismIDToTrapID;

        /// <summary>
        /// Top-level elements with other names are ignored. Load throws if the path is unreadable
        /// or the XML is malformed.
        /// </summary>
        public static MechanismSettings ParseXML(string path)
        {
            MechanismSettings data = new MechanismSettings();

            data.Axles = new List<string>();
            data.Switches = new List<string>();
            data.Traps = new List<string>();
            data.MechanicalWalls = new List<string>();
            data.Hatches = new List<string>();
            data.Pumps = new List<string>();
            data.Handcranks = new List<string>();
            data.SteamEngines = new List<string>();
            data.Windmills = new List<string>();

            XmlDocument xdoc = new XmlDocument();
            // Clearing the resolver stops Load from fetching external DTDs or entities that the
            // file names.
            xdoc.XmlResolver = null;
            xdoc.Load(path);

            foreach (XmlNode current in xdoc.DocumentElement.ChildNodes)
            {
                switch (current.Name)
                {
                    case "Axles":
                        // Enumerating an XmlNode walks its child nodes. Comments, whitespace and
                        // other element names are skipped, and the IDs keep document order with
                        // duplicates kept.
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Axles.Add(child.InnerText);
                        break;
                    case "Switches":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Switches.Add(child.InnerText);
                        break;
                    case "Traps":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Traps.Add(child.InnerText);
                        break;
                    case "MechanicalWalls":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.MechanicalWalls.Add(child.InnerText);
                        break;
                    case "Hatches":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Hatches.Add(child.InnerText);
                        break;
                    case "Pumps":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Pumps.Add(child.InnerText);
                        break;
                    case "Handcranks":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Handcranks.Add(child.InnerText);
                        break;
                    case "SteamEngines":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.SteamEngines.Add(child.InnerText);
                        break;
                    case "Windmills":
                        foreach (XmlNode child in current)
                            if (child.Name == "MechanismID")
                                data.Windmills.Add(child.InnerText);
                        break;
                    case "ConstructionIDToMechanismID":
                        // A repeated ConstructionIDToMechanismID element replaces the table, so
                        // only the last element's items remain.
                        data.ConstructionIDToMechanismID = new Dictionary<string, string>();
                        foreach (XmlNode child in current.ChildNodes)
                            if (child.Name == "Item")
                                ParseXMLHelper.StringStringDictionary(child, data.ConstructionIDToMechanismID);
                        break;
                    case "MechanismIDToTrapID":
                        // The same applies here: a later MechanismIDToTrapID element discards the
                        // entries read from an earlier one.
                        data.MechanismIDToTrapID = new Dictionary<string, string>();
                        foreach (XmlNode child in current.ChildNodes)
                            if (child.Name == "Item")
                                ParseXMLHelper.StringStringDictionary(child, data.MechanismIDToTrapID);
                        break;
                }
            }

            // The lists may be empty but are never null; the two tables need a null check before
            // use.
            return data;

        }

    }
}
