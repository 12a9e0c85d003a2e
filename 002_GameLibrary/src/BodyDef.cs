using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// Stores the body of an object, including the section tile details
    /// for each of the sections on the object, making up the entire body
    /// of the object where objects can be composed of multiple bodies.
    /// </summary>
    public sealed class BodyDef
    {
        /// <summary>
        /// The unique ID of this BodyDef.
        /// </summary>
        public string ID;

        /// <summary>
        /// The sprite ID to use to lookup the tile details.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string BaseSprite = "SPRITE_METASET_BODIES_BODY";

        /// <summary>
        /// Controls if the equipment can be shown on the body.
        /// Useful for cases where you don't want the equipment to show
        /// such as with pets and other corpses.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool ShowEquipment;

        /// <summary>
        /// The angles that a corpse can be shown at.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<float> CorpseAngles = new List<float>() { 0.0f, 90.0f };

        /// <summary>
        /// The body section being defined as the root body section.
        /// </summary>
        public BodySectionDef MainBody;

        /// <summary>
        /// Equipment types in addition to the parent object.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "AdditionalEquipmentSlot")]
        public List<EquipmentType> AdditionalEquipmentSlots = new List<EquipmentType>();

        /// <summary>
        /// Items that can be harvested from this body.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "FarmedItem")]
        public List<FarmedAnimalItemDef> FarmedItems = new List<FarmedAnimalItemDef>();

        /// <summary>
        /// Parses BodyDef from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">The root XmlNode of the BodyDef.</param>
        public static BodyDef ParseXML(XmlNode xmlNode)
        {
            BodyDef def = new BodyDef();
            // Replaces the field-initializer lists so each parse starts from fresh, empty lists.
            def.AdditionalEquipmentSlots = new List<EquipmentType>();
            def.FarmedItems = new List<FarmedAnimalItemDef>();
            List<float> corpseAngles = new List<float>();

            foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
            {
                switch (childXmlNode.Name)
                {
                    case "ID":
                        def.ID = childXmlNode.InnerText;
                        break;
                    case "ShowEquipment":
                        bool show;
                        if (!bool.TryParse(childXmlNode.InnerText, out show)) continue;
                        def.ShowEquipment = show;
                        break;
                    case "BaseSprite":
                        def.BaseSprite = childXmlNode.InnerText;
                        break;
                    case "CorpseAngles":
                        // CorpseAngles is one comma-separated element, e.g. "0, 90, 180" gives 0,
                        // 90 and 180. Entries that do not parse are dropped one at a time. Angles
                        // from repeated CorpseAngles elements add up in one list.
                        string[] degrees = childXmlNode.InnerText.Split(',');

                        foreach (string degree in degrees)
                        {
                            float angle;
                            if (!float.TryParse(degree.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out angle)) continue;
                            corpseAngles.Add(angle);
                        }
                        break;
                    case "AdditionalEquipmentSlot":
                        EquipmentType type;
                        if (!Enum.TryParse(childXmlNode.InnerText, out type)) continue;
                        def.AdditionalEquipmentSlots.Add(type);
                        break;
                    case "FarmedItem":
                        def.FarmedItems.Add(FarmedAnimalItemDef.ParseXML(childXmlNode));
                        break;
                    case "MainBody":
                        def.MainBody = BodySectionDef.ParseXML(childXmlNode);
                        break;
                }
            }

            // The default angles 0 and 90 are replaced only if at least one angle parsed, so an
            // empty or fully invalid list keeps the default.
            if(corpseAngles.Count > 0)
                def.CorpseAngles = corpseAngles;

            return def;
        }
    }
}
