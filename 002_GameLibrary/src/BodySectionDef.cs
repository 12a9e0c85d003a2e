/*
 * Describes a body as a tree of sections and how each section is drawn, loadable either through
 * content-serializer attributes or by a hand walk over XmlNode children. BodySectionDef.ParseXML
 * fills the scalar fields, passes "Tile" to BodySectionTilesDef.ParseXML and recurses on each
 * "ConnectsTo" child, building the tree top-down. RecursivePartsQuantity later walks that tree
 * bottom-up to count template parts, doubling at each symmetrical section. Tile data gathers
 * decoration lists per sex and leaves a list null when none of that kind is given.
 */
using System;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace GameLibrary
{
    /// <summary>
    /// Drawing data for one section: base tiles, optional male, female and neuter decoration lists,
    /// a draw order and a 2D offset.
    /// </summary>
    public sealed class BodySectionTilesDef
    {
        public BodySectionTileDef BodyTiles;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "MaleDecoration")]
        public List<BodySectionTileDef> MaleDecorations;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "FemaleDecoration")]
        public List<BodySectionTileDef> FemaleDecorations;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "NeuterDecoration")]
        public List<BodySectionTileDef> NeuterDecorations;
        public float DrawOrder;
        public Vector2 Offset;

        public BodySectionTilesDef()
        {

        }

        /// <summary>
        /// Decorations are first gathered into local lists. DrawOrder stays 0 and Offset stays the
        /// zero vector when their elements are missing.
        /// </summary>
        public static BodySectionTilesDef ParseXML(XmlNode xmlNode)
        {
            var def = new BodySectionTilesDef();
            List<BodySectionTileDef> maleTiles = new List<BodySectionTileDef>();
            List<BodySectionTileDef> femaleTiles = new List<BodySectionTileDef>();
            List<BodySectionTileDef> neuterTiles = new List<BodySectionTileDef>();

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "BodyTiles":
                        def.BodyTiles = BodySectionTileDef.ParseXML(childNode);
                        break;
                    case "MaleDecoration":
                        maleTiles.Add(BodySectionTileDef.ParseXML(childNode));
                        break;
                    case "FemaleDecoration":
                        femaleTiles.Add(BodySectionTileDef.ParseXML(childNode));
                        break;
                    case "NeuterDecoration":
                        neuterTiles.Add(BodySectionTileDef.ParseXML(childNode));
                        break;
                    case "DrawOrder":
                        float drawOrder;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out drawOrder))
                        {
                            def.DrawOrder = drawOrder;
                        }
                        break;
                    case "Offset":
                        // The out parameter writes the parsed value straight into def.Offset,
                        // replacing any earlier Offset.
                        ParseXMLHelper.Vector2(childNode, out def.Offset);
                        break;
                    default:
                        break;
                }
            }
            // Each decoration list is assigned only when it is nonempty. A section with no
            // FemaleDecoration elements, for example, ends with FemaleDecorations null rather than
            // an empty list, so readers must check for null.
            if (maleTiles.Count > 0)
            {
                def.MaleDecorations = maleTiles;
            }
            if (femaleTiles.Count > 0)
            {
                def.FemaleDecorations = femaleTiles;
            }
            if (neuterTiles.Count > 0)
            {
                def.NeuterDecorations = neuterTiles;
            }
            return def;
        }
    }

    /// <summary>
    /// One node of the body tree, linking to a body part by ID, with its combat weights, equipment
    /// slot, drawing data and connected child sections.
    /// </summary>
    public sealed class BodySectionDef
    {
        public string Name;
        public string BodyPartID;
        public string MaterialID;
        [ContentSerializer(Optional = true)]
        public int TemplateMaterialIndex;
        /// <summary>
        /// Because the type is unsigned, a negative count cannot be stored: uint.TryParse rejects
        /// "-1" and the field keeps 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public uint TemplatePartsQuantity;
        /// <summary>
        /// Unlike BodyPartDef, there is no default of 1 here, so ToHitWeight is 0 when the element
        /// is absent.
        /// </summary>
        public float ToHitWeight;
        [ContentSerializer(Optional = true)]
        public bool Limb;
        [ContentSerializer(Optional = true)]
        public bool Connection;
        [ContentSerializer(Optional = true)]
        public bool Symmetrical;
        [ContentSerializer(Optional = true)]
        public EquipmentType EquipType;
        [ContentSerializer(Optional = true)]
        public bool Hand;
        [ContentSerializer(Optional = true)]
        public BodySectionTilesDef Tile;
        /// <summary>
        /// RecursivePartsQuantity walks this list, so it must be non-null there. ParseXML always
        /// sets it, while the constructor alone leaves it null.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "ConnectsTo")]
        public List<BodySectionDef> ConnectedSections;

        public BodySectionDef()
        {
            // These constructor values are the defaults for any field whose element is missing or
            // fails to parse.
            this.TemplateMaterialIndex = -1;
            this.Limb = false;
            this.EquipType = EquipmentType.None;
        }

        /// <summary>
        /// Builds this section together with its whole connected subtree, one recursive call per
        /// ConnectsTo child.
        /// </summary>
        public static BodySectionDef ParseXML(XmlNode xmlNode)
        {
            var def = new BodySectionDef();
            def.ConnectedSections = new List<BodySectionDef>();

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Name":
                        def.Name = childNode.InnerText;
                        break;
                    case "BodyPartID":
                        def.BodyPartID = childNode.InnerText;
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
                    case "TemplatePartsQuantity":
                        uint templatePartsQuantity;
                        if (uint.TryParse(childNode.InnerText, out templatePartsQuantity))
                        {
                            def.TemplatePartsQuantity = templatePartsQuantity;
                        }
                        break;
                    case "ToHitWeight":
                        float toHitWeight;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out toHitWeight))
                        {
                            def.ToHitWeight = toHitWeight;
                        }
                        break;
                    case "Limb":
                        bool limb;
                        if (bool.TryParse(childNode.InnerText, out limb))
                        {
                            def.Limb = limb;
                        }
                        break;
                    case "Connection":
                        bool connection;
                        if (bool.TryParse(childNode.InnerText, out connection))
                        {
                            def.Connection = connection;
                        }
                        break;
                    case "Symmetrical":
                        bool symmetrical;
                        if (bool.TryParse(childNode.InnerText, out symmetrical))
                        {
                            def.Symmetrical = symmetrical;
                        }
                        break;
                    case "EquipType":
                        EquipmentType equipType;
                        // Enum.TryParse is case-sensitive and also takes numeric strings; a failed
                        // parse keeps EquipmentType.None.
                        if (Enum.TryParse<EquipmentType>(childNode.InnerText, out equipType))
                        {
                            def.EquipType = equipType;
                        }
                        break;
                    case "Hand":
                        bool hand;
                        if (bool.TryParse(childNode.InnerText, out hand))
                        {
                            def.Hand = hand;
                        }
                        break;
                    case "Tile":
                        // A later Tile element replaces an earlier one.
                        def.Tile = BodySectionTilesDef.ParseXML(childNode);
                        break;
                    case "ConnectsTo":
                        // Child sections are kept in document order.
                        def.ConnectedSections.Add(ParseXML(childNode));
                        break;
                    default:
                        break;
                }
            }

            return def;
        }

        /// <summary>
        /// Adds this section's TemplatePartsQuantity to the totals of all its connected subtrees,
        /// then doubles the sum if this section is symmetrical. The doubling therefore covers the
        /// whole subtree and compounds with symmetrical descendants. Example: a symmetrical section
        /// with 1 that connects to a plain child with 2 and a symmetrical child with 1 gives 1 + 2
        /// + 2 = 5, doubled to 10. In an unchecked context, sums past uint.MaxValue wrap around.
        /// </summary>
        public uint RecursivePartsQuantity()
        {
            uint total = this.TemplatePartsQuantity;
            foreach (var section in this.ConnectedSections)
            {
                total += section.RecursivePartsQuantity();
            }
            if(this.Symmetrical)
            {
                total *= 2;
            }
            return total;
        }
    }
}
