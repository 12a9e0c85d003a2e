/*
 * Holds body-part and natural-weapon data that can be loaded two ways: through the content
 * pipeline's serializer, which uses the field attributes to mark optional fields and flattened
 * lists, or by hand-walking an XmlNode's children. Each ParseXML starts from a fresh object that
 * already holds the field defaults. It then overwrites only the fields whose child element is
 * present and whose text parses, so unknown elements and bad values silently leave defaults in
 * place. BodyPartDef nests recursively through "Contains" children and passes each "NaturalWeapon"
 * child to NaturalWeaponDef.ParseXML, which in turn passes "WeaponDef" on. NaturalWeaponDef also
 * keeps two shared, prebuilt weapons that its static constructor creates once.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using Microsoft.Xna.Framework;

namespace GameLibrary
{
    public sealed class BodyPartDef
    {
        /// <summary>
        /// Sentinel ID value; the constant's name and its text are identical.
        /// </summary>
        public const string BODYPARTID_NONE = "BODYPARTID_NONE";
        [ContentSerializer(Optional = true)]
        public string ID;
        public string Name;
        public string MaterialID;
        /// <summary>
        /// -1 stays in place whenever the element is absent or its text is not an integer, on
        /// either loading path.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int TemplateMaterialIndex = -1;
        [ContentSerializer(Optional = true)]
        public BodyFunction BodyFunction;
        [ContentSerializer(Optional = true)]
        public BodyPartProperty BodyProperties;
        /// <summary>
        /// These initializers run for every new instance, including the one ParseXML creates, so
        /// Thickness 10 and ToHitWeight 1 are the values whenever the element is missing or
        /// unparsable.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Thickness = 10;
        [ContentSerializer(Optional = true)]
        public float ToHitWeight = 1;
        [ContentSerializer(Optional = true)]
        public bool Symmetrical;
        [ContentSerializer(Optional = true)]
        public NaturalWeaponDef NaturalWeapon;
        /// <summary>
        /// "ITEM_NONE" with quantity 0 is the default when no harvest is defined.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string HarvestedItem = "ITEM_NONE";
        [ContentSerializer(Optional = true)]
        public int HarvestedQuantity = 0;
        /// <summary>
        /// FlattenContent with item name "Contains" makes each nested part a repeated Contains
        /// element directly under its parent, which is the same element name ParseXML recurses on.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Contains")]
        public List<BodyPartDef> ContainedParts = new List<BodyPartDef>();

        public BodyPartDef()
        {

        }

        /// <summary>
        /// Element names are matched exactly and case-sensitively. When a scalar element repeats,
        /// its last parsable value wins, and a value that fails to parse keeps the earlier value or
        /// the default.
        /// </summary>
        public static BodyPartDef ParseXML(XmlNode xmlNode)
        {
            var def = new BodyPartDef();
            def.ContainedParts = new List<BodyPartDef>();

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "ID":
                        def.ID = childNode.InnerText;
                        break;
                    case "Name":
                        def.Name = childNode.InnerText;
                        break;
                    case "MaterialID":
                        def.MaterialID = childNode.InnerText;
                        break;
                    case "TemplateMaterialIndex":
                        int templateMaterialIndex;
                        if (int.TryParse(childNode.InnerText, out templateMaterialIndex))
                        {
                            def.TemplateMaterialIndex = templateMaterialIndex;
                        }
                        break;
                    case "BodyFunction":
                        BodyFunction bodyFunction;
                        // Enum.TryParse is case-sensitive here and also accepts numeric strings,
                        // so a number with no named member still parses and is stored.
                        if (Enum.TryParse<BodyFunction>(childNode.InnerText, out bodyFunction))
                        {
                            def.BodyFunction = bodyFunction;
                        }
                        break;
                    case "BodyProperties":
                        // Flag names are separated by '|', for example "A | B" splits into "A "
                        // and " B", and each piece is trimmed before parsing. Pieces that fail to
                        // parse are dropped. Because matches are OR-ed in, several BodyProperties
                        // elements add together rather than replace each other.
                        var properties = childNode.InnerText.Split('|');
                        foreach (var property in properties)
                        {
                            BodyPartProperty bodyProperty;
                            if (Enum.TryParse<BodyPartProperty>(property.Trim(), out bodyProperty))
                            {
                                def.BodyProperties |= bodyProperty;
                            }
                        }
                        break;
                    case "Thickness":
                        float thickness;
                        // With the invariant culture, "1.5" reads the same under any machine
                        // locale; NumberStyles.Float allows an exponent and surrounding whitespace
                        // but rejects thousands separators.
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out thickness))
                        {
                            def.Thickness = thickness;
                        }
                        break;
                    case "ToHitWeight":
                        float toHit;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out toHit))
                        {
                            def.ToHitWeight = toHit;
                        }
                        break;
                    case "HarvestedItem":
                        def.HarvestedItem = childNode.InnerText;
                        break;
                    case "HarvestedQuantity":
                        int harvestedQuantity;
                        if (int.TryParse(childNode.InnerText, out harvestedQuantity))
                        {
                            def.HarvestedQuantity = harvestedQuantity;
                        }
                        break;
                    case "Symmetrical":
                        bool hasSymmetricalParts;
                        // bool.TryParse accepts "true" or "false" in any letter case, so "1" or
                        // "yes" fail and leave the flag false.
                        if(bool.TryParse(childNode.InnerText, out hasSymmetricalParts))
                        {
                            def.Symmetrical = hasSymmetricalParts;
                        }
                        break;
                    case "Contains":
                        // Each Contains element is a full part definition, so the tree's depth
                        // follows the XML nesting and stops at parts that have no Contains
                        // children.
                        def.ContainedParts.Add(ParseXML(childNode));
                        break;
                    case "NaturalWeapon":
                        // A later NaturalWeapon element replaces an earlier one.
                        def.NaturalWeapon = NaturalWeaponDef.ParseXML(childNode);
                        break;
                    default:
                        break;
                }
            }

            return def;
        }
    }


    /// <summary>
    /// A part's built-in weapon: its material, its size and the attack and defend moves it
    /// provides.
    /// </summary>
    public sealed class NaturalWeaponDef
    {
        public string Name;
        public string MaterialID;
        [ContentSerializer(Optional = true)]
        public int TemplateMaterialIndex = -1;
        public float Size;
        public WeaponDef WeaponDef;

        /// <summary>
        /// Shared singletons, so every user gets the same object and a change to one of its fields
        /// is seen by all users.
        /// </summary>
        public static NaturalWeaponDef GroundWeapon;
        public static NaturalWeaponDef LavaWeapon;

        /// <summary>
        /// Runs once, before the type is first used. Both weapons use MATERIAL_NONE, one blunt
        /// attack and empty targeted-attack and defend arrays, so these lists are empty rather than
        /// null. They differ in Size (10 versus 5) and in that only LavaWeapon sets its attack to
        /// HandToHand; GroundWeapon keeps AttackDef's default attack type.
        /// </summary>
        static NaturalWeaponDef()
        {
            GroundWeapon = new NaturalWeaponDef()
            {
                MaterialID = "MATERIAL_NONE",
                Size = 10,
                WeaponDef = new WeaponDef()
                {
                    AttackMoves = new AttackDef[1] 
                    { 
                        new AttackDef() {DamageTypes = new DamageType[1] { DamageType.Blunt}}
                    },
                    TargetedAttackMoves = new TargetedAttackDef[0],
                    DefendMoves = new DefendDef[0]
                }
            };

            LavaWeapon = new NaturalWeaponDef()
            {
                MaterialID = "MATERIAL_NONE",
                Size = 5,
                WeaponDef = new WeaponDef()
                {
                    AttackMoves = new AttackDef[1]
                    { 
                        new AttackDef() { AttackType = GameLibrary.AttackType.HandToHand, DamageTypes = new DamageType[1] { DamageType.Blunt}}
                    },
                    TargetedAttackMoves = new TargetedAttackDef[0],
                    DefendMoves = new DefendDef[0]
                }
            };
        }

        public NaturalWeaponDef()
        {

        }

        /// <summary>
        /// Follows the same pattern as BodyPartDef.ParseXML. With no initializers, Size stays 0 and
        /// WeaponDef stays null when their elements are absent, while TemplateMaterialIndex
        /// defaults to -1.
        /// </summary>
        public static NaturalWeaponDef ParseXML(XmlNode xmlNode)
        {
            var def = new NaturalWeaponDef();

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Name":
                        def.Name = childNode.InnerText;
                        break;
                    case "MaterialID":
                        def.MaterialID = childNode.InnerText;
                        break;
                    case "TemplateMaterialIndex":
                        int templateMaterialIndex;
                        if (int.TryParse(childNode.InnerText, out templateMaterialIndex))
                        {
                            def.TemplateMaterialIndex = templateMaterialIndex;
                        }
                        break;
                    case "Size":
                        float size;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                        {
                            def.Size = size;
                        }
                        break;
                    case "WeaponDef":
                        def.WeaponDef = WeaponDef.ParseXML(childNode);
                        break;
                    default:
                        break;
                }
            }

            return def;
        }
    }
}
