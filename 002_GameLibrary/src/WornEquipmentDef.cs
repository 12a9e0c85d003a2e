/*
 * Describes what a worn equipment item smelts into and how much, built by ParseXML from one XML
 * node or loaded by the content serializer.
 */
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace GameLibrary
{
    public sealed class WornEquipmentDef
    {
        public string ItemID;
        public uint SmeltAmount;
        /// <summary>
        /// SmeltIntoItemID keeps this initializer value when its element is absent, while
        /// SmeltAmount has no initializer and stays 0.
        /// </summary>
        [ContentSerializer(Optional=true)]
        public string SmeltIntoItemID = "MetalCopperBar";

        public WornEquipmentDef()
        {
        }

        public static WornEquipmentDef ParseXML(XmlNode xmlNode)
        {
            WornEquipmentDef newEquipmentDef = new WornEquipmentDef();
            foreach (XmlNode xmlChild in xmlNode.ChildNodes)
            {
                switch (xmlChild.Name)
                {
                    case "ItemID":
                        newEquipmentDef.ItemID = xmlChild.InnerText;
                        break;
                    case "SmeltIntoItemID":
                        newEquipmentDef.SmeltIntoItemID = xmlChild.InnerText;
                        break;
                    case "SmeltAmount":
                        uint smeltAmount;
                        // uint.TryParse rejects negative and non-numeric text and leaves
                        // SmeltAmount unchanged, so a bad value gives 0 rather than an error.
                        if (uint.TryParse(xmlChild.InnerText, out smeltAmount))
                        {
                            newEquipmentDef.SmeltAmount = smeltAmount;
                        }
                        break;
                    default:
                        break;
                }
            }
            return newEquipmentDef;
        }
    }
}
