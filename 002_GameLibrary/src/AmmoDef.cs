/*
 * Holds one ammunition definition and builds it from an XML element by matching child elements by
 * name. The fields carry ContentSerializer attributes, so the XNA content pipeline can read the
 * same shape that ParseXML reads by hand. In ParseXML, each recognised child overwrites one scalar
 * field, and repeated Damage children collect into a list that becomes the DamageTypes array after
 * all children are seen. Children with unknown names, or whose text fails to parse, are skipped,
 * which leaves the field initialiser's value in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed partial class AmmoDef
    {
        public const string AMMOID_NONE = "AMMOID_NONE";

        public const float DEFAULT_WEAPON_SIZE = 1f;

        public string AmmoID;
        /// <summary>
        /// FlattenContent with CollectionItemName means each damage type is its own Damage element
        /// directly under the ammo element, with no wrapping list element. This is the same shape
        /// ParseXML reads.
        /// </summary>
        [ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "Damage")]
        public DamageType[] DamageTypes;
        [ContentSerializerAttribute(Optional = true)]
        public float Point = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float Edge = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float WeaponSize = AmmoDef.DEFAULT_WEAPON_SIZE;
        [ContentSerializerAttribute(Optional = true)]
        public float BluntModifier = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float VelocityModifier = 0f;
        
        public AmmoDef()
        {
        }

        public static AmmoDef ParseXML(XmlNode xmlNode)
        {
            AmmoDef AmmoDef = new AmmoDef();
            List<DamageType> damageTypes = new List<DamageType>();
            // Children are handled in document order, so when a scalar element appears twice the
            // last readable one wins. For example, Point 2 followed by Point 5 leaves Point at 5.
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (childNode.Name != null)
                {
                    switch (childNode.Name)
                    {
                        case "AmmoID":
                            AmmoDef.AmmoID = childNode.InnerText;
                            break;

                        case "WeaponSize":
                            float weaponSize;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weaponSize))
                                continue;
                            AmmoDef.WeaponSize = weaponSize;
                            break;

                        case "Damage":
                            DamageType damageType;
                            // Enum.TryParse is case-sensitive here and also accepts numeric text,
                            // which maps to that underlying value even if no member has it. Text
                            // that fails adds nothing to the list.
                            if (!Enum.TryParse<DamageType>(childNode.InnerText, out damageType))
                                continue;
                            damageTypes.Add(damageType);
                            break;

                        case "Point":
                            float point;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out point))
                                continue;
                            AmmoDef.Point = point;
                            break;

                        case "Edge":
                            float edge;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out edge))
                                continue;
                            AmmoDef.Edge = edge;
                            break;

                        case "BluntModifier":
                            float bluntModifier = 0;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out bluntModifier))
                                continue;
                            AmmoDef.BluntModifier = bluntModifier;
                            break;

                        case "VelocityModifier":
                            float velocityModifier;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out velocityModifier))
                                continue;
                            AmmoDef.VelocityModifier = velocityModifier;
                            break;
                            
                    }
                }
            }


            // Built even when no Damage child was seen, so after ParseXML DamageTypes is an empty
            // array rather than null.
            AmmoDef.DamageTypes = damageTypes.ToArray();

            return AmmoDef;
        }
    }
}
