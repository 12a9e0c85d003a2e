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
    /// Definition for a Gnome's attack action.
    /// </summary>
    public sealed class AttackDef
    {
        // The verb used for the attack.
        public string Verb;

        /// <summary>
        /// Optional in the content pipeline, so it stays null when absent. Binary saves store null
        /// as an empty string, and the reader turns that back into null.
        /// </summary>
        [ContentSerializer(Optional=true)] 
        public string SFXEventName;

        /// <summary>
        /// Not marked optional, so pipeline content must supply it. IsPhysicalAttack relies on the
        /// numeric order of its values.
        /// </summary>
        public AttackType AttackType;

        // Time from the start to the end of this attack.
        [ContentSerializer(Optional=true)]
        public float AttackTime = 1.0f;

        // Range of this attack from Gnome to the Target
        [ContentSerializer(Optional=true)]
        public Vector2 AttackRange = new Vector2(1.8f, 1.8f);

        // Whether this attack requires ammo
        [ContentSerializer(Optional=true)]
        public bool RequiresAmmo = false;

        // This is the list of damage types that this attack can cause
        [ContentSerializer(FlattenContent=true,
            CollectionItemName = "Damage")]
        public DamageType[] DamageTypes;

        // Weight of the attacking object. Zero by default.
        [ContentSerializer(Optional = true)]
        public float Weight = 0f;

        // Minimum skill level of this attack, zero by default
        [ContentSerializer(Optional = true)]
        public int MinimumSkillLevel = 0;

        // Amount this attack's damage is scaled.
        [ContentSerializer(Optional = true)]
        public float DamageScale = 1f;

        /// <summary>
        /// Used by ParseXML and the content serializer. The field initializers supply the defaults
        /// for any elements that are left out.
        /// </summary>
        public AttackDef() { }

        /// <summary>
        /// Reads a def in the exact field order that Serialize writes. saveFileVersion decides
        /// which fields are present, and absent ones keep the defaults set below.
        /// </summary>
        public AttackDef(BinaryReader reader, uint saveFileVersion) {
            // Default values for values added in different saveFileVersions.

            AttackTime = 1f;
            // These defaults mirror the field initializers, so a def loaded from an old save
            // matches one built with the parameterless constructor.
            AttackRange = new Vector2(1.8f, 1.8f);
            Weight = 0f;
            MinimumSkillLevel = 0;
            DamageScale = 1f;

            // Start reading in the values from the file, following the ordering done in
            // the saving.
            Verb = reader.ReadString();

            // Only saves of version 30 and later hold a sound name. Serialize always writes one,
            // even if empty.
            if (saveFileVersion >= 30) {
                SFXEventName = reader.ReadString();
                // The empty string is how Serialize stores a null name, so this restores null.
                if (SFXEventName == "") SFXEventName = null;
            }

            AttackType = (AttackType)reader.ReadInt32();
            AttackTime = reader.ReadSingle();

            // Version 0 saves hold no range or ammo flag, so the standard melee range of 1.8 by
            // 1.8 and no ammo are used.
            if (saveFileVersion < 1) {
                AttackRange = new Vector2(1.8f, 1.8f);
                RequiresAmmo = false;
            }
            else {
                // X is read before Y, matching Serialize.
                AttackRange = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                RequiresAmmo = reader.ReadBoolean();
            }

            // Saves below this version value hold no weight or skill level. They get weight 7, not
            // the class default of 0, and skill level 0.
            if (saveFileVersion < 0x20000001) {
                Weight = 7f;
                MinimumSkillLevel = 0;
            }
            else {
                Weight = reader.ReadSingle();
                MinimumSkillLevel = reader.ReadInt32();
            }

            // Legacy weapons didn't have sound names, use this check to fill them in manually
            if (saveFileVersion < 31) {
                // Old saves had no sound name, so "Hack" attacks are given one based on their
                // range. The exact float matches only hit ranges stored as these literals. Any
                // other range, or any other verb, keeps whatever name was read, or null.
                if (Verb == "Hack") {
                    if (AttackRange.Y == 1.8f) {
                        SFXEventName = "Gnome_Arm_Melee_Attack_Short";
                    } else if (AttackRange.Y == 3.5f) {
                        SFXEventName = "Gnome_Arm_Melee_Attack_Medium";
                    } else if (AttackRange.Y == 5.1f) {
                        SFXEventName = "Gnome_Arm_Melee_Attack_Long";
                    }
                }
            }

            // The count is written just before the entries. A count of 0 gives an empty array,
            // never null, so later code can use Length safely.
            int noDamageTypes = reader.ReadInt32();
            DamageTypes = new DamageType[noDamageTypes];
            for (int i = 0; i < noDamageTypes; i += 1) {
                DamageTypes[i] = (DamageType)reader.ReadInt32();
            }

            // Saves from 0xC0D00019 on hold the damage scale after the damage types; older ones
            // keep the default of 1.
            if (saveFileVersion >= 0xC0D00019) {
                DamageScale = reader.ReadSingle();
            }
        }

        /// <summary>
        /// Builds a def from an XML element. Unknown child elements are ignored. A value that fails
        /// to parse leaves the default in place, with no error raised.
        /// </summary>
        public static AttackDef ParseXML(XmlNode xmlNode) {
            AttackDef myDef = new AttackDef();

            // temporary holders for the variables we read in xmlNode, we'll assign after we
            // have parsed all the children
            List<DamageType> myDamageTypes = new List<DamageType>();

            foreach (XmlNode childNode in xmlNode.ChildNodes) {
                switch (childNode.Name) {
                    case "Verb": {
                        myDef.Verb = childNode.InnerText;
                        break;
                    }
                    // The raw text is kept. An empty element gives an empty string, not null.
                    case "SFXEventName":
                        {
                            myDef.SFXEventName = childNode.InnerText;
                            break;
                        }
                    // Enum.TryParse also accepts numeric text, and any integer succeeds even if it
                    // is not a defined member.
                    case "AttackType": {
                        AttackType myAttackType;
                        if (Enum.TryParse(childNode.InnerText, out myAttackType)) {
                            myDef.AttackType = myAttackType;
                        }
                        break;
                    }
                    case "AttackTime": {
                        float myAttackTime;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out myAttackTime)) {
                            myDef.AttackTime = myAttackTime;
                        }
                        break;
                    }
                    // ParseXMLHelper decides the accepted layout. On failure the 1.8 by 1.8
                    // default remains.
                    case "AttackRange": {
                        Vector2 myAttackRange;
                        if (ParseXMLHelper.Vector2(childNode, out myAttackRange)) {
                            myDef.AttackRange = myAttackRange;
                        }
                        break;
                    }
                    case "RequiresAmmo": {
                        bool requiresAmmo;
                        if (bool.TryParse(childNode.InnerText, out requiresAmmo)) {
                            myDef.RequiresAmmo = requiresAmmo;
                        }
                        break;
                    }
                    case "Weight": {
                        float weight;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weight)) {
                            myDef.Weight = weight;
                        }
                        break;
                    }
                    case "MinimumSkillLevel": {
                        int minSkillLevel;
                        if (int.TryParse(childNode.InnerText, out minSkillLevel)) {
                            myDef.MinimumSkillLevel = minSkillLevel;
                        }
                        break;
                    }
                    case "DamageScale": {
                        float damageScale;
                        if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out damageScale)) {
                            myDef.DamageScale = damageScale;
                        }
                        break;
                    }
                    // Damage may repeat. Each valid entry is appended in document order, and
                    // duplicates are kept.
                    case "Damage": {
                        DamageType myDamageType;
                        if (Enum.TryParse(childNode.InnerText, out myDamageType)) {
                            myDamageTypes.Add(myDamageType);
                        }
                    }
                    break;
                    default:
                        break;
                }
            }

            // assign the temporary variables to the object we're returning
            myDef.DamageTypes = myDamageTypes.ToArray();
            // DamageTypes is always non-null here, possibly empty, which Serialize relies on.
            return myDef;
        }

        /// <summary>
        /// Serializes this def to the file.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            // The order must always follow exactly the reading order utilized in def constructor.
            writer.Write(Verb);

            // BinaryWriter cannot write a null string, so null is stored as "" and the reader maps
            // it back.
            if (SFXEventName == null) {
                writer.Write("");
            } else {
                writer.Write(SFXEventName);
            }

            // Enums are stored as their Int32 values. Renumbering AttackType or DamageType would
            // change the meaning of existing saves.
            writer.Write((Int32)AttackType);
            writer.Write(AttackTime);

            // Always written in the newest layout, so saves made here carry every field the reader
            // expects at the current version.
            writer.Write(this.AttackRange.X);
            writer.Write(this.AttackRange.Y);
            writer.Write(this.RequiresAmmo);

            writer.Write(this.Weight);
            writer.Write(this.MinimumSkillLevel);

            writer.Write(DamageTypes.Length);
            foreach (DamageType damageType in DamageTypes) {
                writer.Write((Int32)damageType);
            }

            writer.Write(this.DamageScale);
        }

        /// <summary>
        /// Returns true if the attacktype is a physical attack.
        /// AttackType.Slash, AttackType.Pierce, AttackType.Blunt.
        /// </summary>
        public bool IsPhysicalAttack() {
            // Range check over the enum's numeric values, from PhysicalStart to PhysicalEnd.
            return this.AttackType >= AttackType.PhysicalStart && this.AttackType <= AttackType.PhysicalEnd;
        }

        /// <summary>
        /// Returns true if this attack is a ranged one.
        /// </summary>
        public bool IsRangedAttack() {
            // A Y range above the default melee reach of 1.8 counts as ranged. For example, 3.5 is
            // ranged and 1.8 is not.
            return this.AttackRange.Y > 1.8f;
        }

        /// <summary>
        /// Verb text for a hit of the given damage kind. Unlisted kinds fall back to "Assaults".
        /// </summary>
        public static string DamageString(DamageType damageType) {
            switch (damageType) {
                // hit verbs
                case DamageType.Slash: {
                        return "Hit";
                    }
                case DamageType.Pierce: {
                        return "Pierce";
                    }
                case DamageType.Blunt: {
                        return "Blunt";
                    }
                case DamageType.Heat: {
                        return "Burn";
                    }
                case DamageType.Cold: {
                        return "Freeze";
                    }
                default: {
                        return "Assaults";
                    }
            }
        }

        /// <summary>
        /// Verb text for destroying something with the given damage kind. Unlisted kinds fall back
        /// to "Wrecks".
        /// </summary>
        public static string DestroyString(DamageType damageType) {
            switch (damageType) {
                // slice verbs
                case DamageType.Slash: {
                        return "Slices";
                    }
                // pierce verbs
                case DamageType.Pierce: {
                        return "Pierces";
                    }
                // smash verbs
                case DamageType.Blunt: {
                        return "Smashes";
                    }
                // burn verbs
                case DamageType.Heat: {
                        return "Burns";
                    }
                // freeze verbs
                case DamageType.Cold: {
                        return "Freezes";
                    }
                default: {
                        return "Wrecks";
                    }
            }
        }
    }
}
