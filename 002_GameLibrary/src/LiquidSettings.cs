/*
 * Maps material IDs to liquid IDs. ParseXML builds the dictionary from a file's
 * MaterialIDToLiquidIDs section through ParseXMLHelper, and AddLiquidSettings merges another
 * instance in without overwriting keys already present. MaterialIDToLiquidID looks up a material
 * and falls back to LiquidDef.LIQUIDID_NONE when none is found.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class LiquidSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "MaterialIDToLiquidID")]
        public Dictionary<string, string> MaterialIDToLiquidIDs;

        public LiquidSettings()
        {
        }
        
        public void AddLiquidSettings(LiquidSettings liquidSettings)
        {
            foreach(KeyValuePair<string,string> kvp in liquidSettings.MaterialIDToLiquidIDs)
            {
                // The first value wins: a key already in this dictionary keeps its value, and the
                // incoming value for that key is discarded.
                if (!this.MaterialIDToLiquidIDs.ContainsKey(kvp.Key))
                {
                    this.MaterialIDToLiquidIDs.Add(kvp.Key, kvp.Value);
                }
            }
        }

        public static LiquidSettings ParseXML(string path)
        {
            LiquidSettings newLiquidSettings = new LiquidSettings();
            newLiquidSettings.MaterialIDToLiquidIDs = new Dictionary<string, string>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);

            foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "MaterialIDToLiquidIDs":
                        ParseXMLHelper.StringStringDictionary(xmlNode, newLiquidSettings.MaterialIDToLiquidIDs);
                        break;
                    default:
                        break;
                }
            }
            return newLiquidSettings;
        }

        public string MaterialIDToLiquidID(string materialID)
        {
            string result;
            // TryGetValue turns an unknown material into the LIQUIDID_NONE fallback instead of a
            // KeyNotFoundException.
            if (this.MaterialIDToLiquidIDs.TryGetValue(materialID, out result))
            {
                return result;
            }
            return LiquidDef.LIQUIDID_NONE;
        }
    }
}
