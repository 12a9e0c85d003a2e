/*
 * Loads designation settings from an XML file on disk by matching the root element's direct
 * children by name. Three of them are turned into sprite description arrays through
 * ParseXMLHelper, and the rest are copied as raw text IDs. The same fields carry ContentSerializer
 * attributes, so the type can also be filled by the content pipeline instead of ParseXML.
 */
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    // Contains the spriteIDs for the designation settings
    public sealed class DesignationSettings
    {
        /// <summary>
        /// Through the content pipeline each of the three sprite arrays lists its entries under
        /// SpriteID elements; ParseXML instead hands the whole element to
        /// ParseXMLHelper.SpriteDescArray.
        /// </summary>
        [ContentSerializer(CollectionItemName = "SpriteID")]
        public SpriteDesc[] DesignationFloor;
        [ContentSerializer(CollectionItemName = "SpriteID")]
        public SpriteDesc[] TilledSoilSprite;
        [ContentSerializer(CollectionItemName = "SpriteID")]
        public SpriteDesc[] MudSprite;

        public string FarmSeedItemID;
        public string GroveClippingItemID;
        public string FarmMaterialID;
        public string UndergroundFarmMaterialID;
        public string GroveMaterialID;

        // Paramaterless constructor required for content importing
        public DesignationSettings()
        {
        }

        public static DesignationSettings ParseXML(string path)
        {
            DesignationSettings designationSettings = new DesignationSettings();

            XmlDocument document = new XmlDocument();
            // XmlDocument.Load throws if the file is missing or not well-formed, so the exception
            // reaches the caller and no partial settings are returned.
            document.Load(path);

            // Unknown children are skipped, a field whose element is absent stays null, and a
            // repeated element replaces the earlier value.
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "DesignationFloor":
                        designationSettings.DesignationFloor = ParseXMLHelper.SpriteDescArray(node);
                        break;
                    case "TilledSoilSprite":
                        designationSettings.TilledSoilSprite = ParseXMLHelper.SpriteDescArray(node);
                        break;
                    case "MudSprite":
                        designationSettings.MudSprite = ParseXMLHelper.SpriteDescArray(node);
                        break;
                    case "FarmSeedItemID":
                        designationSettings.FarmSeedItemID = node.InnerText;
                        break;
                    case "GroveClippingItemID":
                        designationSettings.GroveClippingItemID = node.InnerText;
                        break;
                    case "FarmMaterialID":
                        designationSettings.FarmMaterialID = node.InnerText;
                        break;
                    case "UndergroundFarmMaterialID":
                        designationSettings.UndergroundFarmMaterialID = node.InnerText;
                        break;
                    case "GroveMaterialID":
                        designationSettings.GroveMaterialID = node.InnerText;
                        break;
                }
            }

            return designationSettings;
        }
    }
}
