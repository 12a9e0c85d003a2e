using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /// <summary>
    /// Definition for a Gnome's defend action.
    /// </summary>
    public sealed class DefendDef
    {
        // The verb used for the defend.
        public string Verb;

        /// <summary>
        /// Read from XML only. It is neither written nor read by the binary methods, so it is null
        /// after loading from a save.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string SFXEventName;

        // Time from the start to the end of this defend.
        [ContentSerializer(Optional = true)]
        public float DefendTime = 1.0f;

        // The amount of time blocking needs to be active before the enemy attack will land
        // play the hit graphic and reduce the HP
        [ContentSerializer(Optional = true)]
        public float AttackDelay = 2.0f;

        // AttackTypes this Defend is able to defend against
        [ContentSerializer(FlattenContent = true, CollectionItemName = "DefendType")]
        public AttackType[] DefendTypes;

        /// <summary>
        /// Used by ParseXML and the content serializer. The field initializers supply the defaults.
        /// </summary>
        public DefendDef() { }

        /// <summary>
        /// Reads the fields in the order Serialize writes them. AttackDelay is present only from
        /// version 40 onward.
        /// </summary>
        public DefendDef(BinaryReader reader, uint saveFileVersion) {
            // Default values for values added in different saveFileVersions.
            DefendTime = 1f;
            AttackDelay = 2.0f;

            Verb = reader.ReadString();
            DefendTime = reader.ReadSingle();

            // Saves before version 40 have no delay stored, so the 2.0 default is used and no
            // bytes are consumed.
            if (saveFileVersion >= 40) {
                AttackDelay = reader.ReadSingle();
            } else {
                AttackDelay = 2.0f;
            }

            // A count of 0 gives an empty array, never null, which DefendsAgainst relies on.
            int noDefendTypes = reader.ReadInt32();
            DefendTypes = new AttackType[noDefendTypes];
            for (int i = 0; i < noDefendTypes; i += 1) {
                DefendTypes[i] = (AttackType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Builds a def from XML. Unknown elements are ignored, and values that fail to parse keep
        /// their defaults.
        /// </summary>
        public static DefendDef ParseXML(XmlNode xmlNode) {
            DefendDef myDef = new DefendDef();

            // temporary holders for the variables we read in xmlNode, we'll assign after we
            // have parsed all the children
            List<AttackType> myDefendTypes = new List<AttackType>();

            foreach (XmlNode childNode in xmlNode.ChildNodes) {
                switch (childNode.Name) {
                    case "Verb": {
                        myDef.Verb = childNode.InnerText;
                        break;
                    }
                    case "SFXEventName":
                        {
                            myDef.SFXEventName = childNode.InnerText;
                            break;
                        }
                    case "DefendTime": {
                            float defendTime;
                            if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out defendTime)) {
                                myDef.DefendTime = defendTime;
                            }
                            break;
                        }
                    case "AttackDelay": {
                            float attackDelay;
                            if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out attackDelay)) {
                                myDef.AttackDelay = attackDelay;
                            }
                            break;
                        }
                    // DefendType may repeat. Each valid entry is appended, and duplicates are
                    // harmless for DefendsAgainst.
                    case "DefendType": {
                        AttackType myDefendType;
                        if (Enum.TryParse(childNode.InnerText, out myDefendType)) {
                            myDefendTypes.Add(myDefendType);
                        }
                        break;
                    }
                    default:
                        break;
                }
            }

            // assign the temporary variables to the object we're returning
            myDef.DefendTypes = myDefendTypes.ToArray();
            // DefendTypes is always non-null here, possibly empty.
            return myDef;
        }


        /// <summary>
        /// The order must match the reading constructor. AttackDelay is always written, which suits
        /// version 40 and later.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            writer.Write(Verb);
            writer.Write(DefendTime);
            writer.Write(AttackDelay);

            writer.Write(DefendTypes.Length);
            foreach (AttackType attackType in DefendTypes) {
                writer.Write((Int32)attackType);
            }
        }

        /// <summary>
        /// Returns whether this defend defends against the given attack type.
        /// </summary>
        public bool DefendsAgainst(AttackType attackType) {
            // A linear scan over a small array. An empty array defends against nothing.
            foreach (AttackType defendAttackType in this.DefendTypes) {
                if (defendAttackType == attackType) return true;
            }
            return false;
        }
    }
}
