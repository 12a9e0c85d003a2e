using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLibrary
{
    /// <summary>
    /// Stores information about an item that can be harvested from an animal
    /// that is farmed, including the seasons it is available and how often it can be harvested.
    /// </summary>
    public sealed class FarmedAnimalItemDef
    {
        #region Public Variables

        /// <summary>
        /// The transfered item ID.
        /// </summary>
        public string ItemID;

        /// <summary>
        /// The transfered materials ID for the item.
        /// </summary>
        public string MaterialID;
        /// <summary>
        /// Quantity of items transfered per harvest.
        /// </summary>
        public int Quantity;

        /// <summary>
        /// Minimum regrow rate in seconds. Computes a random
        /// time between RegrowMin and RegrowMax
        /// </summary>
        public float RegrowRateMin;
        /// <summary>
        /// Maximum regrow rate in seconds.
        /// </summary>
        public float RegrowRateMax;

        /// <summary>
        /// Genders that this can be harvested from.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Gender")]
        public GenderType[] Genders;

        #endregion

        /// <summary>
        /// Parses a farmed animal item definition from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">The root XmlNode of the farmed animal item definition.</param>
        public static FarmedAnimalItemDef ParseXML(XmlNode xmlNode)
        {
            FarmedAnimalItemDef def = new FarmedAnimalItemDef();

            //The genders the items can be found on
            List<GenderType> gendersFound = new List<GenderType>();

            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                switch (childXmlNode.Name)
                {
                    case "ItemID":
                        def.ItemID = childXmlNode.InnerText;
                        break;
                    case "MaterialID":
                        def.MaterialID = childXmlNode.InnerText;
                        break;
                    case "Quantity":
                        int amount;
                        // Text that does not parse skips the element, so the field keeps its
                        // earlier value, or zero if nothing was set before.
                        if (!int.TryParse(childXmlNode.InnerText, out amount)) continue;
                        def.Quantity = amount;
                        break;
                    case "RegrowRateMin":
                        float rmin;
                        if (!float.TryParse(childXmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out rmin)) continue;
                        def.RegrowRateMin = rmin;
                        break;
                    case "RegrowRateMax":
                        float rmax;
                        if (!float.TryParse(childXmlNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out rmax)) continue;
                        def.RegrowRateMax = rmax;
                        break;
                    case "Gender":
                        GenderType gender;
                        // Enum.TryParse accepts member names and numeric text, and is case
                        // sensitive here. Each valid Gender element is added, so duplicates are
                        // kept.
                        if (!Enum.TryParse(childXmlNode.InnerText, out gender)) continue;
                        gendersFound.Add(gender);
                        break;

                }
            }

            // Always set to an array, which is empty when no valid Gender element was found, never
            // null.
            def.Genders = gendersFound.ToArray();

            return def;
        }
    }
}
