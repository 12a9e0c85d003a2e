/*
 * Holds the definitions of workshops and the items they can craft, loaded from XML content and
 * read from or written to binary streams. WorkshopDef.ParseXML walks a workshop element and hands
 * each Tile and CraftableItem child to WorkshopTile.ParseXML and CraftableItem.ParseXML,
 * collecting the results into arrays. CraftableItem has one writer, Serialize, and a family of
 * Construct readers: Construct reads the fields in the order Serialize writes them, while the
 * older readers decode some fields as enum integers turned into their names and pass components to
 * the matching older ItemComponent reader. Copy rebuilds one item from another with fresh arrays
 * and fresh component objects.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// One item a workshop can produce, with the skill, attributes and level it needs and the
    /// components it consumes.
    /// </summary>
    public sealed class CraftableItem
    {
        public string ItemID;
        /// <summary>
        /// Default for ConversionMaterial, kept when the XML or content has no ConversionMaterial
        /// element.
        /// </summary>
        public const string CONVERSIONMATERIAL_NONE = "MATERIAL_NONE";
        [ContentSerializer(Optional = true)]
        public string ConversionMaterial = CONVERSIONMATERIAL_NONE;
        [ContentSerializer(Optional = true)]
        public uint Quantity = 1;
        public string SkillUsed;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "AttributeUsed")]
        public CharacterAttributeType[] AttributeUsed;
        [ContentSerializer(Optional = true)]
        public int RequiredSkillLevel = 0;
        [ContentSerializer(Optional = true)]
        public float Difficulty = 0;
        [ContentSerializer(Optional = true)]
        public bool DisallowAutoGen = false;
        [ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "Component")]
        public ItemComponent[] Components;
        [ContentSerializer(Optional = true)]
        public string BlueprintID = "BLUEPRINT_NONE";

        /// <summary>
        /// Reads only the direct children of the node and ignores element names it doesn't know. A
        /// single-valued element that appears twice keeps the last value, while AttributeUsed and
        /// Component elements add up in document order. A value that fails to parse leaves the
        /// field at its default, so Quantity stays 1 and Difficulty stays 0.
        /// </summary>
        public static CraftableItem ParseXML(XmlNode xmlNode)
        {
            CraftableItem newCI = new CraftableItem();
            List<CharacterAttributeType> charAttribList = new List<CharacterAttributeType>();
            List<ItemComponent> componentList = new List<ItemComponent>();

            foreach(XmlNode itemNode in xmlNode)
            {
                switch (itemNode.Name)
                {
                    case "ItemID":
                        newCI.ItemID = itemNode.InnerText;
                        break;
                    case "ConversionMaterial":
                        newCI.ConversionMaterial = itemNode.InnerText;
                        break;
                    case "Quantity":
                        // uint.TryParse rejects a negative text such as "-2", so Quantity keeps
                        // its default of 1 in that case.
                        uint quantity = 0;
                        if (uint.TryParse(itemNode.InnerText, out quantity))
                            newCI.Quantity = quantity;
                        break;
                    case "SkillUsed":
                        newCI.SkillUsed = itemNode.InnerText;
                        break;
                    case "AttributeUsed":
                        CharacterAttributeType charAttrib;
                        // A name that matches no CharacterAttributeType member makes TryParse
                        // fail, and that attribute is dropped without any error.
                        if (System.Enum.TryParse(itemNode.InnerText, out charAttrib))
                            charAttribList.Add(charAttrib);
                        break;
                    case "RequiredSkillLevel":
                        int skillLevel = 0;
                        if (int.TryParse(itemNode.InnerText, out skillLevel))
                            newCI.RequiredSkillLevel = skillLevel;
                        break;
                    case "Difficulty":
                        float difficulty = 0;
                        // The value is parsed with the invariant culture, so "0.5" reads the same
                        // on every locale. The default of 0 is kept if it fails to parse.
                        if (float.TryParse(itemNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out difficulty))
                            newCI.Difficulty = difficulty;
                        break;
                    case "DisallowAutoGen":
                        bool disallowAutoGen = false;
                        if (bool.TryParse(itemNode.InnerText, out disallowAutoGen))
                            newCI.DisallowAutoGen = disallowAutoGen;
                        break;
                    case "BlueprintID":
                        newCI.BlueprintID = itemNode.InnerText;
                        break;
                    case "Component":
                        componentList.Add(ItemComponent.ParseXML(itemNode));
                        break;
                }
            }
            // Both arrays are always non-null after parsing, which Serialize and Copy need because
            // they read Length on them.
            newCI.AttributeUsed = charAttribList.ToArray();
            newCI.Components = componentList.ToArray();
            return newCI;
        }

        /// <summary>
        /// Overwrites every field of this item with the values from source. It needs
        /// source.AttributeUsed and source.Components to be non-null. It makes new arrays, so
        /// resizing or replacing entries in one item's arrays does not affect the other's. Strings
        /// are shared, which is harmless because they are immutable.
        /// </summary>
        public void Copy(CraftableItem source)
        {
            this.ItemID = source.ItemID;
            this.ConversionMaterial = source.ConversionMaterial;
            this.Quantity = source.Quantity;
            this.SkillUsed = source.SkillUsed;
            this.AttributeUsed = new CharacterAttributeType[source.AttributeUsed.Length];
            source.AttributeUsed.CopyTo(this.AttributeUsed, 0);
            this.RequiredSkillLevel = source.RequiredSkillLevel;
            this.Difficulty = source.Difficulty;
            this.DisallowAutoGen = source.DisallowAutoGen;
            this.BlueprintID = source.BlueprintID;
            this.Components = new ItemComponent[source.Components.Length];
            for (int i = 0; i < this.Components.Length; ++i)
            {
                // Each component is rebuilt field by field instead of sharing the source's object.
                // Each material ID is appended to the new component's lists.
                this.Components[i] = new ItemComponent();
                this.Components[i].ItemID = source.Components[i].ItemID;
                this.Components[i].Quantity = source.Components[i].Quantity;
                foreach (string matID in source.Components[i].AllowedMaterials)
                    this.Components[i].AllowedMaterials.Add(matID);
                foreach (string matID in source.Components[i].RestrictedMaterials)
                    this.Components[i].RestrictedMaterials.Add(matID);
            }
        }

        /// <summary>
        /// Reads the current binary layout field for field in the order Serialize writes it. Each
        /// array comes after an Int32 count, so a count of 0 gives an empty array rather than null.
        /// </summary>
        public static CraftableItem Construct(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            newItem.ItemID = reader.ReadString();
            newItem.ConversionMaterial = reader.ReadString();
            newItem.Quantity = reader.ReadUInt32();
            newItem.SkillUsed = reader.ReadString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            newItem.BlueprintID = reader.ReadString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct(reader);
            return newItem;
        }

        /// <summary>
        /// Reads the same CraftableItem layout as Construct. The only difference is that components
        /// are read with ItemComponent.Construct_Pre83.
        /// </summary>
        public static CraftableItem Construct_Pre83(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            newItem.ItemID = reader.ReadString();
            newItem.ConversionMaterial = reader.ReadString();
            newItem.Quantity = reader.ReadUInt32();
            newItem.SkillUsed = reader.ReadString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            newItem.BlueprintID = reader.ReadString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct_Pre83(reader);
            return newItem;
        }
        /// <summary>
        /// Same as Construct_Pre83, except that SkillUsed is stored as a CharacterSkillType integer
        /// rather than a string.
        /// </summary>
        public static CraftableItem Construct_Pre81(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            newItem.ItemID = reader.ReadString();
            newItem.ConversionMaterial = reader.ReadString();
            newItem.Quantity = reader.ReadUInt32();
            // The integer is turned into the enum member's name. If the value has no named member,
            // ToString gives its digits instead, for example "42".
            newItem.SkillUsed = ((CharacterSkillType)(reader.ReadInt32())).ToString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            newItem.BlueprintID = reader.ReadString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct_Pre83(reader);
            return newItem;
        }

        /// <summary>
        /// Besides the integer SkillUsed, ConversionMaterial and BlueprintID are also stored as
        /// enum integers and turned into names here. Components are read with
        /// ItemComponent.Construct_Pre75.
        /// </summary>
        public static CraftableItem Construct_Pre79(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            newItem.ItemID = reader.ReadString();
            newItem.ConversionMaterial = ((Material)(reader.ReadInt32())).ToString();
            newItem.Quantity = reader.ReadUInt32();
            newItem.SkillUsed = ((CharacterSkillType)(reader.ReadInt32())).ToString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            BlueprintID blueprintID = (BlueprintID)reader.ReadInt32();
            // The value BlueprintID.Count stands for "no blueprint" and maps to the same string as
            // the field default. Any other value becomes its enum name.
            if (blueprintID == GameLibrary.BlueprintID.Count)
                newItem.BlueprintID = "BLUEPRINT_NONE";
            else
                newItem.BlueprintID = blueprintID.ToString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct_Pre75(reader);
            return newItem;
        }

        /// <summary>
        /// Its body matches Construct_Pre79 step for step, including the Pre75 component reader.
        /// </summary>
        public static CraftableItem Construct_Pre75(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            newItem.ItemID = reader.ReadString();
            newItem.ConversionMaterial = ((Material)(reader.ReadInt32())).ToString();
            newItem.Quantity = reader.ReadUInt32();
            newItem.SkillUsed = ((CharacterSkillType)(reader.ReadInt32())).ToString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            BlueprintID blueprintID = (BlueprintID)reader.ReadInt32();
            if (blueprintID == GameLibrary.BlueprintID.Count)
                newItem.BlueprintID = "BLUEPRINT_NONE";
            else
                newItem.BlueprintID = blueprintID.ToString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct_Pre75(reader);
            return newItem;
        }

        /// <summary>
        /// The oldest layout, in which ItemID is also stored as an ItemID enum integer. Components
        /// are read with ItemComponent.Construct_Pre74.
        /// </summary>
        public static CraftableItem Construct_Pre74(BinaryReader reader)
        {
            CraftableItem newItem = new CraftableItem();
            // ItemID is stored as an integer and turned into its enum name, in the same way as the
            // other enum-coded fields.
            newItem.ItemID = ((ItemID)(reader.ReadInt32())).ToString();
            newItem.ConversionMaterial = ((Material)(reader.ReadInt32())).ToString();
            newItem.Quantity = reader.ReadUInt32();
            newItem.SkillUsed = ((CharacterSkillType)(reader.ReadInt32())).ToString();
            int attribCount = reader.ReadInt32();
            newItem.AttributeUsed = new CharacterAttributeType[attribCount];
            for (int i = 0; i < attribCount; ++i)
                newItem.AttributeUsed[i] = (CharacterAttributeType)reader.ReadInt32();
            newItem.RequiredSkillLevel = reader.ReadInt32();
            newItem.Difficulty = reader.ReadSingle();
            newItem.DisallowAutoGen = reader.ReadBoolean();
            BlueprintID blueprintID = (BlueprintID)reader.ReadInt32();
            if (blueprintID == GameLibrary.BlueprintID.Count)
                newItem.BlueprintID = "BLUEPRINT_NONE";
            else
                newItem.BlueprintID = blueprintID.ToString();
            int componentCount = reader.ReadInt32();
            newItem.Components = new ItemComponent[componentCount];
            for (int i = 0; i < componentCount; ++i)
                newItem.Components[i] = ItemComponent.Construct_Pre74(reader);
            return newItem;
        }

        /// <summary>
        /// Writes the fields in exactly the order Construct reads them, so the two must change
        /// together. ItemID, ConversionMaterial, SkillUsed and BlueprintID must not be null,
        /// because BinaryWriter.Write(string) throws on null. AttributeUsed and Components must be
        /// non-null too, since their Length is written.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.ItemID);
            writer.Write(this.ConversionMaterial);
            writer.Write(this.Quantity);
            writer.Write(this.SkillUsed);
            // The count is written as an Int32 before the entries, which is how the readers size
            // the array before filling it.
            writer.Write(this.AttributeUsed.Length);
            foreach (CharacterAttributeType charAttrib in this.AttributeUsed)
                writer.Write((int)charAttrib);
            writer.Write(this.RequiredSkillLevel);
            writer.Write(this.Difficulty);
            writer.Write(this.DisallowAutoGen);
            writer.Write(this.BlueprintID);
            // Components follow their count, and each writes its own fields through
            // ItemComponent.Serialize.
            writer.Write(this.Components.Length);
            foreach (ItemComponent itemComponent in this.Components)
                itemComponent.Serialize(writer);
        }
    }

    /// <summary>
    /// Describes one workshop: its identity and text, capacity, market value, layout tiles, screen
    /// positions and the items it can craft.
    /// </summary>
    public sealed class WorkshopDef
    {
        /// <summary>
        /// Sentinel ID for "no workshop".
        /// </summary>
        public const string WORKSHOPID_NONE = "WORKSHOPID_NONE";
        public string ID;
        public string Name;
        public string Description;
        [ContentSerializer(Optional = true)]
        public int MaxCapacity = 3;
        // Market Value.
        [ContentSerializer(Optional = true)]
        public float Value = 0f;
        // Play this event when you click on the workshop.
        [ContentSerializer(Optional = true)]
        public string AudioEventClick = "";
        /// <summary>
        /// Repeated Tile elements sit directly inside the workshop element because of
        /// FlattenContent.
        /// </summary>
        [ContentSerializer(FlattenContent = true, CollectionItemName = "Tile")]
        public WorkshopTile[] Tiles;
        /// <summary>
        /// Bounds and the three positions are plain structs. If the element is missing or fails to
        /// parse, they stay at their defaults: an empty rectangle or the zero vector.
        /// </summary>
        public Rectangle Bounds;
        public Vector2 CraftPosition;
        public Vector2 ComponentsPosition;
        public Vector2 StockPosition;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "CraftableItem")]
        public CraftableItem[] CraftableItems;
        /// <summary>
        /// Stays null when the XML has no ConstructionID element.
        /// </summary>
        public string ConstructionID;

        /// <summary>
        /// Walks the node's children, ignoring element names it does not know. A repeated
        /// single-valued element keeps its last value. Tiles and craftable items add up in document
        /// order and are each parsed by their own ParseXML.
        /// </summary>
        public static WorkshopDef ParseXML(XmlNode xmlNode)
        {
            WorkshopDef workshopDef = new WorkshopDef();
            List<WorkshopTile> tileList = new List<WorkshopTile>();
            List<CraftableItem> craftableItemList = new List<CraftableItem>();
            foreach (XmlNode itemNode in xmlNode.ChildNodes)
            {
                switch (itemNode.Name)
                {
                    case "ID":
                        workshopDef.ID = itemNode.InnerText;
                        break;
                    case "Name":
                        workshopDef.Name = itemNode.InnerText;
                        break;
                    case "Description":
                        workshopDef.Description = itemNode.InnerText;
                        break;
                    case "MaxCapacity":
                        int maxCapacity = 0;
                        // Unlike Value, this is parsed with the current culture's integer rules.
                        if (int.TryParse(itemNode.InnerText, out maxCapacity))
                            workshopDef.MaxCapacity = maxCapacity;
                        break;
                    case "Value":
                        float value = 0f;
                        // Uses the invariant culture, so "1.5" reads the same on every locale. The
                        // default of 0 is kept if parsing fails.
                        if (float.TryParse(itemNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                            workshopDef.Value = value;
                        break;
                    case "AudioEventClick":
                        workshopDef.AudioEventClick = itemNode.InnerText;
                        break;
                    case "Tile":
                        tileList.Add(WorkshopTile.ParseXML(itemNode));
                        break;
                    case "Bounds":
                        Rectangle rectangle;
                        // The helper reports success through its return value, and the field is
                        // assigned only on success, so a malformed element leaves the earlier
                        // value in place.
                        if (ParseXMLHelper.Rectangle(itemNode, out rectangle))
                            workshopDef.Bounds = rectangle;
                        break;
                    case "CraftPosition":
                        Vector2 craftPosition;
                        // Like Bounds, each position is assigned only when the helper parses it.
                        if (ParseXMLHelper.Vector2(itemNode, out craftPosition))
                            workshopDef.CraftPosition = craftPosition;
                        break;
                    case "ComponentsPosition":
                        Vector2 componentsPosition;
                        if (ParseXMLHelper.Vector2(itemNode, out componentsPosition))
                            workshopDef.ComponentsPosition = componentsPosition;
                        break;
                    case "StockPosition":
                        Vector2 stockPosition;
                        if (ParseXMLHelper.Vector2(itemNode, out stockPosition))
                            workshopDef.StockPosition = stockPosition;
                        break;
                    case "CraftableItem":
                        craftableItemList.Add(CraftableItem.ParseXML(itemNode));
                        break;
                    case "ConstructionID":
                        workshopDef.ConstructionID = itemNode.InnerText;
                        break;
                }
            }
            // Both arrays are always set, even when empty, so code reading the result can use
            // Length without a null check.
            workshopDef.Tiles = tileList.ToArray();
            workshopDef.CraftableItems = craftableItemList.ToArray();
            return workshopDef;
        }
    }
}
