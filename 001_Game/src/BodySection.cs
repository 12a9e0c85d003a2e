/*
 * Models one section of a character's body as a node in a tree. Each section owns its natural
 * BodyPart, an optional prosthetic BodyPart, a set of status flags, an equipped item, a held item,
 * and the sections connected below it. Both constructors build the whole subtree recursively from
 * a BodySectionDef, creating a Left and a Right copy of each symmetrical child, and register every
 * section, plus hand equipment slots, with the owning Body. The loading constructor reads one
 * section's fields in the order Serialize writes them and then reads each child from the same
 * stream. Item references stay as IDs until OnSerializationComplete resolves them. Damage,
 * equipping, tile gathering, counting and prosthetic handling mostly recurse down ConnectsTo and
 * report events up to Body.
 */
namespace Game
{
	using GameLibrary;
	using Microsoft.Xna.Framework;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	
	public sealed class BodySection
	{
		/// <summary>
		/// Built from the name modifier plus the def name; the tile methods test it for "Right" to
		/// decide whether generated tiles are mirrored.
		/// </summary>
		private string mName;
		private Body mBody;
		/// <summary>
		/// Natural part of this section; mProstheticPart replaces it in the BodyPart property only
		/// while a particular status flag is set.
		/// </summary>
		private BodyPart mBodyPart;
		private string mBodyPartID;
		private BodyPart mProstheticPart;
		/// <summary>
		/// Bit flags, combined with |= and cleared with &amp;= masks; many queries below are gated
		/// on several of these flags.
		/// </summary>
		private BodySectionStatus mStatus;
		private string mMaterialID;
		/// <summary>
		/// Set from the def only by the loading constructor; OnSerializationComplete uses it to
		/// pick the material from the character's template list.
		/// </summary>
		private int mTemplateMaterialIndex;
		/// <summary>
		/// Raw ID read from a save; OnSerializationComplete turns it into mEquippedItem.
		/// </summary>
		private UInt32 mEquippedItemID;
		private float mToHitWeight;
		private bool mIsLimb;
		private bool mIsConnection;
		private GameLibrary.EquipmentType mEquipType;
		private Item mEquippedItem;
		private bool mHasGrip;
		/// <summary>
		/// Raw ID read from a save or set at construction; OnSerializationComplete turns it into
		/// mHeldItem.
		/// </summary>
		private UInt32 mHeldItemID;
		private Item mHeldItem;
		/// <summary>
		/// Child sections in def order; symmetrical children appear as a Left entry followed by a
		/// Right entry.
		/// </summary>
		private List<BodySection> mConnectsTo;
        /// <summary>
        /// Recomputed from wound counts in CheckEffects and reset by the bandage and repair
        /// methods.
        /// </summary>
        private float mBloodLossRate;
        private UInt32 mTemplatePartsQuantity;
        /// <summary>
        /// Null when the def has no tile; the tile and offset methods then skip this section but
        /// still visit its children.
        /// </summary>
        private BodySectionTiles mSectionTile;
        private bool mNeedsArtificialLimbRemoved = false;

        /// <summary>
        /// Builds a fresh section and, recursively, all sections below it. Body.Character must
        /// already be set when a def uses a template material.
        /// </summary>
        public BodySection(Body body, BodySectionDef sectionDef, string nameModifier = "")
		{
			// For example, modifier "Left" and def name "Arm" give "Left", then a StringPool
			// string, then "Arm". An empty modifier gives just the def name.
			this.mName = nameModifier + ((nameModifier == "") ? "" : A.StringPool.GetString(10718)) + sectionDef.Name;
			this.mBody = body;
            this.mSectionTile = null;

            if (sectionDef.Tile != null)
            {
                BodySectionTiles othertile = null;
                // Left is built before Right in the parent loop, and its constructor has already
                // called AddSection by then. So for the Right copy, a matching section found by
                // FindRightSection passes its tile in as the counterpart.
                bool symmetrical = (nameModifier == "Right") ? true : false;
                if (symmetrical)
                {
                    var section = body.FindRightSection(sectionDef.Name);
                    if (section != null)
                    {
                        othertile = section.mSectionTile;
                    }
                }
                this.mSectionTile = new BodySectionTiles(sectionDef.Tile, this.mBody, symmetrical, othertile);
            }
			this.mHasGrip = A.ConstantPool.GetInt32(69148) != 0;
			this.mBodyPartID = sectionDef.BodyPartID;
			// The natural BodyPart is created from the def looked up by this section's body part
			// ID.
			this.mBodyPart = new BodyPart (this, GnomanEmpire.Instance.GameDefs.BodyPartDef (this.mBodyPartID), "", null, null);
            // An index at or above the ConstantPool threshold selects a per-character material
            // from TemplateMaterialIDs; lower indexes use the fixed material from the def.
            if (sectionDef.TemplateMaterialIndex >= A.ConstantPool.GetInt32(69152))
            {
                mMaterialID = this.Body.Character.TemplateMaterialIDs[sectionDef.TemplateMaterialIndex];
            }
            else
            {
                this.mMaterialID = sectionDef.MaterialID;
            }
            this.mTemplatePartsQuantity = sectionDef.TemplatePartsQuantity;
			this.mToHitWeight = sectionDef.ToHitWeight;
			this.mIsLimb = sectionDef.Limb;
			this.mIsConnection = sectionDef.Connection;
			this.mEquipType = sectionDef.EquipType;

			// Registered before the children are built, so the Body sees a parent before any
			// section below it.
			this.mBody.AddSection (this);
			// Hand sections add an equipment slot. Only the exact modifier "Right" takes the first
			// slot type; "Left" and an empty modifier both take the second.
			if (sectionDef.Hand)
			{
                if (nameModifier == "Right")
                {
                    this.mBody.AddEquipmentSlot(this, (EquipmentType)A.ConstantPool.GetInt32(69156));
                }
                else
                {
                    this.mBody.AddEquipmentSlot(this, (EquipmentType)A.ConstantPool.GetInt32(69160));
                }
			}

			this.mHeldItem = null;
			this.mHeldItemID = (uint)A.ConstantPool.GetInt32(69164);
            this.mBloodLossRate = A.ConstantPool.GetSingle(69168);
            this.mNeedsArtificialLimbRemoved = A.ConstantPool.GetInt32(69172) != 0;

            this.mConnectsTo = new List<BodySection>();
			// Symmetrical children are split into Left and Right copies, while other children
			// inherit this section's modifier. For example, Torso, then symmetrical Arm, then Hand
			// gives Left Arm, Left Hand, Right Arm and Right Hand, in that order.
			foreach (BodySectionDef current in sectionDef.ConnectedSections)
			{
				if (current.Symmetrical)
				{
                    this.mConnectsTo.Add(new BodySection(this.mBody, current, "Left"));
                    this.mConnectsTo.Add(new BodySection(this.mBody, current, "Right"));
				}
				else
				{
					this.mConnectsTo.Add(new BodySection(this.mBody, current, nameModifier));
				}
			}
		}

