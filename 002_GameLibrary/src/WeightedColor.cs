/*
 * Reads one color with a selection weight from XML. It starts from no tint and weight 1, so either
 * element may be omitted.
 */
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class WeightedColor
    {
        // Properties
        [ContentSerializer(Optional = true)]
        public Vector4 Color = SpriteDef.NoTintVector;

        [ContentSerializer(Optional = true)]
        public float Weight = 1.0f;

        public static WeightedColor ParseXML(XmlNode xmlNode)
        {
            WeightedColor data = new WeightedColor();

            foreach (XmlNode current in xmlNode)
            {
                switch (current.Name)
                {
                    case "Color":
                        // Color is written through the out argument whenever this element is
                        // present; the helper's return value is not checked.
                        ParseXMLHelper.Vector4(current, out data.Color);
                        break;
                    case "Weight":
                        float value;
                        // With the invariant culture, "0.25" parses on every locale. Text that
                        // does not parse keeps the previous weight.
                        if (float.TryParse(current.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            data.Weight = value;
                        break;
                }
            }

            return data;
        }
    }
}
