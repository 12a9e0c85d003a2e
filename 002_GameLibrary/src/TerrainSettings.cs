/*
 * Loads terrain configuration from XML: sprite and colour settings for hidden cells and darkness,
 * border sprite IDs, per-material sprite, stair, ramp and embedded-sprite maps, the IDs of special
 * materials, a stone list, and growth rules for trees, plants and minerals.
 * TerrainSettings.ParseXML walks the root's children by element name, ignoring unknown names. It
 * delegates nested blocks to GrowthSettings.ParseXML, WeightedMaterial.ParseXML,
 * ParseTerrainSprites and ParseXMLHelper. At generation time GrowthSettings.SelectMaterial picks
 * one material from a growth rule's weighted list. The ContentSerializer attributes describe the
 * same data for the XNA content pipeline.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// A material ID paired with a relative weight; weights are not normalised, only their
    /// proportions to the rest of the list matter in SelectMaterial.
    /// </summary>
    public sealed class WeightedMaterial
    {
        public string MaterialID;
        public float Weight;

        /// <summary>
        /// Reads MaterialID and Weight children, ignoring others. Weight is parsed with the
        /// invariant culture, so "0.5" reads as one half on any machine locale. A missing or
        /// unparsable weight stays 0, and SelectMaterial never returns a zero-weight entry because
        /// it adds nothing to the running total.
        /// </summary>
        public static WeightedMaterial ParseXML(XmlNode xmlNode)
        {
            var wm = new WeightedMaterial();

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MaterialID":
                        wm.MaterialID = node.InnerText;
                        break;

                    case "Weight":
                        float weight;
                        if (float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                        {
                            wm.Weight = weight;
                        }
                        break;
                    default:
                        break;
                }
            }

            return wm;
        }
    }

    public sealed class TerrainSettings
    {
        public string HiddenCellSpriteID;
        public Vector4 HiddenCellColor;
        public string DarknessIndicatorSpriteID;
        public Vector4 DarknessIndicatorColor;
        public string TopLeftBorderID;
        public string TopRightBorderID;
        public string TopLeftWallBorderID;
        public string TopRightWallBorderID;
        public string LeftBorderID;
        public string RightBorderID;
        public string LeftWallBorderID;
        public string RightWallBorderID;
        public string BottomLeftBorderID;
        public string BottomRightBorderID;

        /// <summary>
        /// FlattenContent makes each TerrainSprites entry appear directly under this element rather
        /// than inside a wrapper, and CollectionItemName sets the element name the content
        /// serializer uses per entry.
        /// </summary>
        [ContentSerializer(FlattenContent = true, CollectionItemName = "TerrainSprites")]
        public Dictionary<string, TerrainSprites> TerrainSprites;
        [ContentSerializer(CollectionItemName = "MaterialIDToStairID")]
        public Dictionary<string, string> MaterialIDsToStairIDs;
        [ContentSerializer(CollectionItemName = "MaterialIDToRampID")]
        public Dictionary<string, string> MaterialIDsToRampIDs;
        [ContentSerializer(CollectionItemName = "MaterialIDToEmbeddedSprite")]
        public Dictionary<string, SpriteDesc[]> MaterialIDsToEmbeddedSprites;

        public string AirMaterialID;
        public string WaterMaterialID;
        public string RainMaterialID;
        public string LavaMaterialID;
        public string ObsidianMaterialID;
        public string DirtMaterialID;
        public string ClayMaterialID;
        public string MudMaterialID;

        [ContentSerializer(CollectionItemName = "StoneMaterialID")]
        public List<string> StoneMaterialIDs;

        [ContentSerializer(CollectionItemName = "TreeGrowthSetting")]
        public List<GrowthSettings> Trees;
        [ContentSerializer(CollectionItemName = "PlantGrowthSetting")]
        public List<GrowthSettings> Plants;
        [ContentSerializer(CollectionItemName = "MineralGrowthSetting")]
        public List<GrowthSettings> Minerals;

        /// <summary>
        /// Parsed from the Type element by name; when it is missing or unrecognised, a growth rule
        /// keeps the default, Vein.
        /// </summary>
        public enum GrowthType
        {
            Vein,
            Cluster
        }

        /// <summary>
        /// One growth rule: a weighted material list, a depth window, and min/max counts and sizes,
        /// all copied from XML without range checks.
        /// </summary>
        public sealed class GrowthSettings
        {
            /// <summary>
            /// Both depths are Optional for the serializer, so an omitted EndDepth must mean no
            /// upper limit; StartDepth keeps its default of 0.
            /// </summary>
            public GrowthSettings()
            {
                EndDepth = int.MaxValue;
            }

            public GrowthType Type;
            public List<WeightedMaterial> WeightedMaterialIDs;
            [ContentSerializer(Optional = true)]
            public int StartDepth;
            [ContentSerializer(Optional = true)]
            public int EndDepth;
            public int MinQuantity;
            public int MaxQuantity;
            public int MinSize;
            public int MaxSize;

            /// <summary>
            /// Weighted random pick: sums all weights, scales a value from rand.NextDouble (in [0,
            /// 1)) by that sum, then walks the list until the running total passes it. With weights
            /// A=1 and B=3, the sum is 4; a draw of 0.6 gives 2.4, which is not below 1 after A but
            /// is below 4 after B, so B is returned. An empty list returns "" before drawing.
            /// </summary>
            public string SelectMaterial(Random rand)
            {
                if (WeightedMaterialIDs.Count == 0)
                {
                    return "";
                }

                var maxWeight = 0f;
                foreach (var wm in WeightedMaterialIDs)
                {
                    maxWeight += wm.Weight;
                }

                var weight = (float)rand.NextDouble() * maxWeight;

                var totalWeight = 0f;
                foreach (var wm in WeightedMaterialIDs)
                {
                    totalWeight += wm.Weight;
                    if (weight < totalWeight)
                    {
                        return wm.MaterialID;
                    }
                }

                // Reached when every weight is zero: the draw is then 0 and "0 < 0" never holds,
                // so "" is returned.
                return "";
            }

            /// <summary>
            /// Builds a rule from child elements, with the material list always created even if
            /// absent. Numbers use int.TryParse with the current culture; a value that fails to
            /// parse leaves the field at its default (0, or int.MaxValue for EndDepth).
            /// Enum.TryParse here is case-sensitive, so "vein" is not accepted.
            /// </summary>
            public static GrowthSettings ParseXML(XmlNode xmlNode)
            {
                var growth = new GrowthSettings();
                growth.WeightedMaterialIDs = new List<WeightedMaterial>();
                
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Type":
                            GrowthType type;
                            if (Enum.TryParse(node.InnerText, out type))
                            {
                                growth.Type = type;
                            }
                            break;
                        case "MaterialIDs":
                            // Every child node of MaterialIDs becomes a WeightedMaterial, whatever
                            // its element name, so repeated MaterialIDs blocks append to the same
                            // list.
                            foreach (XmlNode wm in node.ChildNodes)
                            {
                                growth.WeightedMaterialIDs.Add(WeightedMaterial.ParseXML(wm));
                            }
                            break;

                        case "StartDepth":
                            int startDepth;
                            if (int.TryParse(node.InnerText, out startDepth))
                            {
                                growth.StartDepth = startDepth;
                            }
                            break;
                        case "EndDepth":
                            int endDepth;
                            if (int.TryParse(node.InnerText, out endDepth))
                            {
                                growth.EndDepth = endDepth;
                            }
                            break;

                        case "MinQuantity":
                            int minQuantity;
                            if (int.TryParse(node.InnerText, out minQuantity))
                            {
                                growth.MinQuantity = minQuantity;
                            }
                            break;
                        case "MaxQuantity":
                            int maxQuantity;
                            if (int.TryParse(node.InnerText, out maxQuantity))
                            {
                                growth.MaxQuantity = maxQuantity;
                            }
                            break;

                        case "MinSize":
                            int minSize;
                            if (int.TryParse(node.InnerText, out minSize))
                            {
                                growth.MinSize = minSize;
                            }
                            break;
                        case "MaxSize":
                            int maxSize;
                            if (int.TryParse(node.InnerText, out maxSize))
                            {
                                growth.MaxSize = maxSize;
                            }
                            break;

                        default:
                            break;
                    }
                }

                return growth;
            }
        }

        /// <summary>
        /// TerrainSprites, StoneMaterialIDs and the three growth lists are created up front, so
        /// they are empty rather than null when their elements are absent. The three material-to-ID
        /// maps are only created when their element appears and stay null otherwise. For repeated
        /// elements, a scalar takes the last value, list elements append, and a repeated map
        /// element replaces the earlier map.
        /// </summary>
        public static TerrainSettings ParseXML(string path)
        {
            var settings = new TerrainSettings();
            settings.TerrainSprites = new Dictionary<string, TerrainSprites>();
            settings.StoneMaterialIDs = new List<string>();
            settings.Trees = new List<GrowthSettings>();
            settings.Plants = new List<GrowthSettings>();
            settings.Minerals = new List<GrowthSettings>();

            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "HiddenCellSpriteID":
                        settings.HiddenCellSpriteID = node.InnerText;
                        break;
                    // Both colours are read through ParseXMLHelper.Vector4 into a local first,
                    // because an out argument cannot be a field of settings directly.
                    case "HiddenCellColor":
                        Vector4 hiddenCellColor;
                        ParseXMLHelper.Vector4(node, out hiddenCellColor);
                        settings.HiddenCellColor = hiddenCellColor;
                        break;
                    case "DarknessIndicatorSpriteID":
                        settings.DarknessIndicatorSpriteID = node.InnerText;
                        break;
                    case "DarknessIndicatorColor":
                        Vector4 darknessIndicatorColor;
                        ParseXMLHelper.Vector4(node, out darknessIndicatorColor);
                        settings.DarknessIndicatorColor = darknessIndicatorColor;
                        break;
                    case "TopLeftBorderID":
                        settings.TopLeftBorderID = node.InnerText;
                        break;
                    case "TopRightBorderID":
                        settings.TopRightBorderID = node.InnerText;
                        break;
                    case "TopLeftWallBorderID":
                        settings.TopLeftWallBorderID = node.InnerText;
                        break;
                    case "TopRightWallBorderID":
                        settings.TopRightWallBorderID = node.InnerText;
                        break;
                    case "LeftBorderID":
                        settings.LeftBorderID = node.InnerText;
                        break;
                    case "RightBorderID":
                        settings.RightBorderID = node.InnerText;
                        break;
                    case "LeftWallBorderID":
                        settings.LeftWallBorderID = node.InnerText;
                        break;
                    case "RightWallBorderID":
                        settings.RightWallBorderID = node.InnerText;
                        break;
                    case "BottomLeftBorderID":
                        settings.BottomLeftBorderID = node.InnerText;
                        break;
                    case "BottomRightBorderID":
                        settings.BottomRightBorderID = node.InnerText;
                        break;
                    // Each TerrainSprites element contributes at most one entry, keyed by its
                    // MaterialID.
                    case "TerrainSprites":
                        ParseTerrainSprites(node, settings.TerrainSprites);
                        break;
                    // Only children named MaterialIDToStairID are handed to the helper; any other
                    // child, including comment nodes, is skipped.
                    case "MaterialIDsToStairIDs":
                        settings.MaterialIDsToStairIDs = new Dictionary<string, string>();
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "MaterialIDToStairID")
                            {
                                ParseXMLHelper.StringStringDictionary(n, settings.MaterialIDsToStairIDs);
                            }
                        }
                        break;
                    case "MaterialIDsToRampIDs":
                        settings.MaterialIDsToRampIDs = new Dictionary<string, string>();
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "MaterialIDToRampID")
                            {
                                ParseXMLHelper.StringStringDictionary(n, settings.MaterialIDsToRampIDs);
                            }
                        }
                        break;
                    // Each MaterialIDToEmbeddedSprite child is handed to
                    // ParseXMLHelper.StateSprite together with the dictionary; other children are
                    // skipped.
                    case "MaterialIDsToEmbeddedSprites":
                        settings.MaterialIDsToEmbeddedSprites = new Dictionary<string, SpriteDesc[]>();
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "MaterialIDToEmbeddedSprite")
                            {
                                ParseXMLHelper.StateSprite(n, settings.MaterialIDsToEmbeddedSprites);
                            }
                        }
                        break;
                    case "AirMaterialID":
                        settings.AirMaterialID = node.InnerText;
                        break;
                    case "WaterMaterialID":
                        settings.WaterMaterialID = node.InnerText;
                        break;
                    case "RainMaterialID":
                        settings.RainMaterialID = node.InnerText;
                        break;
                    case "LavaMaterialID":
                        settings.LavaMaterialID = node.InnerText;
                        break;
                    case "ObsidianMaterialID":
                        settings.ObsidianMaterialID = node.InnerText;
                        break;
                    case "DirtMaterialID":
                        settings.DirtMaterialID = node.InnerText;
                        break;
                    case "ClayMaterialID":
                        settings.ClayMaterialID = node.InnerText;
                        break;
                    case "MudMaterialID":
                        settings.MudMaterialID = node.InnerText;
                        break;
                    // Unlike the maps above, there is no name filter here: the inner text of every
                    // child node is added as a stone ID, in document order.
                    case "StoneMaterialIDs":
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            settings.StoneMaterialIDs.Add(n.InnerText);
                        }
                        break;

                    // Trees, Plants and Minerals share GrowthSettings.ParseXML and differ only in
                    // the child element name they accept, matching the CollectionItemName on each
                    // list.
                    case "Trees":
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "TreeGrowthSetting")
                            {
                                settings.Trees.Add(GrowthSettings.ParseXML(n));
                            }
                        }
                        break;

                    case "Plants":
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "PlantGrowthSetting")
                            {
                                settings.Plants.Add(GrowthSettings.ParseXML(n));
                            }
                        }
                        break;

                    case "Minerals":
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "MineralGrowthSetting")
                            {
                                settings.Minerals.Add(GrowthSettings.ParseXML(n));
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            return settings;
        }

        /// <summary>
        /// Scans one TerrainSprites element for a MaterialID and a Sprites child; if either appears
        /// twice, the later one wins. The entry is added only when both were found, so an element
        /// missing either adds nothing.
        /// </summary>
        static void ParseTerrainSprites(XmlNode xmlNode, Dictionary<string, TerrainSprites> terrainSprites)
        {
            string materialID = null;
            TerrainSprites sprites = null;

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MaterialID":
                        materialID = node.InnerText;
                        break;
                    case "Sprites":
                        sprites = GameLibrary.TerrainSprites.ParseXML(node);
                        break;

                    default:
                        break;
                }
            }

            if (materialID != null && sprites != null)
            {
                // Dictionary.Add throws ArgumentException if a previous TerrainSprites element
                // already used this material ID.
                terrainSprites.Add(materialID, sprites);
            }
        }
    }
}