		/// <summary>
		/// Rebuilds a section from a save. Stream order must match Serialize for each section, and
		/// the children must follow in the same def order that this loop walks.
		/// </summary>
		public BodySection(Body body, BodySectionDef sectionDef, string nameModifier, BinaryReader reader)
		{
			GameDefs defs = GnomanEmpire.Instance.GameDefs;

			this.mName = reader.ReadString();
			this.mBody = body;
			this.mBodyPartID = sectionDef.BodyPartID;
			// The BodyPart reads its own saved data from the reader here, so it must come right
			// after the name.
			this.mBodyPart = new BodyPart (this, sectionDef.BodyPartID, defs.BodyPartDef (this.mBodyPartID), reader, null);
			this.mStatus = (BodySectionStatus)reader.ReadUInt32 ();
			// These values come from the current def, not the stream, so def changes apply to
			// loaded characters.
			this.mTemplateMaterialIndex = sectionDef.TemplateMaterialIndex;
			this.mMaterialID = sectionDef.MaterialID;
            this.mTemplatePartsQuantity = sectionDef.TemplatePartsQuantity;
			this.mToHitWeight = sectionDef.ToHitWeight;
			this.mIsLimb = sectionDef.Limb;
			this.mIsConnection = sectionDef.Connection;
			this.mEquipType = sectionDef.EquipType;
			// Only IDs are kept here; the entity may not be loaded yet, so resolution waits for
			// OnSerializationComplete.
			this.mEquippedItemID = reader.ReadUInt32();
			this.mHeldItem = null;
			this.mHeldItemID = reader.ReadUInt32();

			this.mHasGrip = reader.ReadBoolean();
            this.mBloodLossRate = reader.ReadSingle();
            // Saves older than this version lack the removal flag, which then stays false.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= (uint)A.ConstantPool.GetInt32(69176))
            {
                this.mNeedsArtificialLimbRemoved = reader.ReadBoolean();
            }
            // Written by Serialize as a presence flag ahead of the tile data.
            bool hasTile = reader.ReadBoolean();
            if (hasTile)
            {
                this.mSectionTile = new BodySectionTiles (reader);
            }
            // The prosthetic block exists only in saves from this version on. Within it, older
            // saves store a numeric BodyPartType converted to its name, and newer saves store the
            // name string directly.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= (uint)A.ConstantPool.GetInt32(69180))
            {
                bool hasLimb = reader.ReadBoolean();
                if (hasLimb)
                {
                    string name;
                    if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(69184))
                    {
                        name = ((BodyPartType)reader.ReadUInt32()).ToString();
                    }
                    else
                    {
                        name = reader.ReadString();
                    }
                    // The name selects both the BodyPartDef and the ID of the prosthetic BodyPart,
                    // which then reads its own data.
                    this.mProstheticPart = new BodyPart(this, name, defs.BodyPartDef(name), reader, null);
                }
            }

			// Same registration and hand-slot rules as the other constructor.
			this.mBody.AddSection (this);
			if (sectionDef.Hand)
			{
                if (nameModifier == "Right")
                {
                    this.mBody.AddEquipmentSlot(this, (EquipmentType)A.ConstantPool.GetInt32(69188));
                }
                else
                {
                    this.mBody.AddEquipmentSlot(this, (EquipmentType)A.ConstantPool.GetInt32(69192));
                }
			}

			// Each child reads the next section's data from the same reader, so the child count
			// and order depend on the def matching the save.
			this.mConnectsTo = new List<BodySection>();
			foreach (BodySectionDef current in sectionDef.ConnectedSections)
			{
				if (current.Symmetrical)
				{
                    this.mConnectsTo.Add(new BodySection(this.mBody, current, "Left", reader));
					this.mConnectsTo.Add(new BodySection(this.mBody, current, "Right", reader));
				}
				else
				{
					this.mConnectsTo.Add(new BodySection(this.mBody, current, nameModifier, reader));
				}
			}
		}

		public string Name 
		{ 
			get { return this.mName; } 
		}
		
		public Body Body 
		{ 
			get { return this.mBody; } 
		}

		/// <summary>
		/// Goes through GetCurrentBodyPart, so callers receive the prosthetic part while the
		/// prosthetic status flag is set.
		/// </summary>
		public BodyPart BodyPart 
		{ 
			get { return this.GetCurrentBodyPart(); } 
		}
		
		public string BodyPartID 
		{ 
			get { return this.mBodyPartID; } 
		}

		public BodySectionStatus Status
		{
			get { return this.mStatus; }
		}

		public string MaterialID
		{
			get { return this.mMaterialID; }
		}

