/*
 * Describes one item requirement: an item identifier, a quantity, and two lists of material names,
 * one allowed and one restricted. Instances come either from an XML node through ParseXML or from
 * a binary stream through Construct and the Construct_Pre methods, each of which reads a different
 * field layout. Serialize writes exactly the layout Construct reads, so the two must change
 * together. The Construct_Pre readers fill only the allowed list and leave the restricted list
 * empty.
 */
namespace GameLibrary {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using Microsoft.Xna.Framework.Content;
    
    
    public sealed class ItemComponent {
        
        public string ItemID;
        
        /// <summary>
        /// The default comes from ConstantPool, so creating the first instance triggers that pool's
        /// resource load. ParseXML keeps this default when the quantity node is missing or cannot
        /// be parsed.
        /// </summary>
        [ContentSerializerAttribute(Optional=true)]
        public System.UInt32 Quantity = (uint)A.ConstantPool.GetInt32(184);
        
        /// <summary>
        /// With FlattenContent, the entries appear as repeated AllowedMaterial elements directly
        /// under the item instead of inside a wrapper element.
        /// </summary>
        [ContentSerializerAttribute(Optional=true, FlattenContent=true, CollectionItemName="AllowedMaterial")]
        public System.Collections.Generic.List<string> AllowedMaterials = new System.Collections.Generic.List<string>();
        
        [ContentSerializerAttribute(Optional=true, FlattenContent=true, CollectionItemName="RestrictedMaterial")]
        public System.Collections.Generic.List<string> RestrictedMaterials = new System.Collections.Generic.List<string>();
        
        /// <summary>
        /// Walks only the direct children of xmlNode and compares each name with pooled strings.
        /// Names that match none are skipped. A repeated identifier node overwrites the earlier
        /// one, and each material node appends one entry, so duplicates are kept.
        /// </summary>
        public static ItemComponent ParseXML(XmlNode xmlNode) {
            ItemComponent itemComponent = new ItemComponent();
            foreach (XmlNode node in xmlNode) {
                string name = node.Name;
                if ((name != null)) {
                    if ((name == A.StringPool.GetString(52))) {
                        itemComponent.ItemID = node.InnerText;
                        continue;
                    }
                    if ((name == A.StringPool.GetString(142))) {
                        uint value;
                        // Text that is not a valid unsigned 32-bit number fails TryParse and
                        // leaves Quantity at its current value.
                        if ((System.UInt32.TryParse(node.InnerText, out value) == true)) {
                            itemComponent.Quantity = value;
                        }
                        continue;
                    }
                    if ((name == A.StringPool.GetString(159))) {
                        itemComponent.AllowedMaterials.Add(node.InnerText);
                        continue;
                    }
                    if ((name == A.StringPool.GetString(190))) {
                        itemComponent.RestrictedMaterials.Add(node.InnerText);
                        continue;
                    }
                }
            }
            return itemComponent;
        }
        
        /// <summary>
        /// Reads the fields in the order Serialize writes them: a length-prefixed identifier
        /// string, the unsigned quantity, then for each list an Int32 count followed by its
        /// strings. The loop start and step come from the pool. A truncated stream makes a read
        /// throw EndOfStreamException.
        /// </summary>
        public static ItemComponent Construct(BinaryReader reader) {
            ItemComponent itemComponent = new ItemComponent();
            itemComponent.ItemID = reader.ReadString();
            itemComponent.Quantity = reader.ReadUInt32();
            int count = reader.ReadInt32();
            for (int i = A.ConstantPool.GetInt32(144); (i < count); i = (i + A.ConstantPool.GetInt32(148))) {
                itemComponent.AllowedMaterials.Add(reader.ReadString());
            }
            count = reader.ReadInt32();
            for (int j = A.ConstantPool.GetInt32(152); (j < count); j = (j + A.ConstantPool.GetInt32(156))) {
                itemComponent.RestrictedMaterials.Add(reader.ReadString());
            }
            return itemComponent;
        }
        
        public static ItemComponent Construct_Pre83(BinaryReader reader) {
            ItemComponent itemComponent = new ItemComponent();
            itemComponent.ItemID = reader.ReadString();
            itemComponent.Quantity = reader.ReadUInt32();
            int count = reader.ReadInt32();
            for (int i = A.ConstantPool.GetInt32(160); (i < count); i = (i + A.ConstantPool.GetInt32(164))) {
                itemComponent.AllowedMaterials.Add(reader.ReadString());
            }
            // This layout has no restricted list, so an empty one is assigned and nothing more is
            // read from the stream.
            itemComponent.RestrictedMaterials = new System.Collections.Generic.List<string>();
            return itemComponent;
        }
        
        public static ItemComponent Construct_Pre75(BinaryReader reader) {
            ItemComponent itemComponent = new ItemComponent();
            itemComponent.ItemID = reader.ReadString();
            itemComponent.Quantity = reader.ReadUInt32();
            int count = reader.ReadInt32();
            for (int i = A.ConstantPool.GetInt32(168); (i < count); i = (i + A.ConstantPool.GetInt32(172))) {
                // Materials are stored as Int32 values and turned into names through the Material
                // enum. A value with no named member becomes its decimal digits.
                itemComponent.AllowedMaterials.Add(((Material)(reader.ReadInt32())).ToString());
            }
            itemComponent.RestrictedMaterials = new System.Collections.Generic.List<string>();
            return itemComponent;
        }
        
        public static ItemComponent Construct_Pre74(BinaryReader reader) {
            ItemComponent itemComponent = new ItemComponent();
            // In this layout the identifier is also an Int32, mapped through the ItemID enum to
            // its member name.
            itemComponent.ItemID = ((ItemID)(reader.ReadInt32())).ToString();
            itemComponent.Quantity = reader.ReadUInt32();
            int count = reader.ReadInt32();
            for (int i = A.ConstantPool.GetInt32(176); (i < count); i = (i + A.ConstantPool.GetInt32(180))) {
                itemComponent.AllowedMaterials.Add(((Material)(reader.ReadInt32())).ToString());
            }
            itemComponent.RestrictedMaterials = new System.Collections.Generic.List<string>();
            return itemComponent;
        }
        
        /// <summary>
        /// Uses BinaryWriter's length-prefixed strings, which ReadString reads back. A null ItemID
        /// or a null material entry makes Write throw.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            writer.Write(this.ItemID);
            writer.Write(this.Quantity);
            writer.Write(this.AllowedMaterials.Count);
            foreach (string material in this.AllowedMaterials) {
                writer.Write(material);
            }
            writer.Write(this.RestrictedMaterials.Count);
            foreach (string material in this.RestrictedMaterials) {
                writer.Write(material);
            }
        }
    }
}
