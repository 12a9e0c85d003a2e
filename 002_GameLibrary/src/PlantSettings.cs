using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class PlantSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "MaterialIDToPlantID")]
        public Dictionary<string, string> MaterialIDToPlantIDs;

        // Paramaterless constructor required for content importing
        public PlantSettings()
        {
        }

        // Adds the plant settings parameter settings to this settings.
        // Only additions are added.  Possibility for overwrite later.
        public void AddPlantSettings(PlantSettings plantSettings)
        {
            // Entries already present win; a key from the incoming settings is skipped, never
            // overwritten. Both dictionaries must be non-null, so call this on objects built by
            // ParseXML.
            foreach (KeyValuePair<string, string> pair in plantSettings.MaterialIDToPlantIDs)
            {
                if (!MaterialIDToPlantIDs.ContainsKey(pair.Key))
                    MaterialIDToPlantIDs.Add(pair.Key, pair.Value);
            }
        }

        // Parses a PlantSettings xml document specified by path to this object.
        public static PlantSettings ParseXML(string path)
        {
            PlantSettings plantSettings = new PlantSettings();
            // ParseXML creates the dictionary itself, because the parameterless constructor leaves
            // it null.
            plantSettings.MaterialIDToPlantIDs = new Dictionary<string, string>();

            XmlDocument document = new XmlDocument();
            document.Load(path);

            // Unknown child elements are silently ignored.
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MaterialIDToPlantID": ParseXMLHelper.StringStringDictionary(node, plantSettings.MaterialIDToPlantIDs); break;
                }
            }

            return plantSettings;
        }

        // Returns the plantID associated with materialID
        public string MaterialIDToPlantID(string materialID)
        {
            string id;
            // A missing material yields the sentinel "PLANTID_NONE" instead of null, so callers
            // can compare without a null check.
            if (MaterialIDToPlantIDs.TryGetValue(materialID, out id))
                return id;
            else
                return "PLANTID_NONE";
        }
    }
}
