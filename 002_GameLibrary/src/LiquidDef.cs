/*
 * Describes one liquid type, with its ID, two float tuning values, a fixed alpha byte, a
 * description and three sprite IDs, and builds one from an XML node. ParseXML walks the node's
 * children by name and fills the matching fields. A field whose element is missing or fails to
 * parse stays at its default, null or zero. LIQUIDID_NONE is the ID that LiquidSettings returns
 * when a material maps to no liquid.
 */
using Microsoft.Xna.Framework.Content;
using System.Xml;
using System.Globalization;

namespace GameLibrary
{
    public sealed class LiquidDef
    {
        /// <summary>
        /// This is the value LiquidSettings.MaterialIDToLiquidID returns for a material ID with no
        /// entry in its dictionary.
        /// </summary>
        public const string LIQUIDID_NONE = "LIQUIDID_NONE";

        public string LiquidID;
        public float Viscosity;
        public float Compression;
        public byte StaticAlpha;
        public string Description;
        public string SpriteID;
        public string LeftWallSpriteID;
        public string RightWallSpriteID;

        public LiquidDef()
        {
        }

        public static LiquidDef ParseXML(XmlNode xmlNode)
        {
            LiquidDef newLiquidDef = new LiquidDef();
            foreach (XmlNode xmlChild in xmlNode.ChildNodes)
            {
                switch (xmlChild.Name)
                {
                    case "LiquidID":
                        newLiquidDef.LiquidID = xmlChild.InnerText;
                        break;
                    case "Viscosity":
                        float viscosity;
                        // Floats parse with the invariant culture, so a value such as 0.5 reads
                        // the same on a machine whose locale uses a comma as the decimal
                        // separator. Text that fails to parse is ignored without error.
                        if (float.TryParse(xmlChild.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out viscosity))
                        {
                            newLiquidDef.Viscosity = viscosity;
                        }
                        break;
                    case "Compression":
                        float compression;
                        if (float.TryParse(xmlChild.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out compression))
                        {
                            newLiquidDef.Compression = compression;
                        }
                        break;
                    case "StaticAlpha":
                        byte alpha;
                        // byte.TryParse accepts only 0 to 255 and uses the current culture, so
                        // text such as 256 or -1 fails and leaves StaticAlpha unchanged.
                        if (byte.TryParse(xmlChild.InnerText, out alpha))
                        {
                            newLiquidDef.StaticAlpha = alpha;
                        }
                        break;
                    case "Description":
                        newLiquidDef.Description = xmlChild.InnerText;
                        break;
                    case "SpriteID":
                        newLiquidDef.SpriteID = xmlChild.InnerText;
                        break;
                    case "LeftWallSpriteID":
                        newLiquidDef.LeftWallSpriteID = xmlChild.InnerText;
                        break;
                    case "RightWallSpriteID":
                        newLiquidDef.RightWallSpriteID = xmlChild.InnerText;
                        break;
                    default:
                        break;
                }
            }
            return newLiquidDef;
        }
    }
}
