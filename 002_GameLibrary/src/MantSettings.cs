/*
 * Holds a list of desirable item IDs, filled either by the XNA content serializer, which reads one
 * DesirableItemID element per entry, or by ParseXML from an XML file. AddMantSettings merges a
 * second instance into this one, skipping IDs already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed class MantSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "DesirableItemID")]
        public List<string> DesirableItemIDs;

        /// <summary>
        /// Appends each ID from the other instance that this list lacks, keeping first-seen order;
        /// both lists must be non-null. Merging {a, b} into {b, c} yields {b, c, a}.
        /// </summary>
        public void AddMantSettings(MantSettings newMantSettings)
        {
            foreach (var itemID in newMantSettings.DesirableItemIDs)
            {
                if (!DesirableItemIDs.Contains(itemID))
                {
                    DesirableItemIDs.Add(itemID);
                }
            }
        }

        /// <summary>
        /// Unlike the serializer attribute, this looks for direct children of the root named
        /// DesirableItemIDs and takes each one's whole inner text as one ID; other elements are
        /// ignored.
        /// </summary>
        public static MantSettings ParseXML(string path)
        {
            var settings = new MantSettings();
            settings.DesirableItemIDs = new List<string>();

            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "DesirableItemIDs":
                        settings.DesirableItemIDs.Add(node.InnerText);
                        break;

                    default:
                        break;
                }
            }

            return settings;
        }
    }
}
