/*
 * Models one node of a creature's body as a tree of parts, each knowing its parent, its contained
 * parts, its material, an optional natural weapon and status flags. A part is built either fresh
 * from a BodyPartDef or read back from a save stream, and a loaded tree needs
 * OnSerializationComplete before use to resolve its prosthetic item, material and weapon
 * registration. Damage enters at an outer part, builds up against that part's material limit, and
 * passes inward to weighted-random contained parts. Losing, damaging or regaining a function is
 * reported to the owning BodySection, and losses can climb the parent chain.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// One body part plus its subtree of contained parts; most queries below recurse through
    /// mContains.
    /// </summary>
    public sealed class BodyPart
    {
        /// <summary>
        /// Display name, built as the modifier plus the definition name, e.g. "Left" and "Hand"
        /// give "Left Hand".
        /// </summary>
        private string mName;
        /// <summary>
        /// The definition this part was built from; the fresh constructor writes the natural
        /// weapon's MaterialID into this definition object.
        /// </summary>
        private BodyPartDef mBodyPart;
        /// <summary>
        /// Entity ID read from a save; 0 means no prosthetic and is resolved to an Item in
        /// OnSerializationComplete.
        /// </summary>
        private uint mProstheticPartID;
        private BodySection mBodySection;
        private MaterialProperty mMaterial;
        private Weapon mWeapon;
        /// <summary>
        /// Damage built up so far; once it reaches Sustains * Thickness the part is spent and later
        /// hits pass to contained parts.
        /// </summary>
        private float mSusceptibleDamage;
        private BodyFunction mFunction;
        private BodyPartProperty mProperties;
        /// <summary>
        /// Relative chance of this part being picked by its parent's GetHitBodyPart.
        /// </summary>
        private float mToHitWeight;
        /// <summary>
        /// Child parts in definition order, with symmetrical definitions taking two slots;
        /// Serialize and the load constructor depend on this order.
        /// </summary>
        private List<BodyPart> mContains;
        /// <summary>
        /// Parent part, or null at the top of a section's tree; used to push losses upward.
        /// </summary>
        private BodyPart mContainedBy;
        /// <summary>
        /// Flag set; flags are added with |= and cleared only by HealWound.
        /// </summary>
        private BodyPartStatus mStatus;
        /// <summary>
        /// Only filled while loading older saves, holding definitions skipped during reading that
        /// OnSerializationComplete rebuilds.
        /// </summary>
        private List<BodyPartDef> mHarvestedParts;
    
        private Item mProstheticPart;
        /// <summary>
        /// Per-part generator seeded from the game's shared Rand, used only for picking hit
        /// targets.
        /// </summary>
        private Random mRandom = new Random(GnomanEmpire.Instance.Rand.Next());
    
        /// <summary>
        /// Builds a fresh part and its whole subtree from the definition. A non-negative template
        /// index picks the material from the character's template list, or from the prosthetic
        /// item's history when an item is given. Symmetrical children get "Right" and "Left" in
        /// place of this part's modifier, others inherit it, and the prosthetic item is passed to
        /// every descendant.
        /// </summary>
        public BodyPart(BodySection section, BodyPartDef bodyPart, string nameModifier = "", BodyPart containedBy = null, Item item = null)
        {
            mName = nameModifier + (nameModifier != "" ? " " : "") + bodyPart.Name;
            mBodyPart = bodyPart;
            mBodySection = section;
            mProstheticPart = item;
            String materialID = bodyPart.MaterialID;
            if(bodyPart.TemplateMaterialIndex >= 0)
            {
                if(mProstheticPart == null)
                {
                    materialID = section.Body.Character.TemplateMaterialIDs[bodyPart.TemplateMaterialIndex];
                }
                else
                {
                    materialID = mProstheticPart.History.MaterialAtIndex(bodyPart.TemplateMaterialIndex);
                }
            }            
            mMaterial = GnomanEmpire.Instance.GameDefs.MaterialDef(materialID);
            mWeapon = null;
            // A natural weapon takes its material through the same template rule and is registered
            // with the section at once.
            if (bodyPart.NaturalWeapon != null)
            {
                if (bodyPart.NaturalWeapon.TemplateMaterialIndex >= 0)
                {
                    if(mProstheticPart == null)
                    {
                        bodyPart.NaturalWeapon.MaterialID = section.Body.Character.TemplateMaterialIDs[bodyPart.NaturalWeapon.TemplateMaterialIndex];
                    }
                    else
                    {
                        bodyPart.NaturalWeapon.MaterialID = mProstheticPart.History.MaterialAtIndex(bodyPart.NaturalWeapon.TemplateMaterialIndex);
                    }
                }
                mWeapon = new Weapon(bodyPart.NaturalWeapon);
                mBodySection.AddWeapon(mWeapon);
            }
            mSusceptibleDamage = 0.0f;
            mFunction = bodyPart.BodyFunction;
            // Fresh organic parts add their function; prosthetic parts are reported as regaining
            // it instead.
            if(mProstheticPart == null)
            {
                HasFunctionCharacter();
            }
            else
            {
                RegainFunctionCharacter();
            }
            mProperties = bodyPart.BodyProperties;
            mToHitWeight = bodyPart.ToHitWeight;
            mContains = new List<BodyPart>();
            mContainedBy = containedBy;
            foreach (BodyPartDef containedPart in bodyPart.ContainedParts)
            {
                if (containedPart.Symmetrical)
                {
                    mContains.Add(new BodyPart(mBodySection, containedPart, "Right", this, mProstheticPart));
                    mContains.Add(new BodyPart(mBodySection, containedPart, "Left", this, mProstheticPart));
                }
                else
                {
                    mContains.Add(new BodyPart(mBodySection, containedPart, nameModifier, this, mProstheticPart));
                }
            }
            mStatus = BodyPartStatus.OK;
        }
        /// <summary>
        /// Rebuilds a part from a save stream, reading fields in the order Serialize writes them
        /// and recursing into children as it goes. Material and prosthetic are left unresolved and
        /// no function is registered here, so OnSerializationComplete has to run afterwards.
        /// parentPartID is passed unchanged to every descendant.
        /// </summary>
        public BodyPart(BodySection section, string parentPartID, BodyPartDef bodyPart, BinaryReader reader, BodyPart containedBy = null)
        {
            mName = reader.ReadString();
            mBodyPart = bodyPart;
            mBodySection = section;
            // The prosthetic ID is only present in saves at or above this version; older saves
            // mean no prosthetic.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 0xC0D00017)
            {
                mProstheticPartID = reader.ReadUInt32();
            }
            else
            {
                mProstheticPartID = 0;
            }
            if (reader.ReadInt32() != 0)
            {
                mWeapon = new Weapon(reader);
            }
            // Older saves hold a length-prefixed float array here; it is read only to keep the
            // stream aligned, and the damage starts at zero.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 0xC0D00014)
            {
                float[] damageWeights = new float[reader.ReadInt32()];
                for (int i = 0; i < damageWeights.Length; ++i)
                {
                    damageWeights[i] = reader.ReadSingle();
                }
                mSusceptibleDamage = 0.0f;
            }
            else
            {
                mSusceptibleDamage = reader.ReadSingle();
            }
            mFunction = bodyPart.BodyFunction;
            mProperties = bodyPart.BodyProperties;
            mToHitWeight = bodyPart.ToHitWeight;
            mContains = new List<BodyPart>();
            mContainedBy = containedBy;
            foreach (BodyPartDef containedPart in bodyPart.ContainedParts)
            {
                // In older saves, Teeth under a gnome neck or head are not read from the stream;
                // they are recorded for OnSerializationComplete to recreate, and reading moves on
                // to the next sibling.
                if (GnomanEmpire.Instance.LoadingSaveVersion < 0xC0D00006)
                {
                    if (parentPartID == BodyPartType.GnomeNeck.ToString() || parentPartID == BodyPartType.GnomeHead.ToString())
                    {
                        if (containedPart.Name == "Teeth")
                        {
                            if (mHarvestedParts == null)
                            {
                                mHarvestedParts = new List<BodyPartDef>();
                            }
                            mHarvestedParts.Add(containedPart);
                            continue;
                        }
                    }
                }
                // A symmetrical definition reads two consecutive child records, matching the two
                // children Serialize writes.
                if (containedPart.Symmetrical)
                {
                    mContains.Add(new BodyPart(mBodySection, parentPartID, containedPart, reader, this));
                    mContains.Add(new BodyPart(mBodySection, parentPartID, containedPart, reader, this));
                }
                else
                {
                    mContains.Add(new BodyPart(mBodySection, parentPartID, containedPart, reader, this));
                }
            }
            // Status comes after the whole child subtree, mirroring Serialize.
            mStatus = (BodyPartStatus)reader.ReadInt32();
        }
        public BodyPartDef BodyPartDef
        {
            get
            {
                return mBodyPart;
            }
        }
        public BodySection BodySection
        {
            get
            {
                return mBodySection;
            }
        }
        public MaterialProperty MaterialProperty
        {
            get
            {
                return mMaterial;
            }
        }
        public Weapon Weapon
        {
            get
            {
                return mWeapon;
            }
        }
        public BodyFunction Function
        {
            get
            {
                return mFunction;
            }
        }
        public BodyPartProperty Properties
        {
            get
            {
                return mProperties;
            }
        }
        public float ToHitWeight
        {
            get
            {
                return mToHitWeight;
            }
        }
        public List<BodyPart> Contains
        {
            get
            {
                return mContains;
            }
            set
            {
                mContains = value;
            }
        }
        public BodyPartStatus Status
        {
            get
            {
                return mStatus;
            }
        }
        public Item ProstheticPart
        {
            get
            {
                return mProstheticPart;
            }
        }
        /// <summary>
        /// Finishes a loaded part once all entities exist, since the prosthetic is looked up by ID
        /// in the entity manager. Material is resolved with the same template rule as the fresh
        /// constructor. The weapon is registered only if the part is not severed. Then children are
        /// completed, and any deferred harvested definitions are rebuilt as fresh parts.
        /// </summary>
        public void OnSerializationComplete()
        {
            if(mProstheticPartID != 0)
            {
                mProstheticPart = GnomanEmpire.Instance.EntityManager.Entity(mProstheticPartID) as Item;
            }
            String materialID = mBodyPart.MaterialID;
            if(mBodyPart.TemplateMaterialIndex >= 0)
            {
                if(mProstheticPart == null)
                {
                    materialID = mBodySection.Body.Character.TemplateMaterialIDs[mBodyPart.TemplateMaterialIndex];
                }
                else
                {
                    materialID = mProstheticPart.History.MaterialAtIndex(mBodyPart.TemplateMaterialIndex);
                }
            }
            mMaterial = GnomanEmpire.Instance.GameDefs.MaterialDef(materialID);
            if (mWeapon != null)
            {
                mWeapon.OnSerializationComplete();
            }
            if (mWeapon != null && !mStatus.HasFlag(BodyPartStatus.SEVERED))
            {
                mBodySection.AddWeapon(mWeapon);
            }
            foreach (BodyPart contains in mContains)
            {
                contains.OnSerializationComplete();
            }
            // Each symmetrical deferred definition is inserted at its position in the definition's
            // ContainedParts, Right then Left; e.g. index 2 puts Right at 2 and Left at 3.
            // Non-symmetrical entries are dropped, and the list is cleared so this runs once.
            if (mHarvestedParts != null)
            {
                foreach (BodyPartDef containedPart in mHarvestedParts)
                {
                    int index = mBodyPart.ContainedParts.IndexOf(containedPart);
                    if (containedPart.Symmetrical)
                    {
                        mContains.Insert(index, new BodyPart(mBodySection, containedPart, "Right", this, null));
                        mContains.Insert(index + 1, new BodyPart(mBodySection, containedPart, "Left", this, null));
                    }
                }
                mHarvestedParts = null;
            }
        }
        /// <summary>
        /// Writes the name, the prosthetic ID (0 if none), a 1/0 weapon flag followed by the
        /// weapon, the damage float, each child depth-first, then status. It always writes the
        /// newest layout that the load constructor reads.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mName);
            if (mProstheticPart == null)
            {
                writer.Write((UInt32)0);
            }
            else
            {
                writer.Write(mProstheticPart.ID);
            }
            if (mWeapon == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(1);
                mWeapon.Serialize(writer);
            }
            writer.Write(mSusceptibleDamage);
            foreach (BodyPart contain in mContains)
            {
                contain.Serialize(writer);
            }
            writer.Write((int)mStatus);
        }
    
       	/// <summary>
       	/// After this, any call that reaches mBodySection, such as LoseFunction or HealWound, would
       	/// dereference null.
       	/// </summary>
       	public void OnDelete()
       	{
       		//We drop the reference to the body section in order to allow body 
       		//sections to be deallocated. 
       		mBodySection = null; 
       	}

        private void HasFunctionCharacter()
        {
            mBodySection.AddFunction(this);
        }
        private void RegainFunctionCharacter()
        {
            mBodySection.RegainFunction(this);
        }
        /// <summary>
        /// Sets SEVERED first so repeated or re-entrant calls return early, then drops the weapon
        /// from the section, tells the parent, and reports the loss to the section. Children keep
        /// their own status.
        /// </summary>
        private void LoseFunction()
        {
            if (mStatus.HasFlag(BodyPartStatus.SEVERED))
            {
                return;
            }
            mStatus |= BodyPartStatus.SEVERED;
            if (mWeapon != null)
            {
                mBodySection.LoseWeapon(mWeapon);
            }
            if (mContainedBy != null)
            {
                mContainedBy.ContainedPartLost(this);
            }
            mBodySection.LostFunction(this);
        }
        private void DamageFunctionCharacter()
        {
            mBodySection.DamageFunction(this);
        }

        //Determines if this body part has a specified function.
        public bool HasFunction(BodyFunction function)
        {
            if(mStatus.HasFlag(BodyPartStatus.SEVERED) || mStatus.HasFlag(BodyPartStatus.DESTROYED))
            {
                return false;
            }
            if (mFunction == function)
            {
                return true;
    		}
    		foreach(BodyPart bodyPart in mContains)
    		{
    		    if(bodyPart.HasFunction(function))
    		    {
    		        return true;
    		    }
    		}
    		return false;
        }
        /// <summary>
        /// Collects matching parts depth-first, parent before children; unlike HasFunction it
        /// ignores status, so severed parts are included.
        /// </summary>
        public void GetBodyPartsWithFuction(BodyFunction bodyFunction, ref List<BodyPart> bodyParts)
        {
            if (mFunction == bodyFunction)
            {
                bodyParts.Add(this);
            }
            foreach (BodyPart bodyPart in mContains)
            {
                bodyPart.GetBodyPartsWithFuction(bodyFunction, ref bodyParts);
            }
        }
    
        /// <summary>
        /// Only the loss of a Structure or Motor child matters. A parent whose own function is
        /// Grip, Stand, Motor or Wing then loses its function and forwards the original part
        /// upward; e.g. a Structure bone lost in a Grip hand disables the hand, and then the arm if
        /// it is Motor. Any other parent function ends the chain.
        /// </summary>
        private void ContainedPartLost(BodyPart part)
        {
            if (part.mFunction != BodyFunction.Structure && part.mFunction != BodyFunction.Motor)
            {
                return;
            }
            switch (mFunction)
            {
                case BodyFunction.Grip:
                case BodyFunction.Stand:
                case BodyFunction.Motor:
                case BodyFunction.Wing:
                    LoseFunction();
                    if (mContainedBy != null)
                    {
                        mContainedBy.ContainedPartLost(part);
                    }
                    break;
            }
        }
        /// <summary>
        /// Every Sight part in this subtree loses its function.
        /// </summary>
        public void DependantPartLost(BodyPart bodyPart)
        {
            if (mFunction == BodyFunction.Sight)
            {
                LoseFunction();
            }
            foreach(BodyPart containedPart in mContains)
            {
                containedPart.DependantPartLost(bodyPart);
            }
        }
        /// <summary>
        /// Every Sight part in this subtree reports function damage to the section.
        /// </summary>
        public void DependantPartDamaged(BodyPart bodyPart)
        {
            if (mFunction == BodyFunction.Sight)
            {
                DamageFunctionCharacter();
            }
            foreach (BodyPart containedPart in mContains)
            {
                containedPart.DependantPartDamaged(bodyPart);
            }
        }
        /// <summary>
        /// Applies one damage entry of an attack to this part. A spent part passes the whole attack
        /// to a random child. Damage that is zero or below the material's Blocks value moves on to
        /// the attack's next damage entry, or reports "untouched" after the last. Otherwise the
        /// damage builds up and either destroys the part or damages it. The attack's Damages
        /// entries are overwritten in place before being passed inward, so the caller sees the
        /// changed values.
        /// </summary>
        public void Damage(Attack attack, int damageTypeIndex, ref List<string> hitEffects)
        {
            DamageType dmgType = attack.Damages[damageTypeIndex].mType;
            int index = (int)dmgType;
            float inputDamage = attack.Damages[damageTypeIndex].mDamage;
            DamageProperty dmgProperty = mMaterial.DamageProperties[index];
            
            // e.g. Sustains 10 and Thickness 0.5 give a limit of 5.
            float maxAllowableDamange = mMaterial.Sustains * mBodyPart.Thickness;
            
            if((mSusceptibleDamage) >= maxAllowableDamange)
            {
                BodyPart containBody = GetHitBodyPart();
                if (containBody != null)
                {
                    containBody.Damage(attack, damageTypeIndex, ref hitEffects);
                }
            }
            else if(inputDamage > 0 && inputDamage >= dmgProperty.Blocks)
            {
                // e.g. input 10, Blocks 2 and PercentReceived 0.5 give excess 8 and add 4 to the
                // built-up damage.
                float excessDamage = inputDamage - dmgProperty.Blocks;
                float transferedDamage = excessDamage * dmgProperty.PercentReceived;
                mSusceptibleDamage += transferedDamage;
                    
                // A single hit at or above Break pushes the total past the limit, so the part is
                // always destroyed below.
                if (transferedDamage >= dmgProperty.Break)
                {
                    mSusceptibleDamage = maxAllowableDamange + transferedDamage;
                }
                //if received damage reaches maxAllowableDamage, destroy body part
                if(mSusceptibleDamage >= maxAllowableDamange)
                {
                    // Destruction marks the part severed first, then adds wound flags chosen by
                    // damage type and part properties.
                    LoseFunction();
                    
                    if(dmgType == DamageType.Blunt)
                    {
                        mStatus |= BodyPartStatus.BROKEN;
                    }
                    if(dmgType == DamageType.Slash)
                    {
                        mStatus |= BodyPartStatus.MAIMED;
                    }
                    if (dmgType == DamageType.Pierce || dmgType == DamageType.Slash)
                    {
                        if (mProperties.HasFlag(BodyPartProperty.HasBlood))
                        {
                            mStatus |= BodyPartStatus.BLEEDING;
                        }
                        if (mProperties.HasFlag(BodyPartProperty.HasArtery))
                        {
                            mStatus |= BodyPartStatus.ARTERY;
                        }
                    }
                    // The ailment is added only when the attack carries the virus, the part is
                    // Zombiable and the victim's race is a carrier; destruction passes 2.0 where
                    // plain damage passes 4.0.
                    if(attack.StatusEffect == WeaponStatusEffectType.ZombieVirus)
                    {
                        if(mProperties.HasFlag(BodyPartProperty.Zombiable))
                        {
                            if(mBodySection.Body.Character.RaceDef.ZombieVirusCarrier)
                            {
                                mBodySection.Body.AddStatusAilment(HealthStatusAilment.ZombieVirus, 2.0f, 0.0f, true);
                            }
                        }
                    }
                    // A slashed claw with a live child to hit builds a one-off slash weapon from
                    // this part's name and material and strikes that child with it.
                    BodyPart containBody = GetHitBodyPart();
                    bool clawRipped = false;
                    if (dmgType == DamageType.Slash && containBody != null)
                    {
                        if(mProperties.HasFlag(BodyPartProperty.Claw))
                        {
                            hitEffects.Add(string.Format("The {0} is ripped off!", mName));
                            NaturalWeaponDef claw = new NaturalWeaponDef();
                            claw.Name = mName;
                            claw.Size = 0.25f;
                            claw.MaterialID = mMaterial.ID;

                            WeaponDef weaponDef = new WeaponDef();
                            weaponDef.Point = 0.25f;
                            AttackDef attackDef = new AttackDef();
                            attackDef.Verb = "Claw at";
                            attackDef.AttackType = AttackType.HandToHand;
                            attackDef.DamageTypes = new DamageType[] {DamageType.Slash};
                            weaponDef.AttackMoves = new AttackDef[] { attackDef };
                            claw.WeaponDef = weaponDef;

                            Weapon weapon = new Weapon(claw);

                            Attack newAttack = new Attack(weapon, attackDef, 0, 0);
                            hitEffects.Add(string.Format("The {0} is ripped from the {1}!",attackDef.Verb, containBody.mName));
                            containBody.Damage(newAttack, 0, ref hitEffects);
                            clawRipped = true;
                        }
                    }
                    if (!clawRipped)
                    {
                        hitEffects.Add(string.Format("The {0} is ripped from the {1}!", AttackDef.DestroyString(attack.Damages[damageTypeIndex].mType), mName));
                    }
                    // Overflow is total minus limit; e.g. limit 5 and total 7 pass 2 inward. After
                    // a Break hit the overflow equals that hit's transferred damage. A ripped
                    // claw's child takes both this and the claw strike.
                    if(containBody != null)
                    {
                        attack.Damages[damageTypeIndex].mDamage = (mSusceptibleDamage - maxAllowableDamange);
                        containBody.Damage(attack, damageTypeIndex, ref hitEffects);
                    }
                }
                else
                {
                    // Damage that does not destroy still marks the part broken or maimed when its
                    // properties allow.
                    if(dmgType == DamageType.Blunt || dmgType == DamageType.Slash)
                    {
                        if(mProperties.HasFlag(BodyPartProperty.Splinters))
                        {
                            mStatus |= BodyPartStatus.BROKEN;
                        }
                        if(mProperties.HasFlag(BodyPartProperty.Maims))
                        {
                            mStatus |= BodyPartStatus.MAIMED;
                        }
                    }
                    if(attack.StatusEffect == WeaponStatusEffectType.ZombieVirus)
                    {
                        if(mProperties.HasFlag(BodyPartProperty.Zombiable))
                        {
                            if(mBodySection.Body.Character.RaceDef.ZombieVirusCarrier)
                            {
                                mBodySection.Body.AddStatusAilment(HealthStatusAilment.ZombieVirus, 4.0f, 0.0f, true);
                            }
                        }
                    }
                    DamageFunctionCharacter();
                    hitEffects.Add(string.Format("The {0} is damaged!",AttackDef.DamageString(attack.Damages[damageTypeIndex].mType),mName));
                    // With a non-zero PercentTransfered part of the excess reaches a random child,
                    // e.g. excess 8 at 0.25 passes 2; otherwise the attack's next damage entry is
                    // applied to this same part.
                    if(dmgProperty.PercentTransfered > 0.0f)
                    {
                        BodyPart containBody = GetHitBodyPart();
                        if(containBody != null)
                        {
                            attack.Damages[damageTypeIndex].mDamage = excessDamage * dmgProperty.PercentTransfered;
                            containBody.Damage(attack, damageTypeIndex, ref hitEffects);
                        }
                    }
                    else
                    {
                        damageTypeIndex++;
                        if(damageTypeIndex < attack.Damages.Count)
                        {
                            Damage(attack, damageTypeIndex, ref hitEffects);
                        }
                    }
                }
            }else{
                // Blocked or zero damage tries the attack's next damage entry on this part.
                damageTypeIndex++;
                if(damageTypeIndex < attack.Damages.Count){
                    Damage(attack, damageTypeIndex, ref hitEffects);
                }else{
                    hitEffects.Add(string.Format("The {0} is untouched!",mName));
                }
            }
        }
        /// <summary>
        /// Pierce-only path that reports function damage without adding to the built-up damage.
        /// Like Damage, it skips a spent part, needs damage at or above Blocks, and passes inward
        /// either the PercentTransfered share of the excess or, when that share is zero, whatever
        /// received damage exceeds the limit; e.g. received 7 against a limit of 5 passes 2.
        /// </summary>
        public void DamageFunctionThroughArmor(float damage)
        {
            DamageProperty dmgProperty = mMaterial.DamageProperties[(int)DamageType.Pierce];
            float maxAllowableDamange = mMaterial.Sustains * mBodyPart.Thickness;

            if ((mSusceptibleDamage) >= maxAllowableDamange)
            {
                BodyPart containBody = GetHitBodyPart();
                if (containBody != null)
                {
                    containBody.DamageFunctionThroughArmor(damage);
                }
            }
            else if (damage > 0 && damage >= dmgProperty.Blocks)
            {
                float excessDamage = damage - dmgProperty.Blocks;
                float transferedDamage = excessDamage * dmgProperty.PercentReceived;
                DamageFunctionCharacter();
                if (dmgProperty.PercentTransfered > 0)
                {
                    BodyPart containBody = GetHitBodyPart();
                    if (containBody != null)
                    {
                        containBody.DamageFunctionThroughArmor(excessDamage * dmgProperty.PercentTransfered);
                    }
                }
                else if(transferedDamage > maxAllowableDamange)
                {
                    BodyPart containBody = GetHitBodyPart();
                    if (containBody != null)
                    {
                        containBody.DamageFunctionThroughArmor(transferedDamage - maxAllowableDamange);
                    }
                }
            }
        }

        //returns a random body part from this body part, factoring in the ToHitWeight
        private BodyPart GetHitBodyPart()
        {
            float toHitTotal = 0.0f;
            foreach (BodyPart bodyPart in mContains)
            {
                if (!bodyPart.IsSevered() && !bodyPart.IsCompletelyDestroyed())
                {
                    toHitTotal += bodyPart.ToHitWeight;
                }
            }
            float randomToHit = (float)mRandom.NextDouble() * toHitTotal;
            float currValue = 0.0f;
            foreach (BodyPart bodyPart in mContains)
            {
                if (!bodyPart.IsSevered() && !bodyPart.IsCompletelyDestroyed())
                {
                    currValue += bodyPart.ToHitWeight;
                    if (randomToHit < currValue)
                    {
                        return bodyPart;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Fraction of the limit used, 1 or more meaning spent; a zero limit makes this infinity or
        /// NaN.
        /// </summary>
        public float DamageLevel(DamageType damageType)
        {
            float maxAllowableDamange = mMaterial.Sustains * mBodyPart.Thickness;
            return mSusceptibleDamage / maxAllowableDamange;
        }
        /// <summary>
        /// Marks this part and every descendant severed, each reporting its own loss.
        /// </summary>
        public void Disable()
        {
            LoseFunction();
            foreach (BodyPart bodyPart in mContains)
            {
                bodyPart.Disable();
            }
        }
        /// <summary>
        /// True only when this part and every descendant are severed, so a lost part with intact
        /// children still counts as present for hit picking.
        /// </summary>
        public bool IsSevered()
        {
            if (mStatus.HasFlag(BodyPartStatus.SEVERED))
            {
                foreach (BodyPart bodyPart in mContains)
                {
                    if (!bodyPart.IsSevered())
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// True if any part in the subtree has BLEEDING.
        /// </summary>
        public bool IsBleeding()
        {
            if (mStatus.HasFlag(BodyPartStatus.BLEEDING))
            {
                return true;
            }
            foreach (BodyPart bodyPart in mContains)
            {
                if (bodyPart.IsBleeding())
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsArteryStruck()
        {
            if (mStatus.HasFlag(BodyPartStatus.ARTERY))
            {
                return true;
            }
            foreach (BodyPart bodyPart in mContains)
            {
                if (bodyPart.IsArteryStruck())
                {
                    return true;
                }
            }
            return false;
        }
        public bool HasInternalBleeding()
        {
            if (mStatus.HasFlag(BodyPartStatus.BLEEDING))
            {
                return true;
            }
            foreach (BodyPart bodyPart in mContains)
            {
                if (bodyPart.IsBleeding())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Counts parts in the subtree with BLEEDING, one per part.
        /// </summary>
        public int BleedingCount()
        {
            int count = 0;
            if (mStatus.HasFlag(BodyPartStatus.BLEEDING))
            {
                count += 1;
            }
            foreach (BodyPart bodyPart in mContains)
            {
                count += bodyPart.BleedingCount();
            }
            return count;
        }
        public int DamagedArteriesCount()
        {
            int count = 0;
            if (mStatus.HasFlag(BodyPartStatus.ARTERY))
            {
                count += 1;
            }
            foreach (BodyPart bodyPart in mContains)
            {
                count += bodyPart.DamagedArteriesCount();
            }
            return count;
        }
        /// <summary>
        /// Same shape as IsSevered, using DESTROYED.
        /// </summary>
        public bool IsCompletelyDestroyed()
        {
            if (mStatus.HasFlag(BodyPartStatus.DESTROYED))
            {
                foreach (BodyPart bodyPart in mContains)
                {
                    if (!bodyPart.IsCompletelyDestroyed())
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sums the harvest quantity of each part that is not destroyed and names an item other
        /// than "none". Children are counted even under a destroyed parent, matching HarvestItems.
        /// </summary>
        public int CountHarvestedItems()
        {
            int count = 0;
            if (!mStatus.HasFlag(BodyPartStatus.DESTROYED))
            {
                if (mBodyPart.HarvestedItem != "none")
                {
                    count += mBodyPart.HarvestedQuantity;
                }
            }
            foreach (BodyPart bodyPart in mContains)
            {
                count += bodyPart.CountHarvestedItems();
            }
            return count;
        }
        /// <summary>
        /// Creates items at the origin using the definition's MaterialID, not the template-resolved
        /// material; the count matches CountHarvestedItems.
        /// </summary>
        public void HarvestItems(ref List<Item> harvestedItems)
        {
            if (!mStatus.HasFlag(BodyPartStatus.DESTROYED))
            {
                if (mBodyPart.HarvestedItem != "none")
                {
                    for (int i = 0; i < mBodyPart.HarvestedQuantity; ++i)
                    {
                        Item item = new Item(Vector3.Zero, mBodyPart.HarvestedItem, mBodyPart.MaterialID);
                        harvestedItems.Add(item);
                    }
                }
            }
            foreach (BodyPart bodyPart in mContains)
            {
                bodyPart.HarvestItems(ref harvestedItems);
            }
        }
        /// <summary>
        /// A severed part reports false for its whole subtree; otherwise any wound flag, any
        /// built-up damage, or a child in need returns true.
        /// </summary>
        public bool NeedsBandage()
        {
            if (mStatus.HasFlag(BodyPartStatus.SEVERED))
            {
                return false;
            }
            if (mStatus.HasFlag(BodyPartStatus.BLEEDING) || mStatus.HasFlag(BodyPartStatus.ARTERY) || mStatus.HasFlag(BodyPartStatus.NEEDSBANDAGE))
            {
                return true;
            }
            if (DamageLevel(DamageType.Blunt) > 0 || DamageLevel(DamageType.Pierce) > 0 || DamageLevel(DamageType.Slash) > 0)
            {
                return true;
            }
            foreach(BodyPart bodyPart in mContains)
            {
                if(bodyPart.NeedsBandage())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A destroyed part stops here and its children stay unhealed. A severed part gets its
        /// weapon and function back first. All status flags and damage are then cleared,
        /// recursively.
        /// </summary>
        public void HealWound()
        {
            if (mStatus.HasFlag(BodyPartStatus.DESTROYED))
            {
                return;
            }
            if (mStatus.HasFlag(BodyPartStatus.SEVERED))
            {
                if (mWeapon != null)
                {
                    mBodySection.AddWeapon(mWeapon);
                }
                RegainFunctionCharacter();
            }
            mStatus = BodyPartStatus.OK;
            mSusceptibleDamage = 0.0f;
            foreach (BodyPart bodyPart in mContains)
            {
                bodyPart.HealWound();
            }
        }
    
        /// <summary>
        /// Severs this part, repeats the removal through children while ignoring their results, and
        /// detaches the item from a character parent. mProstheticPart keeps referencing the item.
        /// </summary>
        public Item RemoveProstheticPart()
        {
           if(mProstheticPart == null)
           {
                return null;
           }
           
           LoseFunction();
           
           foreach(BodyPart bodyPart in mContains)
           {
                bodyPart.RemoveProstheticPart();
           }
           if(mProstheticPart.Parent is Character)
           {
                mProstheticPart.Parent = null;
           }
           return mProstheticPart;
        }
    }
}
