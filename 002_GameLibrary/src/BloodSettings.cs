/*
 * Holds blood-effect settings read from an XML file. ParseXML builds an instance with fresh sprite
 * lists, and AddBloodSettings appends a second instance's sprites onto one already loaded. The
 * ContentSerializer attributes shape these same fields when the type goes through the content
 * pipeline instead.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class BloodSettings
    {
        // Properties
        public Vector4 Color;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "WeightedBigBloodSpriteID")]
        public List<WeightedSprite> BigBloodSpriteIDs;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "WeightedLittleBloodSpriteID")]
        public List<WeightedSprite> LittleBloodSpriteIDs;

        public Vector2 Duration;

        /// <summary>
        /// Appends the other instance's big and little sprite entries in order and keeps any
        /// duplicates. The other instance's Color and Duration are ignored. Both instances need
        /// non-null lists, which ParseXML always creates.
        /// </summary>
        public void AddBloodSettings(BloodSettings bloodSettings)
        {
            this.BigBloodSpriteIDs.AddRange(bloodSettings.BigBloodSpriteIDs);
            this.LittleBloodSpriteIDs.AddRange(bloodSettings.LittleBloodSpriteIDs);
        }

        public static BloodSettings ParseXML(string path)
        {
            BloodSettings data = new BloodSettings();

            data.BigBloodSpriteIDs = new List<WeightedSprite>();
            data.LittleBloodSpriteIDs = new List<WeightedSprite>();

            XmlDocument xdoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xdoc.XmlResolver = null;
            xdoc.Load(path);

            foreach (XmlNode current in xdoc.DocumentElement.ChildNodes)
            {
                switch (current.Name)
                {
                    case "Color":
                        Vector4 color4;
                        // A Color element that does not parse is skipped, so Color stays at the
                        // zero vector or at an earlier valid value. A later valid Color element
                        // overrides an earlier one.
                        if (!ParseXMLHelper.Vector4(current, out color4))
                            continue;
                        data.Color = color4;
                        break;
                    case "BigBloodSprite":
                        data.BigBloodSpriteIDs.Add(WeightedSprite.ParseXML(current));
                        break;
                    case "LittleBloodSprite":
                        data.LittleBloodSpriteIDs.Add(WeightedSprite.ParseXML(current));
                        break;
                    case "Duration":
                        Vector2 minMax;
                        if (ParseXMLHelper.Vector2(current, out minMax))
                            data.Duration = minMax;
                        break;
                }
            }

            return data;
        }
    }
}
