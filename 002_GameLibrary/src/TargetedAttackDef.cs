/*
 * Pairs an attack definition with the materials it targets, and builds or stores that pair from
 * XML or a binary save stream. The binary layout is the material count, then one int per material,
 * then the embedded attack written by AttackDef itself, so the reading constructor and Serialize
 * must keep the same order.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// Definition to attack action targeting specific material(s).
    /// </summary>
    public sealed class TargetedAttackDef
    {
        public AttackDef AttackDef;

        [ContentSerializer(
            FlattenContent = true, CollectionItemName = "TargetedMaterial")]
        public List<MaterialType> TargetedMaterials = new List<MaterialType>();

        public TargetedAttackDef() { }

        public TargetedAttackDef(BinaryReader reader, uint saveFileVersion) {
            // The count is read first so the loop knows how many material ints follow; for
            // example, a count of 2 consumes two ints before the attack data begins.
            int noTargetedMaterial = reader.ReadInt32();
            TargetedMaterials = new List<MaterialType>(noTargetedMaterial);

            for (int i = 0; i < noTargetedMaterial; i += 1) {
                TargetedMaterials.Add((MaterialType) reader.ReadInt32());
            }

            // The attack data follows the materials directly, and the same saveFileVersion is
            // passed through so AttackDef applies its own version-dependent defaults.
            AttackDef = new AttackDef(reader, saveFileVersion);
        }

        /// <summary>
        /// Parses targetedAttack element into a TargetedAttackDef.
        /// </summary>
        public static TargetedAttackDef ParseXML(XmlNode xmlNode) {
            TargetedAttackDef myDef = new TargetedAttackDef();
            myDef.TargetedMaterials = new List<MaterialType>();

            foreach (XmlNode childNode in xmlNode.ChildNodes) {
                switch (childNode.Name) {
                    case "TargetedMaterial": {
                        MaterialType targetedMaterial;
                        // Material names that fail to parse are skipped without error, so the list
                        // holds only recognized values.
                        if (System.Enum.TryParse(childNode.InnerText, out targetedMaterial)) {
                            myDef.TargetedMaterials.Add(targetedMaterial);
                        }
                    }
                    break;
                    case "AttackDef": {
                        // If several AttackDef children appear, the last one wins; if there are
                        // none, AttackDef stays null.
                        myDef.AttackDef = AttackDef.ParseXML(childNode);
                    }
                    break;
                    default:
                    break;
                }
            }

            return myDef;
        }

        public void Serialize(BinaryWriter writer) {
            writer.Write(TargetedMaterials.Count);
            foreach (MaterialType material in TargetedMaterials) {
                writer.Write((int)material);
            }
            AttackDef.Serialize(writer);
        }
    }
}
