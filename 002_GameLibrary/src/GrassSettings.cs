/*
 * Collects weighted grass sprites, weighted detail sprites, optional per-state sprite arrays and
 * two material IDs, read by ParseXML from the root element's children of an XML file.
 * AddGrassSettings appends another instance's sprite and detail lists to this one, but the state
 * sprites and material IDs of the added instance are not merged.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    // Conatins sprite states and ids for the grass designation
    public sealed class GrassSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "WeightedSpriteID")]
        public List<WeightedSprite> SpriteIDs;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "WeightedDetailSpriteID")]
        public List<WeightedSprite> Details;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "StateSprite")]
        public Dictionary<string, SpriteDesc[]> StateSprites;
        public string GrownOnMaterialID;
        /// <summary>
        /// Stays MATERIALID_GRASS unless a GrassMaterialID element overrides it.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string GrassMaterialID = "MATERIALID_GRASS";

        // Paramaterless constructor required for content importing
        public GrassSettings()
        {
        }

        public void AddGrassSettings(GrassSettings newGrassSettings)
        {
            // Appends without checking for duplicates, so merging the same settings twice lists
            // each sprite twice.
            SpriteIDs.AddRange(newGrassSettings.SpriteIDs);
            Details.AddRange(newGrassSettings.Details);
        }

        public static GrassSettings ParseXML(string path)
        {
            GrassSettings grassSettings = new GrassSettings();
            grassSettings.SpriteIDs = new List<WeightedSprite>();
            grassSettings.Details = new List<WeightedSprite>();

            XmlDocument document = new XmlDocument();
            document.Load(path);

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "WeightedSpriteID":
                        grassSettings.SpriteIDs.Add(WeightedSprite.ParseXML(node));
                        break;
                    case "WeightedDetailSpriteID":
                        grassSettings.Details.Add(WeightedSprite.ParseXML(node));
                        break;
                    case "StateSprite":
                        // The state dictionary is created only on the first StateSprite element,
                        // so it stays null when the file has none, matching its Optional
                        // serializer attribute.
                        if (grassSettings.StateSprites == null)
                            grassSettings.StateSprites = new Dictionary<string, SpriteDesc[]>();
                        ParseXMLHelper.StateSprite(node, grassSettings.StateSprites);
                        break;
                    case "GrassMaterialID":
                        grassSettings.GrassMaterialID = node.InnerText;
                        break;
                    // The file names this element GrownOn, not GrownOnMaterialID.
                    case "GrownOn":
                        grassSettings.GrownOnMaterialID = node.InnerText;
                        break;
                }
            }

            return grassSettings;
        }
    }
}