        public float ToHitWeight
        {
            get { return this.mToHitWeight; }
        }

        public bool IsConnection
        {
            get { return this.mIsConnection; }
        }

		public EquipmentType EquipType
		{
			get { return this.mEquipType; }
		}

		public Item EquippedItem
		{
			get { return this.mEquippedItem; }
		}

		/// <summary>
		/// Also changed by AddFunction, RegainFunction and LostFunction when the affected part's
		/// function matches the grip-related value.
		/// </summary>
		public bool HasGrip
		{
			get { return this.mHasGrip; }
			set { this.mHasGrip = value; }
		}

		public Item HeldItem
		{
			get { return this.mHeldItem; }
		}
		
		public List<BodySection> ConnectsTo
		{
            get { return this.mConnectsTo; }
		}

        public float BloodLossRate
        {
            get { return this.mBloodLossRate; }
        }

        public BodySectionTiles SectionTile
        {
            get { return this.mSectionTile; }
        }

		/// <summary>
		/// Writes this section only, not its children, in the exact order the loading constructor
		/// reads.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write (this.mName);
			this.mBodyPart.Serialize (writer);
			writer.Write ((UInt32)this.mStatus);
			// An empty slot is written as a ConstantPool ID so that the loader always reads a
			// fixed-size field.
			if (this.mEquippedItem == null) {
				writer.Write ((uint)A.ConstantPool.GetInt32(68640));
			} else {
				writer.Write (this.mEquippedItem.ID);
			}
			
			if (this.mHeldItem == null) {
				writer.Write ((UInt32)A.ConstantPool.GetInt32(68644));
			} else {
				writer.Write (this.mHeldItem.ID);
			}
			
			writer.Write (this.mHasGrip);
			writer.Write (this.mBloodLossRate);
            writer.Write(this.mNeedsArtificialLimbRemoved);
            if (this.mSectionTile != null)
            {
                writer.Write(true);
                this.mSectionTile.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }

            if (this.mProstheticPart != null)
            {
                writer.Write(true);
                // The artificial-limb name mapped from the prosthetic item's ID is what the loader
                // later passes to BodyPartDef.
                writer.Write(GnomanEmpire.Instance.GameDefs.ItemSettings.ItemIDToArtificialLimb (this.mProstheticPart.ProstheticPart.ItemID));
                this.mProstheticPart.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
		}

