/*
 * Turns XML nodes from data files into game values. SpriteDescArray builds one SpriteDesc per
 * child node, and StateSprite uses it for the Value child of a Key/Value pair; the string and
 * float dictionary readers follow the same Key/Value pattern. Vector2, Vector4 and Rectangle split
 * comma-separated text and report success through their return value. On failure they leave the
 * out value at zero or empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLibrary
{
    public sealed class ParseXMLHelper
    {
        public ParseXMLHelper() { }

        /// <summary>
        /// The array length is the node's full ChildNodes count, so every child node is passed to
        /// SpriteDesc.ParseXML in document order, including comment nodes if the loaded document
        /// kept them.
        /// </summary>
        public static SpriteDesc[] SpriteDescArray(XmlNode xmlNode)
        {
            SpriteDesc[] spritedescArray = new SpriteDesc[xmlNode.ChildNodes.Count];

            int spriteIdx = 0;

            foreach (XmlNode subXmlNode in xmlNode.ChildNodes)
            {
                spritedescArray[spriteIdx++] = SpriteDesc.ParseXML(subXmlNode);
            }

            return spritedescArray;
        }

        /// <summary>
        /// Reads one Key/Value entry. A later Key or Value child overwrites an earlier one, and
        /// children with other names are ignored. The pair is added only when both were found, and
        /// Dictionary.Add raises an ArgumentException if the state key is already present.
        /// </summary>
        public static void StateSprite(XmlNode xmlNode, Dictionary<string, SpriteDesc[]> stateSprites)
        {
            string state = null;
            SpriteDesc[] sprites = null;

            foreach (XmlNode subXmlNode in xmlNode.ChildNodes)
            {
                switch (subXmlNode.Name)
                {
                    case "Key":
                        state = subXmlNode.InnerText;
                        break;

                    case "Value":
                        sprites = ParseXMLHelper.SpriteDescArray(subXmlNode);
                        break;
                }
            }

            if (state != null && sprites != null)
            {
                stateSprites.Add(state, sprites);
            }
        }

        /// <summary>
        /// Follows the same Key/Value rules as StateSprite, with both sides kept as the raw inner
        /// text of their elements.
        /// </summary>
        public static void StringStringDictionary(XmlNode xmlNode, Dictionary<string, string> stringStringDict)
        {
            string lhs = null;
            string rhs = null;

            foreach (XmlNode subXmlNode in xmlNode.ChildNodes)
            {
                switch (subXmlNode.Name)
                {
                    case "Key":
                        lhs = subXmlNode.InnerText;
                        break;

                    case "Value":
                        rhs = subXmlNode.InnerText;
                        break;
                }
            }

            if (lhs != null && rhs != null)
            {
                stringStringDict.Add(lhs, rhs);
            }
        }

        public static void StringFloatDictionary(XmlNode xmlNode, Dictionary<string, float> stringFloatDict)
        {
            string key = null;
            // NaN marks that no number has been parsed yet. A Value that fails to parse leaves it
            // unchanged, and a Value whose text parses to NaN is dropped the same way.
            float value = float.NaN;

            foreach (XmlNode subXmlNode in xmlNode.ChildNodes)
            {
                switch (subXmlNode.Name)
                {
                    case "Key":
                        key = subXmlNode.InnerText;
                        break;

                    case "Value":
                        float result;
                        // With the invariant culture, "0.5" reads as one half whatever the
                        // machine's locale is.
                        if (float.TryParse(subXmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                        {
                            value = result;
                        }
                        break;
                }
            }

            if (key != null && !float.IsNaN(value))
            {
                stringFloatDict.Add(key, value);
            }
        }

        public static bool Vector4(XmlNode xmlNode, out Vector4 vector4)
        {
            // Inside this class the simple name Vector4 resolves to this method, so the type is
            // fully qualified here. This Zero default is what callers see whenever false is
            // returned.
            vector4 = Microsoft.Xna.Framework.Vector4.Zero;

            // The text "1.5, 2, 0, 1" splits into four parts, and NumberStyles.Float accepts the
            // spaces around each one, giving (1.5, 2, 0, 1). Three or five parts fail at the
            // length check.
            string[] values = xmlNode.InnerText.Split(new char[] { ',' });

            if (values.Length != 4)
            {
                return false;
            }

            float x;
            // Every component must parse, and the first failure falls through to the final return
            // false.
            if (float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                float y;
                if (float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    float z;
                    if (float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                    {
                        float w;
                        if (float.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out w))
                        {
                            vector4 = new Vector4(x, y, z, w);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool Vector2(XmlNode xmlNode, out Vector2 vector2)
        {
            vector2 = Microsoft.Xna.Framework.Vector2.Zero;

            // Exactly two comma parts are needed, so "3,4" yields (3, 4), while "3" or "3,4,5"
            // returns false.
            string[] values = xmlNode.InnerText.Split(new char[] { ',' });

            if (values.Length != 2)
            {
                return false;
            }

            float x;
            if (float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                float y;
                if (float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    vector2 = new Vector2(x, y);
                    return true;
                }
            }

            return false;
        }

        public static bool Rectangle(XmlNode xmlNode, out Rectangle rect)
        {
            rect = Microsoft.Xna.Framework.Rectangle.Empty;

            // Parts are read as x, y, width and height, so "0,0,32,16" gives a 32 by 16 rectangle
            // at the origin. A decimal part such as "1.5" fails integer parsing and returns false.
            string[] values = xmlNode.InnerText.Split(new char[] { ',' });

            if (values.Length != 4)
            {
                return false;
            }

            int x;
            // Unlike the float readers, these integers are parsed with the default integer style
            // and the current culture.
            if (int.TryParse(values[0], out x))
            {
                int y;
                if (int.TryParse(values[1], out y))
                {
                    int w;
                    if (int.TryParse(values[2], out w))
                    {
                        int h;
                        if (int.TryParse(values[3], out h))
                        {
                            rect = new Rectangle(x, y, w, h);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
