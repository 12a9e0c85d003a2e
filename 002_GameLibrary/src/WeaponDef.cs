/*
 * Describes a weapon's combat data and moves it between two forms: an XML element read by
 * ParseXML, and a binary save stream written by Serialize and read back by the BinaryReader
 * constructor. ParseXML gathers repeated AttackMove, TargetedAttackMove and DefendMove elements
 * into lists, passing each to that move type's own parser, and turns the lists into arrays at the
 * end. Serialize always writes one fixed layout. The reading constructor checks the save file
 * version wherever the layout differs and fills defaults for fields an older save lacks. The write
 * order and the read order must stay identical.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    public sealed partial class WeaponDef
    {
        /// <summary>
        /// These constants fill fields absent from saves older than version 122, and they equal the
        /// field initialisers below.
        /// </summary>
        public const float DEFAULT_BLUNT_MODIFIER = 0f;
        public const float DEFAULT_PROJECTILE_MODIFIER = 0f;
        public const float DEFAULT_KNOCKBACK_MODIFIER = 0f;

        public string Skill;
        /// <summary>
        /// Required for the content serializer and flattened, so each move is its own AttackMove
        /// element with no wrapper.
        /// </summary>
        [ContentSerializerAttribute(FlattenContent = true, CollectionItemName = "AttackMove")]
        public AttackDef[] AttackMoves;
        [ContentSerializerAttribute(Optional = true, FlattenContent = true, CollectionItemName = "TargetedAttackMove")]
        public TargetedAttackDef[] TargetedAttackMoves;
        [ContentSerializerAttribute(Optional = true, FlattenContent = true, CollectionItemName = "DefendMove")]
        public DefendDef[] DefendMoves;
        [ContentSerializerAttribute(Optional = true)]
        public float Point = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float PenetrationDepth = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float Edge = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float BluntModifier = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float ProjectileModifier = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float VelocityModifier = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public float KnockbackModifier = 0f;
        [ContentSerializerAttribute(Optional = true)]
        public WeaponStatusEffectType StatusEffect;
        /// <summary>
        /// ITEMID_NONE stands for a weapon with no ammo item, and the binary reader uses the same
        /// value for older saves.
        /// </summary>
        [ContentSerializerAttribute(Optional=true)]
        public string AmmoItemID = ItemDef.ITEMID_NONE;

        public WeaponDef()
        {
        }

        /// <summary>
        /// Reads one weapon in the order Serialize writes it, branching on saveFileVersion. For
        /// example, a version 100 save has a string skill and no targeted move block, so
        /// TargetedAttackMoves is empty. It also has no modifier block, so the blunt, projectile
        /// and knockback modifiers get the constants, AmmoItemID is ITEMID_NONE and StatusEffect is
        /// None.
        /// </summary>
        public WeaponDef(BinaryReader reader, uint saveFileVersion)
        {
            BluntModifier = 0f;
            ProjectileModifier = 0f;
            VelocityModifier = 0f;
            AmmoItemID = ItemDef.ITEMID_NONE;

            // Below version 94 the skill is stored as an Int32 enum value and converted to its
            // member name, so every version ends up with a string Skill.
            if (saveFileVersion < 94U)
                Skill = ((CharacterSkillType)reader.ReadInt32()).ToString();
            else
                Skill = reader.ReadString();

            // Each move list is an Int32 count followed by that many records. Each record is read
            // by the move type's own constructor, which receives the same version so it can apply
            // its own layout.
            int length = reader.ReadInt32();
            AttackMoves = new AttackDef[length];
            for (int i = 0; i < length; i++)
            {
                AttackMoves[i] = new AttackDef(reader, saveFileVersion);
            }
            if (saveFileVersion < 112U)
            {
                // Versions below 112 hold no targeted move block, so nothing is read and an empty
                // array is used instead of null; Serialize reads its Length.
                TargetedAttackMoves = new TargetedAttackDef[0];
            }
            else
            {
                length = reader.ReadInt32();
                TargetedAttackMoves = new TargetedAttackDef[length];
                for (int i = 0; i < length; i++)
                {
                    TargetedAttackMoves[i] = new TargetedAttackDef(reader, saveFileVersion);
                }
            }
            length = reader.ReadInt32();
            DefendMoves = new DefendDef[length];
            for (int i = 0; i < length; i++)
            {
                DefendMoves[i] = new DefendDef(reader, saveFileVersion);
            }
            // These four floats are read on every version and in this order. VelocityModifier sits
            // before the version 122 block, not beside BluntModifier.
            Point = reader.ReadSingle();
            PenetrationDepth = reader.ReadSingle();
            Edge = reader.ReadSingle();
            VelocityModifier = reader.ReadSingle();

            // Versions below 122 lack the blunt, projectile, knockback and ammo fields, so the
            // constants and ITEMID_NONE are used.
            if (saveFileVersion < 122U)
            {
                BluntModifier = WeaponDef.DEFAULT_BLUNT_MODIFIER;
                ProjectileModifier = WeaponDef.DEFAULT_PROJECTILE_MODIFIER;
                KnockbackModifier = WeaponDef.DEFAULT_KNOCKBACK_MODIFIER;
                AmmoItemID = ItemDef.ITEMID_NONE;
            }
            else
            {
                BluntModifier = reader.ReadSingle();
                ProjectileModifier = reader.ReadSingle();
                KnockbackModifier = reader.ReadSingle();

                // In versions 122 and 123 the ammo item is an Int32 ItemID converted to its name.
                // From 124 on it is a length-prefixed string, as written by
                // BinaryWriter.Write(string).
                if (saveFileVersion < 124U)
                {
                    AmmoItemID = ((ItemID)reader.ReadInt32()).ToString();
                }
                else
                {
                    AmmoItemID = reader.ReadString();
                }
            }

            // StatusEffect is an Int32 from version 210 on. The cast does not check that the value
            // is a defined member.
            if (saveFileVersion < 210U)
            {
                StatusEffect = WeaponStatusEffectType.None;
            }
            else
            {
                StatusEffect = (WeaponStatusEffectType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Unlike the binary path, fields absent from the XML keep their initialisers, and all
        /// three move arrays end up non-null, possibly empty.
        /// </summary>
        public static WeaponDef ParseXML(XmlNode xmlNode)
        {
            WeaponDef weaponDef = new WeaponDef();
            List<AttackDef> attackMoves = new List<AttackDef>();
            List<TargetedAttackDef> targetedAttackMoves = new List<TargetedAttackDef>();
            List<DefendDef> defendMoves = new List<DefendDef>();
            // A later duplicate of a scalar element overwrites an earlier one. Floats use the
            // invariant culture, so "0.5" is read but "0,5" is skipped and the previous value
            // stays.
            foreach (XmlNode childNode in xmlNode)
            {
                if (childNode.Name != null)
                {
                    switch (childNode.Name)
                    {
                        case "Skill":
                            weaponDef.Skill = childNode.InnerText;
                            break;

                        case "AttackMove":
                            attackMoves.Add(AttackDef.ParseXML(childNode));
                            break;

                        case "TargetedAttackMove":
                            targetedAttackMoves.Add(TargetedAttackDef.ParseXML(childNode));
                            break;

                        case "DefendMove":
                            defendMoves.Add(DefendDef.ParseXML(childNode));
                            break;

                        case "Point":
                            float point;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out point))
                                continue;
                            weaponDef.Point = point;
                            break;

                        case "PenetrationDepth":
                            float penetrationDepth;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out penetrationDepth))
                                continue;
                            weaponDef.PenetrationDepth = penetrationDepth;
                            break;

                        case "Edge":
                            float edge;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out edge))
                                continue;
                            weaponDef.Edge = edge;
                            break;

                        case "BluntModifier":
                            float bluntModifier = 0;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out bluntModifier))
                                continue;
                            weaponDef.BluntModifier = bluntModifier;
                            break;

                        case "ProjectileModifier":
                            float projectileModifier;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out projectileModifier))
                                continue;
                            weaponDef.ProjectileModifier = projectileModifier;
                            break;

                        case "VelocityModifier":
                            float velocityModifier;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out velocityModifier))
                                continue;
                            weaponDef.VelocityModifier = velocityModifier;
                            break;

                        case "KnockbackModifier":
                            float knockbackModifier;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out knockbackModifier))
                                continue;
                            weaponDef.KnockbackModifier = knockbackModifier;
                            break;

                        case "AmmoItemID":
                            weaponDef.AmmoItemID = childNode.InnerText;
                            break;

                        case "StatusEffect":
                            WeaponStatusEffectType statusEffect;
                            // Matches member names case-sensitively or accepts a number; text that
                            // fails keeps the default StatusEffect.
                            if (!Enum.TryParse<WeaponStatusEffectType>(childNode.InnerText, out statusEffect))
                                continue;
                            weaponDef.StatusEffect = statusEffect;
                            break;
                    }
                }
            }

            weaponDef.AttackMoves = attackMoves.ToArray();
            weaponDef.TargetedAttackMoves = targetedAttackMoves.ToArray();
            weaponDef.DefendMoves = defendMoves.ToArray();
            return weaponDef;
        }

        /// <summary>
        /// Writes no version number of its own, and its layout is the one the reading constructor
        /// takes at version 210 or higher, where every branch reads the newer fields. The three
        /// move arrays are read without a null check; ParseXML and the reading constructor always
        /// leave them non-null.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Skill);
            writer.Write(AttackMoves.Length);
            foreach (AttackDef attackMove in AttackMoves)
            {
                attackMove.Serialize(writer);
            }
            writer.Write(TargetedAttackMoves.Length);
            foreach (TargetedAttackDef targetedAttackMove in TargetedAttackMoves)
            {
                targetedAttackMove.Serialize(writer);
            }
            writer.Write(DefendMoves.Length);
            foreach (DefendDef defendMove in DefendMoves)
            {
                defendMove.Serialize(writer);
            }
            // Mirrors the reader's order: the four floats read on every version, then blunt,
            // projectile and knockback, then the ammo ID as a string.
            writer.Write(Point);
            writer.Write(PenetrationDepth);
            writer.Write(Edge);
            writer.Write(VelocityModifier);
            writer.Write(BluntModifier);
            writer.Write(ProjectileModifier);
            writer.Write(KnockbackModifier);
            writer.Write(AmmoItemID);
            // The enum is written as its Int32 value, matching the ReadInt32 cast in the
            // constructor.
            writer.Write((int)StatusEffect);
        }
    }
}
