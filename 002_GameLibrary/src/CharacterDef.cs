/*
 * Reads gender and character-attribute definitions from XML nodes that a caller passes in. Each
 * ParseXML walks the node's direct children, matches elements by name and stores each value that
 * parses. Unknown elements and failed parses leave the field unchanged. A repeated element
 * overrides an earlier one when it parses.
 */
using System;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class GenderDef
    {
        // Properties
        public GenderType Gender;
        public string Name;
        public float RandomWeight;

        public static GenderDef ParseXML(XmlNode xmlNode)
        {
            GenderDef data = new GenderDef();

            // Missing elements leave Gender at its default enum value, Name null and RandomWeight
            // at 0.
            foreach (XmlNode current in xmlNode.ChildNodes)
            {
                switch (current.Name)
                {
                    case "Type":
                        GenderType gender;
                        if (!Enum.TryParse<GenderType>(current.InnerText, out gender))
                            continue;
                        data.Gender = gender;
                        break;
                    case "Name":
                        data.Name = current.InnerText;
                        break;
                    case "RandomWeight":
                        float randomWeight;
                        // Because of the invariant culture, "0.5" parses the same on every system
                        // locale. Text with a comma decimal such as "0,5" fails and is skipped.
                        if (float.TryParse(current.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out randomWeight))
                            data.RandomWeight = randomWeight;
                        break;
                }
            }

            return data;
        }

    }

    public sealed class AttributeDef
    {
        /// <summary>
        /// Save versions from which the build jobs store their IDs as strings: the workshop ID
        /// with the item IDs' switch to string keys (23), then the door's and the well's
        /// construction IDs.
        /// </summary>
        public const uint WorkshopIDSaveVersion = 23;
        public const uint DoorConstructionIDSaveVersion = 30;
        public const uint WellAndStoneWellConstructionIDSaveVersion = 31;

        // Properties
        public CharacterAttributeType Attribute;
        public int Min;
        public int Max;
        public int Mean;

        /// <summary>
        /// Reads an attribute's range. Min, Max and Mean are stored as given, with no check that
        /// Min &lt;= Mean &lt;= Max, and any of them that is missing stays 0.
        /// </summary>
        public static AttributeDef ParseXML(XmlNode xmlNode)
        {
            AttributeDef data = new AttributeDef();

            foreach(XmlNode current in xmlNode.ChildNodes)
            {
                switch (current.Name)
                {
                    case "Attribute":
                        CharacterAttributeType attribute;
                        // Enum.TryParse is case-sensitive here and also accepts numeric text.
                        if (!Enum.TryParse<CharacterAttributeType>(current.InnerText, out attribute))
                            continue;
                        data.Attribute = attribute;
                        break;
                    case "Min":
                        int min;
                        // int.TryParse uses the current culture and integer style, so "3" parses
                        // but "3.0" is skipped.
                        if (!int.TryParse(current.InnerText, out min))
                            continue;
                        data.Min = min;
                        break;
                    case "Max":
                        int max;
                        if (!int.TryParse(current.InnerText, out max))
                            continue;
                        data.Max = max;
                        break;
                    case "Mean":
                        int mean;
                        if (int.TryParse(current.InnerText, out mean))
                            data.Mean = mean;
                        break;
                }
            }

            return data;
        }

    }
}