		/// <summary>
		/// Must run after every entity is loaded, because it looks items up by ID. An entity that
		/// is not an Item yields null through the as cast.
		/// </summary>
		public void OnSerializationComplete()
		{
			if (this.mHeldItemID != (uint)A.ConstantPool.GetInt32(68664)) {
				this.mHeldItem = GnomanEmpire.Instance.EntityManager.Entity (this.mHeldItemID) as Item;
			} else {
				this.mHeldItem = null;
			}
			
			if (this.mEquippedItemID != (uint)A.ConstantPool.GetInt32(68668)) {
				this.mEquippedItem = GnomanEmpire.Instance.EntityManager.Entity (this.mEquippedItemID) as Item;
			} else {
				this.mEquippedItem = null;
			}

            // Needs Body.Character, so it cannot run inside the loading constructor before the
            // character's template materials exist.
            if (this.mTemplateMaterialIndex >= A.ConstantPool.GetInt32(68672))
            {
                mMaterialID = this.Body.Character.TemplateMaterialIDs[mTemplateMaterialIndex];
            }

			// Both parts finish their own loading once this section's references are resolved.
			this.mBodyPart.OnSerializationComplete ();
			if (this.mProstheticPart != null)
			{
                this.mProstheticPart.OnSerializationComplete();
			}
			// Version-gated fixups for older saves: unequip items on sections with a given flag,
			// drop one body function for one part type, and repair automaton decoration tiles.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(68676))
			{
				if (((BodySectionStatus)this.mStatus).HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68680)))
				{
					if (this.mEquippedItem != null)
					{
						if (this.mBody.Unequip(this.mEquippedItem)) { };
					}
				}
			}

			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(68684))
			{
				if (this.mBodyPartID == ((BodyPartType)A.ConstantPool.GetInt32(68688)).ToString())
				{
					this.mBody.RemoveFunction((BodyFunction)A.ConstantPool.GetInt32(68692));
				}
			}

			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(68696))
			{
				if (this.mBody.Character is Automaton && this.mSectionTile != null)
				{
					this.mSectionTile.FixAutomatonDecorationTiles();
				}
			}
		}

		/// <summary>
		/// Clears the Body reference before deleting the parts. Any later call that uses mBody will
		/// fail, and child sections are not deleted here.
		/// </summary>
		public void OnDelete()
		{
			this.mBody = null;
			
			this.mBodyPart.OnDelete ();
			if (this.mProstheticPart != null) {
				this.mProstheticPart.OnDelete ();
			}
		}

		/// <summary>
		/// AddFunction, RegainFunction and LostFunction update the grip flag when the part's
		/// function matches, then forward the event to Body for body-wide bookkeeping.
		/// </summary>
		public void AddFunction(BodyPart bodyPart)
		{
			if ((int)bodyPart.Function == A.ConstantPool.GetInt32(68700))
			{
				this.mHasGrip = A.ConstantPool.GetInt32(68704) != 0;
			}
			this.mBody.AddFunction(bodyPart);
		}

		public void RegainFunction(BodyPart bodyPart)
		{
			if ((int)bodyPart.Function == A.ConstantPool.GetInt32(68708))
			{
				this.mHasGrip = A.ConstantPool.GetInt32(68712) != 0;
			}
			this.mBody.RegainFunction(bodyPart);
		}

		public void LostFunction(BodyPart bodyPart)
		{
			if ((int)bodyPart.Function == A.ConstantPool.GetInt32(68716))
			{
				this.mHasGrip = A.ConstantPool.GetInt32(68720) != 0;
			}

			this.mBody.LostFunction(bodyPart);

			// For two function values, each direct child's natural part is told that a part it
			// depends on was lost. This uses the child's mBodyPart field, whereas DamageFunction
			// goes through the BodyPart property.
			if ((int)bodyPart.Function == A.ConstantPool.GetInt32(68724) || (int)bodyPart.Function == A.ConstantPool.GetInt32(68728))
			{
				foreach (BodySection current in this.mConnectsTo)
				{
                    current.mBodyPart.DependantPartLost(bodyPart);
				}
			}
		}

		/// <summary>
		/// Reports the damage to Body first, then tells the current part of each direct child about
		/// it for two function values.
		/// </summary>
		public void DamageFunction(BodyPart bodyPart)
		{
			this.mBody.DamageFunction (bodyPart);

			if ((int)bodyPart.Function == A.ConstantPool.GetInt32(68732) || (int)bodyPart.Function == A.ConstantPool.GetInt32(68736))
			{
				foreach (BodySection current in this.mConnectsTo)
				{
					current.BodyPart.DependantPartDamaged(bodyPart);
				}
			}
		}

		/// <summary>
		/// Either of two status flags hides the function entirely; otherwise the current (natural
		/// or prosthetic) part answers.
		/// </summary>
		public bool HasFunction(BodyFunction function)
		{
			if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68740)) || 
			    this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68744)))
			{
				return false;
			}
			return this.BodyPart.HasFunction(function);
		}

		/// <summary>
		/// Checks only the immediate children, and each child applies its own status-flag check
		/// before consulting its part.
		/// </summary>
		public bool DirectlyConnectsToFunction(BodyFunction function)
		{
			if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68752)) || 
			    this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68756)))
			{
				return false;
			}

			foreach (BodySection current in this.mConnectsTo)
			{
				if (current.HasFunction(function))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Plays a positional sound only when both a Body and a Character exist, then logs this
		/// section's name. Damage goes through the armor path when an item is equipped and straight
		/// to the part otherwise, and CheckEffects finally updates status and blood loss.
		/// </summary>
		public void Damage(Attack attack, ref List<string> hitEffects)
		{
			if (this.mBody != null)
			{
				Character character = this.mBody.Character;
				if (character != null)
				{
					AudioManager audioManager = GnomanEmpire.Instance.AudioManager;
					string sfxIndex = GetSFXIndex (attack);
					Vector3 position = character.Position;
					audioManager.FireSFXEvent3D(sfxIndex, position);
				}
			}
			hitEffects.Add(string.Format("{0}", this.mName));

            if (this.mEquippedItem != null)
            {
                this.DamageEquipment(attack, A.ConstantPool.GetInt32(68772), ref hitEffects);
            }
            else
            {
                this.BodyPart.Damage(attack, A.ConstantPool.GetInt32(68776), ref hitEffects);
            }

			// Status flags and blood loss are derived from the part's wound state after damage,
			// never from the attack itself.
			this.CheckEffects();
		}

        /// <summary>
        /// Builds a sound key from the upper-cased damage type of one damage entry, a StringPool
        /// string, and the upper-cased material type of the armor, or of the body part when nothing
        /// is equipped.
        /// </summary>
        private string GetSFXIndex(Attack attack)
        {
            StringBuilder sfxIndex = new StringBuilder();

            sfxIndex.Append(attack.Damages[A.ConstantPool.GetInt32(68780)].mType.ToString().ToUpper());
            sfxIndex.Append(A.StringPool.GetString(13888));
            
            if (this.mEquippedItem != null)
            {
                sfxIndex.Append(GnomanEmpire.Instance.GameDefs.MaterialDef(this.mEquippedItem.MaterialID).Type.ToString().ToUpper()); 
            }
            else
            {
                sfxIndex.Append(this.BodyPart.MaterialProperty.Type.ToString().ToUpper()); 
            }

            return sfxIndex.ToString();
        }

        /// <summary>
        /// Resolves one damage entry against the equipped armor. Entries in attack.Damages are
        /// changed in place, so the caller's Attack carries the reduced amounts afterwards.
        /// </summary>
        public void DamageEquipment(Attack attack, int damageTypeIndex, ref List<string> hitEffects)
        {
            DamageType damageType = attack.Damages[damageTypeIndex].mType;
            int damageIndex = (int)damageType;
            float damage = attack.Damages[damageTypeIndex].mDamage;
            MaterialProperty materialDef = GnomanEmpire.Instance.GameDefs.MaterialDef(this.mEquippedItem.MaterialID);
            DamageProperty propertyDef = materialDef.DamageProperties[damageIndex];
            // The break threshold scales with material strength, item thickness and a quality
            // factor. For example, 10 × 2 × 1.5 gives 30.
            float breakAt = materialDef.Sustains * this.mEquippedItem.ItemDef.Thickness * this.DurabilityPercentageMultiplier();

            // Armor that is already broken gives no protection, so the full entry goes to the body
            // part.
            if (this.mEquippedItem.DamageTaken >= breakAt)
            {
                this.BodyPart.Damage(attack, damageTypeIndex, ref hitEffects);
                return;
            }

            // Only damage at or above Blocks gets through. For example, damage 10 against Blocks 4
            // leaves 6, and with PercentReceived 0.5 the armor takes 3.
            if (damage >= propertyDef.Blocks)
            {
                float mitigatedDamage = damage - propertyDef.Blocks;
                float damageToItem = mitigatedDamage * propertyDef.PercentReceived;
                
                this.mEquippedItem.DamageTaken += damageToItem;

                // A single hit at or above Break forces DamageTaken past breakAt, so the armor
                // breaks and the overflow equals damageToItem.
                if (damageToItem >= propertyDef.Break)
                {
                    this.mEquippedItem.DamageTaken = breakAt + damageToItem;
                }
                // For example, with breakAt 30, DamageTaken 28 plus 3 gives 31, so 1 point of
                // overflow replaces the entry's damage before the body part is hit.
                if (this.mEquippedItem.DamageTaken >= breakAt)
                {
                    hitEffects.Add(string.Format("The {0} has been destroyed by the attack, and the {1} is damaged.", AttackDef.DestroyString(attack.Damages[damageTypeIndex].mType), this.mEquippedItem.Name()));
                    // The body part must be damaged before Deconstruct and Unequip, which clear
                    // the armor this section is holding.
                    attack.Damages[damageTypeIndex].mDamage = this.mEquippedItem.DamageTaken - breakAt;
                    this.BodyPart.Damage(attack, damageTypeIndex, ref hitEffects);
                    this.mEquippedItem.Deconstruct();
                    this.mBody.Unequip(this.mEquippedItem);
                }
                else
                {
                    // The armor held, but the mitigated amount still reaches the part's function
                    // through it.
                    this.BodyPart.DamageFunctionThroughArmor(mitigatedDamage);
                    hitEffects.Add(string.Format("The {0} has been destroyed by the attack, and the {1} is damaged.", AttackDef.DamageString(attack.Damages[damageTypeIndex].mType), this.mEquippedItem.Name()));

                    // When the material passes some damage through, the body part receives
                    // mitigated × PercentTransfered. For example, 6 × 0.25 gives 1.5.
                    if (propertyDef.PercentTransfered > A.ConstantPool.GetSingle(68784))
                    {
                        attack.Damages[damageTypeIndex].mDamage = mitigatedDamage * propertyDef.PercentTransfered;
                        this.BodyPart.Damage(attack, damageTypeIndex, ref hitEffects);
                        return;
                    }
                    else
                    {
                        // Otherwise the method moves on to the next damage entry and recurses
                        // while an entry remains; past the last entry, nothing more happens.
                        damageTypeIndex += A.ConstantPool.GetInt32(68788);
                        if (damageTypeIndex < attack.Damages.Count)
                        {
                            this.DamageEquipment(attack, damageTypeIndex, ref hitEffects);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Fully blocked entries also move on to the next entry. The deflect message is
                // logged only when no entries remain.
                damageTypeIndex += A.ConstantPool.GetInt32(68792);
                if (damageTypeIndex < attack.Damages.Count)
                {
                    this.DamageEquipment(attack, damageTypeIndex, ref hitEffects);
                    return;
                }
                hitEffects.Add(string.Format("The {0} was able to deflect the attack.", this.mEquippedItem.Name()));
            }
        }

        /// <summary>
        /// Maps item quality to a factor from ConstantPool; any quality not listed, or having no
        /// item at all, uses its own fallback value.
        /// </summary>
        private float DurabilityPercentageMultiplier()
        {
            if (this.mEquippedItem == null)
            {
                return A.ConstantPool.GetSingle(68796);
            }

            switch (this.mEquippedItem.Quality)
            {
                case ItemQuality.Crude:
                    return A.ConstantPool.GetSingle(68800);
                case ItemQuality.Poor:
                    return A.ConstantPool.GetSingle(68804);
                case ItemQuality.Fine:
                    return A.ConstantPool.GetSingle(68808);
                case ItemQuality.Superior:
                    return A.ConstantPool.GetSingle(68812);
                case ItemQuality.Legendary:
                    return A.ConstantPool.GetSingle(68816);
                default:
                    return A.ConstantPool.GetSingle(68820);
            }
        }

		/// <summary>
		/// Heals the prosthetic part's wound and repairs the equipped item, handling each
		/// independently when present.
		/// </summary>
		public void RepairEquipment()
		{
			if (this.mProstheticPart != null)
			{
				this.mProstheticPart.HealWound();
			}

			if(this.mEquippedItem != null)
			{
				this.mEquippedItem.Repair();
			}
		}

        /// <summary>
        /// Turns the current part's wound state into status flags, one-time consequences and a new
        /// blood-loss rate.
        /// </summary>
        private void CheckEffects()
        {
            // Only limbs can become missing here. The flag check makes the miss, the sound and the
            // prosthetic removal happen once per section.
            if (this.mIsLimb)
            {
                if (this.BodyPart.IsSevered())
                {
                    if (!this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68824)))
                    {
                        this.SetMissing();
						// Artificial limbs are removed when a limb is severed
						if (this.BodyPart.ProstheticPart != null)
						{
							this.mBody.RemoveArtificialLimb(this.BodyPart.ProstheticPart);
						}

                        GnomanEmpire.Instance.AudioManager.FireSFXEvent3D(A.StringPool.GetString(41190), this.mBody.Character.Position);
                    }
                }
            }

            // These three flags are only ever added here; clearing them is left to UseBandage and
            // RepairDestroyedBodySection.
            if (this.BodyPart.IsBleeding())
            {
                this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(68828);
            }
            if (this.BodyPart.HasInternalBleeding())
            {
                this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(68832);
            }
            if (this.BodyPart.IsArteryStruck())
            {
                this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(68836);
            }
            // The once-only guard keeps repeated hits from lowering happiness or removing the
            // prosthetic again.
            if (this.BodyPart.IsCompletelyDestroyed())
            {
                if (!this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68840)))
                {
                    this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(68844);
                    this.BodyPart.Disable();
                    this.mBody.Character.Mind.AdjustHappiness(A.ConstantPool.GetSingle(68848));
					if (this.BodyPart.ProstheticPart != null)
					{
						this.mBody.RemoveArtificialLimb(this.BodyPart.ProstheticPart);
					}
                }
            }

            // Recomputed from the current counts rather than accumulated. For example, 2 bleeds
            // and 1 artery with factors 0.5 and 2 give 3.
            this.mBloodLossRate = A.ConstantPool.GetSingle(68852) * this.BodyPart.BleedingCount() + A.ConstantPool.GetSingle(68856) * this.BodyPart.DamagedArteriesCount();
        }

        /// <summary>
        /// Marks this section and its whole subtree, whatever the children's current status.
        /// Happiness is therefore adjusted once per section, so a limb with two child sections
        /// adjusts it three times.
        /// </summary>
        public void SetMissing()
        {
            this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(68860);
			this.mBody.Character.Mind.AdjustHappiness(A.ConstantPool.GetSingle(68864));
            this.BodyPart.Disable();
            // The equipped item is removed from the body unless the section's equip type equals
            // the ConstantPool value.
            if ((int)this.mEquipType != A.ConstantPool.GetInt32(68868))
            {
                if (this.mBody.Remove(this.mEquippedItem)) { };
            }
            foreach (BodySection current in this.mConnectsTo)
            {
                current.SetMissing();
            }
        }

        public void AddWeapon(Weapon weapon)
        {
            this.mBody.AddNaturalWeapon (weapon);
        }
        
        public void LoseWeapon(Weapon weapon)
        {
            this.mBody.LoseNaturalWeapon (weapon);
        }

        /// <summary>
        /// Carrying needs a grip, neither of two status flags, and an empty hand.
        /// </summary>
        public bool CanCarry()
        {
            if (!this.mHasGrip)
            {
                return false;
            }
            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68876)) || 
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68880)))
            {
                return false;
            }
            if (this.mHeldItem != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Silently does nothing when CanCarry fails, so callers must check CanCarry or HeldItem
        /// afterwards.
        /// </summary>
        public void CarryItem(Item item)
        {
            if (this.CanCarry())
            {
                this.mHeldItem = item;
            }
        }

        /// <summary>
        /// Clears only this reference; the item itself is not moved or placed anywhere here.
        /// </summary>
        public void DropItem()
        {
            this.mHeldItem = null;
        }

        /// <summary>
        /// Refuses when any of three status flags is set, the slot is taken, the item's slot equals
        /// the ConstantPool value, or the slot does not match this section's equip type.
        /// </summary>
        public bool CanEquip(Item item)
        {
            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68896)) ||
			    this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68900)) ||
			    this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68904)))
			{
				return false;
			}
            if (this.mEquippedItem != null)
            {
                return false;
            }
            ItemDef def = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            if ((int)def.EquipSlot == A.ConstantPool.GetInt32(68916))
            {
                return false;
            }
            if (this.EquipType != def.EquipSlot)
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// Spreads the item down through connected sections of the same equip type, so one item can
		/// cover a chain such as a limb and its child sections.
		/// </summary>
		public void Equip (Item item)
		{
			// Re-equipping the same item is a no-op, which also stops the recursion at sections
			// that already hold it.
			if (this.mEquippedItem == item)
			{
				return;
			}
			this.mEquippedItem = item;
			foreach (BodySection current in this.mConnectsTo)
			{
				if (current.EquipType == this.mEquipType)
				{
					current.Equip(item);
				}
			}
		}

		/// <summary>
		/// Clears only sections holding this exact item, so the spread stops at any section with a
		/// different item.
		/// </summary>
		public void Unequip (Item item)
		{
			if (this.mEquippedItem != item)
			{
				return;
			}
			this.mEquippedItem = null;
			foreach (BodySection current in this.mConnectsTo)
			{
				if (current.EquipType == this.mEquipType)
				{
					current.Unequip(item);
				}
			}
		}

		/// <summary>
		/// Clears the children first with this section's item, and only then drops this section's
		/// own reference.
		/// </summary>
		public void Unequip()
		{
			foreach (BodySection current in this.mConnectsTo)
			{
				if (current.EquipType == this.mEquipType)
				{
					current.Unequip(this.mEquippedItem);
				}
			}
			this.mEquippedItem = null;
		}

		/// <summary>
		/// Collects every equipped item in the subtree, removing each from the body. A
		/// multi-section item appears once, because unequipping it at the top also clears it from
		/// the same-type children before they are visited.
		/// </summary>
		public List<Item> UnequipAllAttached()
		{
			List<Item> items = new List<Item>();
			this.UnequipAllAttachedInternal(ref items);

			return items;
		}

		private void UnequipAllAttachedInternal(ref List<Item> items)
		{
            if (this.mEquippedItem != null)
			{
				mBody.Remove(this.mEquippedItem);
				items.Add(this.mEquippedItem);
                this.Unequip(this.mEquippedItem);
			}

			foreach (BodySection current in this.mConnectsTo)
			{
				current.UnequipAllAttachedInternal(ref items);
			}
		}

		/// <summary>
		/// Starts from the base count and adds the count of each child without the flag, so a
		/// flagged child excludes its whole subtree.
		/// </summary>
		public int CountSections()
		{
			int count = A.ConstantPool.GetInt32(68932);
			foreach (BodySection current in this.mConnectsTo)
			{
				if (!current.Status.HasFlag ((BodySectionStatus)A.ConstantPool.GetInt32(68936))) {
					count += current.CountSections ();
				}
			}
			return count;
		}

		/// <summary>
		/// Five status flags rule out bandaging; otherwise the current part decides from its
		/// wounds.
		/// </summary>
		public bool NeedsBandage()
		{
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68952)) ||
				this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68956)) ||
			    this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68960)))
			{
				return false;
			}
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68968)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68972)))
			{
				return false;
			}
            return this.BodyPart.NeedsBandage();
		}

		/// <summary>
		/// True exactly when one status flag is set.
		/// </summary>
		public bool NeedsCast()
		{
            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68980)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when one flag is set and another is not, none of three blocking flags is set,
		/// and ItemSettings maps this part ID to a real item rather than "Invalid".
		/// </summary>
		public bool NeedsArtificialLimb()
		{
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68984)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68988)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(68992)))
			{
				return false;
			}

            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69000)))
			{
                if (!this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69004)))
                {
                    return GnomanEmpire.Instance.GameDefs.ItemSettings.BodyPartToItemID(this.mBodyPartID) != "Invalid";
                }
			}
			return false;
		}

		public bool NeedsArtificialLimbRemoved()
		{
			return this.mNeedsArtificialLimbRemoved;
		}

		public void SetArtificialLimbToBeRemoved()
		{
			this.mNeedsArtificialLimbRemoved = true;
		}

        /// <summary>
        /// The blood-loss rate is reset even if the method later returns early.
        /// </summary>
        public void UseBandage()
        {
            this.mBloodLossRate = A.ConstantPool.GetSingle(69016);
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69020)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69024)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69028)))
			{
				this.mStatus &= (BodySectionStatus)A.ConstantPool.GetInt32(69032);
			}
			// Either of these flags stops the method before the status is replaced and the wound
			// healed.
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69036)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69040)))
			{
				return;
			}

            // The status is replaced outright by a ConstantPool value, not masked, so all earlier
            // flags are discarded.
            this.mStatus = (BodySectionStatus)A.ConstantPool.GetInt32(69044);
            this.BodyPart.HealWound();
        }

		/// <summary>
		/// Masks the status, masks again when any of three flags remains, then resets the blood
		/// loss and heals the current part.
		/// </summary>
		public void RepairDestroyedBodySection()
		{
			this.mStatus &= (BodySectionStatus)A.ConstantPool.GetInt32(69048);
			if(this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69052)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69056)) ||
                this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69060)))
			{
				this.mStatus &= (BodySectionStatus)A.ConstantPool.GetInt32(69064);
			}

            this.mBloodLossRate = A.ConstantPool.GetSingle(69068);
            this.BodyPart.HealWound();
		}

		/// <summary>
		/// A depth-first search that takes the first tile offset found; offset is left unchanged
		/// when the subtree has no tile.
		/// </summary>
		public bool GetOffset(ref Vector2 offset)
		{
			if(this.mSectionTile != null)
			{
				offset = this.mSectionTile.Offset;
				return true;
			}

			foreach (BodySection current in this.mConnectsTo)
			{
				if (current.GetOffset (ref offset))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends this subtree's body tiles in depth-first order. Unless getMissing is true, a
		/// section with the given flag skips itself and everything below it.
		/// </summary>
		public void GetTiles(ref List<BodySectionTiles> tiles, bool getMissing = false)
        {

			if(!getMissing)
			{
                if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69084)))
				{
					return;
				}
			}

			if (this.mSectionTile != null)
			{
                // While the section is flagged and a prosthetic exists, tiles built from the
                // prosthetic item's sprites replace the natural tile. If its sprite ID equals the
                // StringPool value, this section adds nothing.
                if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69088)) && this.mProstheticPart != null)
				{
                    ItemDef def = this.mProstheticPart.ProstheticPart.ItemDef;
					
                    if (def.EquippedSpriteID != A.StringPool.GetString(10836))
					{
                        MaterialProperty materialProperties = GnomanEmpire.Instance.GameDefs.MaterialDef(this.mProstheticPart.ProstheticPart.MaterialID);
                        Color color = new Color((int)materialProperties.Color.X, (int)materialProperties.Color.Y, (int)materialProperties.Color.Z, (int)materialProperties.Color.W);
						// The tint comes from the material color with each component cast to int.
						// The new tile copies the section tile's draw order and offset and is
						// mirrored for sections named with "Right".
						BodySectionTiles partTile = new BodySectionTiles(def.EquippedSpriteID, color, this.mName.Contains("Right"));
						partTile.DrawOrder = this.mSectionTile.DrawOrder;
						partTile.Offset = this.mSectionTile.Offset;
						
						tiles.Add (partTile);
						
						if (def.EquippedDetailSpriteID != A.StringPool.GetString(10836))
						{
                            BodySectionTiles detailTile = new BodySectionTiles(def.EquippedDetailSpriteID, SpriteDef.NoTintColor, this.mName.Contains("Right"));
							detailTile.DrawOrder = this.mSectionTile.DrawOrder;
							detailTile.Offset = this.mSectionTile.Offset;
							
							tiles.Add(detailTile);
						}
					}
				}
				else
				{
                    // Decorations are drawn only when nothing is equipped, so armor sprites are
                    // not layered over them.
                    this.mSectionTile.DrawDecorations = this.mEquippedItem == null;
					tiles.Add(this.mSectionTile);
				}
			}

			foreach (BodySection current in this.mConnectsTo)
			{
				current.GetTiles(ref tiles, getMissing);
			}
		}

		/// <summary>
		/// Same walk as GetTiles, but it adds equipped-item sprites. An item spread over several
		/// sections adds tiles for each covered section that has a tile.
		/// </summary>
		public void GetEquipmentTiles(ref List<BodySectionTiles> tiles, bool getMissing = false)
        {
			if(!getMissing)
			{
                if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69092)))
				{
					return;
				}
			}

			// Sections without a tile add nothing but still pass the call on to their children.
			if(this.mSectionTile != null && this.mEquippedItem != null)
			{
				GameDefs defs = GnomanEmpire.Instance.GameDefs;
				ItemDef itemDef = defs.ItemDef(this.mEquippedItem.ItemID);
				if(itemDef.EquippedSpriteID != A.StringPool.GetString(10836))
				{
					MaterialProperty materialProperties = defs.MaterialDef(this.mEquippedItem.MaterialID);
					Color color = new Color((int)materialProperties.Color.X, (int)materialProperties.Color.Y, (int)materialProperties.Color.Z, (int)materialProperties.Color.W);
					BodySectionTiles equippedTile = new BodySectionTiles(itemDef.EquippedSpriteID, color, this.mName.Contains("Right"));
					equippedTile.DrawOrder = this.mSectionTile.DrawOrder;
					equippedTile.Offset = this.mSectionTile.Offset;
					
					tiles.Add(equippedTile);
					
					if(itemDef.EquippedDetailSpriteID != A.StringPool.GetString(10836))
					{
						BodySectionTiles detailTile = new BodySectionTiles(itemDef.EquippedDetailSpriteID, SpriteDef.NoTintColor, this.mName.Contains("Right"));
						detailTile.DrawOrder = this.mSectionTile.DrawOrder;
						detailTile.Offset = this.mSectionTile.Offset;
						
						tiles.Add(detailTile);
					}
				}
			}

			foreach (BodySection current in this.mConnectsTo)
			{
				current.GetEquipmentTiles(ref tiles, getMissing);
			}
		}

		/// <summary>
		/// Adds one corpse tile per section holding an item. Flagged sections and their subtrees
		/// are always skipped, as there is no getMissing option.
		/// </summary>
		public void GetCorpseTiles(ref List<BodyPartEquipmentTile> tiles)
		{
            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69096)))
			{
				return;
			}
			
			if(this.mSectionTile != null && this.mEquippedItem != null)
			{
                this.mSectionTile.DrawDecorations = this.mEquippedItem == null;
                tiles.Add(new BodyPartEquipmentTile(this.mEquippedItem, this.mSectionTile, this.mName.Contains("Right")));
			}
			
			foreach (BodySection current in this.mConnectsTo)
			{
				current.GetCorpseTiles(ref tiles);
			}
		}

		/// <summary>
		/// Sums the quantities over the subtree. For example, 1 plus children of 2 and 3 gives 6.
		/// Without includeMissing, a flagged section returns the ConstantPool value and its
		/// children are not counted.
		/// </summary>
		public UInt32 TemplatePartsQuantity(bool includeMissing = false)
        {
			if(!includeMissing)
			{
                if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69100)))
				{
                    return (uint)A.ConstantPool.GetInt32(69104);
				}
			}
            UInt32 quantity = this.mTemplatePartsQuantity;

			foreach (BodySection current in this.mConnectsTo)
			{
                quantity += current.TemplatePartsQuantity(includeMissing);
			}

			return quantity;
		}

		#region Attached functions

        /// <summary>
        /// Installs a prosthetic here and then into matching child sections, taking the parts from
        /// the item's component history.
        /// </summary>
        public bool InstallArtificialPart (BodyPartDef bodyPartDef, Item item)
		{
            // Requires one status flag set and another not; otherwise nothing changes and false is
            // returned.
            if (!this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69108)) || this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69112)))
			{
				return false;
			}
            this.mStatus &= (BodySectionStatus)A.ConstantPool.GetInt32(69120);
            this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(69124);
			this.mMaterialID = item.MaterialID;
            this.mProstheticPart = new BodyPart(this, bodyPartDef, "", null, item);
			// Only an unparented item is attached to the character; an existing parent is kept.
			if (item.Parent == null)
			{
				item.Parent = this.mBody.Character;
			}

			GameDefs defs = GnomanEmpire.Instance.GameDefs;
			ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
			// For each child with a prosthetic item mapping, the first component with that item ID
			// is installed there. For example, an arm item built with a hand component fills the
			// hand section, and a child's false return is ignored.
			foreach (BodySection current in this.mConnectsTo)
			{
				string limbItemID = settings.BodyPartToItemID(current.BodyPartID);
				if (limbItemID != "Invalid")
				{
					foreach (Item currentLimb in item.History.Components)
					{
						if (currentLimb.ItemID == limbItemID)
						{
							current.InstallArtificialPart (defs.BodyPartDef (defs.ItemSettings.ItemIDToArtificialLimb (limbItemID)), currentLimb);
							break;
						}
					}
				}
			}
            return true;
		}

		/// <summary>
		/// Returns the removed prosthetic item, or null when none is installed, and restores the
		/// status flags so the natural part is current again.
		/// </summary>
		public Item RemoveArtificialPart()
		{
			if (this.mProstheticPart == null)
			{
				return null;
			}
			Item item = this.mProstheticPart.RemoveProstheticPart();
            this.mStatus &= (BodySectionStatus)A.ConstantPool.GetInt32(69132);
            this.mStatus |= (BodySectionStatus)A.ConstantPool.GetInt32(69136);
            this.mProstheticPart.OnDelete();
			this.mProstheticPart = null;
			this.mNeedsArtificialLimbRemoved = false;

			// The held item is dropped through the character, since a section without its
			// prosthetic is not treated as holding anything.
			if (this.mHeldItem != null) {
				if(this.mBody.Character.DropItem(this.mHeldItem)) { };
			}

			ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
			// Children whose installed prosthetic is a component of the removed item are removed
			// too; their returned items are discarded.
			foreach (BodySection current in this.mConnectsTo)
			{
				string limbItemID = settings.BodyPartToItemID(current.BodyPartID);
				if (limbItemID != "Invalid")
				{
					foreach (Item currentLimb in item.History.Components)
					{
						if (currentLimb == current.BodyPart.ProstheticPart)
						{
							current.RemoveArtificialPart();
							break;
						}
					}
				}
			}
			return item;
		}

		#endregion

		/// <summary>
		/// A single status flag decides between the prosthetic part and the natural one.
		/// </summary>
		private BodyPart GetCurrentBodyPart()
		{
            if (this.mStatus.HasFlag((BodySectionStatus)A.ConstantPool.GetInt32(69144)))
			{
				return this.mProstheticPart;
			}
			return this.mBodyPart;
		}
	}
}
