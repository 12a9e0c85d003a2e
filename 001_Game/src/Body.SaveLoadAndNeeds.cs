/*
 * Writes a body's state to a binary stream and, after a load, turns the saved entity IDs back into
 * live objects. The rest of the file is read-only views over hunger, thirst, rest, oxygen and
 * recovery values. Serialize writes fields in exactly the order the reader constructor in Body.cs
 * reads them, so the two must change together. Loading takes two steps: the reader constructor
 * keeps character and item references as IDs. OnSerializationComplete then runs once, after the
 * entity manager holds every entity, to resolve those IDs and discard the ID lists. The need
 * properties compare against thresholds on m_Character.RaceDef, so they require a resolved
 * character.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;

namespace Game
{
    public sealed partial class Body
    {
        public void Serialize(BinaryWriter writer)
        {
            // The owner's ID comes first and is read back into m_LoadIndex. GameEntity.INVALID is
            // written when the body has no character.
            if (this.m_Character == null)
            {
                writer.Write(GameEntity.INVALID);
            }
            else
            {
                writer.Write(this.m_Character.ID);
            }
            // No count is written before the sections. The reader passes the stream into a single
            // BodySection built from the definition's main body, so what these calls write must be
            // exactly what that construction reads.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection p = enumerator.Current;
                    p.Serialize(writer);
                }
            }
            writer.Write(this.m_RaceVisualIndex);
            // Color channels are bytes, so each colour takes four bytes. The reader reads them
            // back with ReadByte in the same R, G, B, A order.
            writer.Write(this.m_SkinColor.R);
            writer.Write(this.m_SkinColor.G);
            writer.Write(this.m_SkinColor.B);
            writer.Write(this.m_SkinColor.A);
            writer.Write(this.m_HairColor.R);
            writer.Write(this.m_HairColor.G);
            writer.Write(this.m_HairColor.B);
            writer.Write(this.m_HairColor.A);
            writer.Write(this.m_IsDead);
            // Only the effect values are written. The reader keys each one by its own Ailment, so
            // two entries sharing an Ailment would make loading throw.
            writer.Write(this.m_StatusEffects.Count);
            using (Dictionary<HealthStatusAilment, HealthStatusEffect>.Enumerator enumerator2 = this.m_StatusEffects.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    KeyValuePair<HealthStatusAilment, HealthStatusEffect> statusEffect = enumerator2.Current;
                    statusEffect.Value.Serialize(writer);
                }
            }
            writer.Write(this.m_BloodLevel);
            writer.Write(this.m_BleedingLevel);
            writer.Write(this.m_OxygenLevel);
            writer.Write(this.m_IsSleeping);
            writer.Write(this.m_RestLevel);
            writer.Write(this.m_DigestionLevel);
            writer.Write(this.m_AwakeLevelFatigued);
            writer.Write(this.m_HungerLevel);
            writer.Write(this.m_ThirstLevel);
            writer.Write(this.m_BodyFunctions.Count);
            // Keys are written as int and cast back to BodyFunction on load, so renumbering that
            // enum changes what old saves mean.
            foreach (KeyValuePair<BodyFunction, int> bodyFunction in this.m_BodyFunctions)
            {
                writer.Write((int)bodyFunction.Key);
                writer.Write(bodyFunction.Value);
            }
            writer.Write(this.m_BodyFunctionsModifiers.Count);
            foreach (KeyValuePair<BodyFunction, int> modifier in this.m_BodyFunctionsModifiers)
            {
                writer.Write((int)modifier.Key);
                writer.Write(modifier.Value);
            }
            writer.Write(this.m_BodyFunctionAlerts.Count);
            using (Dictionary<BodyFunction, bool>.Enumerator enumerator3 = this.m_BodyFunctionAlerts.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    KeyValuePair<BodyFunction, bool> alert = enumerator3.Current;
                    writer.Write((int)alert.Key);
                    writer.Write(alert.Value);
                }
            }
            writer.Write(this.m_BodyFunctionCritical.Count);
            using (Dictionary<BodyFunction, bool>.Enumerator enumerator4 = this.m_BodyFunctionCritical.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    KeyValuePair<BodyFunction, bool> critical = enumerator4.Current;
                    writer.Write((int)critical.Key);
                    writer.Write(critical.Value);
                }
            }
            // Held, equipped and to-drop items are saved only as entity IDs.
            // OnSerializationComplete maps them back through the entity manager, and the items'
            // own state is not written here.
            writer.Write(this.m_HeldItems.Count);
            using (List<Item>.Enumerator enumerator5 = this.m_HeldItems.GetEnumerator())
            {
                while (enumerator5.MoveNext())
                {
                    Item onHand = enumerator5.Current;
                    writer.Write(onHand.ID);
                }
            }
            // Weapons, unlike items, write their own state and are rebuilt with new
            // Weapon(reader).
            writer.Write(this.m_HeldWeapons.Count);
            using (List<Weapon>.Enumerator enumerator6 = this.m_HeldWeapons.GetEnumerator())
            {
                while (enumerator6.MoveNext())
                {
                    Weapon weapon = enumerator6.Current;
                    weapon.Serialize(writer);
                }
            }
            writer.Write(this.m_EquippedItems.Count);
            using (List<Item>.Enumerator enumerator7 = this.m_EquippedItems.GetEnumerator())
            {
                while (enumerator7.MoveNext())
                {
                    Item equip = enumerator7.Current;
                    writer.Write(equip.ID);
                }
            }
            writer.Write(this.m_ItemsToDrop.Count);
            using (List<Item>.Enumerator enumerator8 = this.m_ItemsToDrop.GetEnumerator())
            {
                while (enumerator8.MoveNext())
                {
                    Item piercing = enumerator8.Current;
                    writer.Write(piercing.ID);
                }
            }
            writer.Write(this.m_ProductionLevels.Count);
            using (List<float>.Enumerator enumerator9 = this.m_ProductionLevels.GetEnumerator())
            {
                while (enumerator9.MoveNext())
                {
                    float productionLevel = enumerator9.Current;
                    writer.Write(productionLevel);
                }
            }
            writer.Write(this.m_PregnancyStage);
            writer.Write(this.m_ReadyToMate);
            writer.Write(this.m_CombatValue);
            writer.Write(this.m_DodgeRecovery);
            writer.Write(this.m_PickupRecovery);
            // No count is written here. For version 80 and later, the reader reads one (slot, ID)
            // pair per entry in its own m_EquipmentSlotItems, so this dictionary must hold the
            // same slots that loading registers from the body definition. An empty slot is written
            // as INVALID.
            using (Dictionary<EquipmentType, Item>.Enumerator enumerator10 = this.m_EquipmentSlotItems.GetEnumerator())
            {
                while (enumerator10.MoveNext())
                {
                    KeyValuePair<EquipmentType, Item> item = enumerator10.Current;
                    writer.Write((int)item.Key);
                    if (item.Value == null)
                    {
                        writer.Write(GameEntity.INVALID);
                    }
                    else
                    {
                        writer.Write(item.Value.ID);
                    }
                }
            }
            // These two flags come last because the reader reads them only for save version 38 and
            // later.
            writer.Write(this.m_LookingForFood);
            writer.Write(this.m_LookingForDrink);
        }

        public void OnSerializationComplete()
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // m_LoadIndex holds the ID that Serialize wrote first. If that entity is not a
            // Character, `as` yields null.
            this.m_Character = (entityManager.Entity(this.m_LoadIndex) as Character);
            // Any ID whose entity is not an Item is skipped, so the rebuilt list can be shorter
            // than the saved one. The ID lists are set to null afterwards, so this method works
            // only once, and only on a body made by the reader constructor, whose lists are
            // non-null.
            foreach (uint heldItemID in this.m_HeldItemIDs)
            {
                GameEntity entity = entityManager.Entity(heldItemID);
                Item item = entity as Item;
                if (item != null)
                {
                    this.m_HeldItems.Add(item);
                }
            }
            this.m_HeldItemIDs = null;
            foreach (uint equippedItemID in this.m_EquippedItemIDs)
            {
                GameEntity entity = entityManager.Entity(equippedItemID);
                Item item = entity as Item;
                if (item != null)
                {
                    // Penalties are not saved. They are summed here from each resolved equipped
                    // item, starting from the field's default of 0 on a freshly read body.
                    this.m_MovementPenalty += item.MovementPenalty();
                    this.m_JobPenalty += item.JobPenalty();
                    this.m_EquippedItems.Add(item);
                }
            }
            this.m_EquippedItemIDs = null;
            foreach (uint droppedItemID in this.m_ItemsToDropIDs)
            {
                GameEntity entity = entityManager.Entity(droppedItemID);
                Item item = entity as Item;
                if (item != null)
                {
                    this.m_ItemsToDrop.Add(item);
                }
            }
            this.m_ItemsToDropIDs = null;
            foreach (BodySection p in this.m_BodySections)
            {
                p.OnSerializationComplete();
            }
            // Each weapon finishes its own loading before the loop below reads its Item.
            using (List<Weapon>.Enumerator enumerator6 = this.m_HeldWeapons.GetEnumerator())
            {
                while (enumerator6.MoveNext())
                    enumerator6.Current.OnSerializationComplete();
            }
            // The index is advanced by hand because RemoveAt shifts later weapons down. For
            // example, with [A, B] where A has a null Item and an ammo attack, A is removed and B,
            // now at 0, is checked next.
            int weaponIndex = 0;
            while (weaponIndex < this.m_HeldWeapons.Count)
            {
                // A weapon with no item is kept unless at least one of its attack moves requires
                // ammo.
                if (this.m_HeldWeapons[weaponIndex].Item == null)
                {
                    bool needsAmmo = false;
                    AttackDef[] attackMoves = this.m_HeldWeapons[weaponIndex].AttackMoves;
                    for (int index = 0; index < attackMoves.Length; ++index)
                    {
                        AttackDef attackDef = attackMoves[index];
                        if (attackDef.RequiresAmmo)
                        {
                            needsAmmo = true;
                            break;
                        }
                    }
                    if (needsAmmo)
                    {
                        this.m_HeldWeapons.RemoveAt(weaponIndex);
                        continue;
                    }
                }
                ++weaponIndex;
            }
            // The indexer adds or overwrites the slot. An ID whose entity is not an Item leaves
            // that slot null.
            using (List<KeyValuePair<EquipmentType, uint>>.Enumerator enumerator7 = this.m_EquippedItemLoaded.GetEnumerator())
            {
                while (enumerator7.MoveNext())
                {
                    KeyValuePair<EquipmentType, uint> current = enumerator7.Current;
                    GameEntity entity = entityManager.Entity(current.Value);
                    this.m_EquipmentSlotItems[current.Key] = (entity as Item);
                }
            }
            this.m_EquippedItemLoaded = null;
        }

        public void OnDelete()
        {
            // Once the link is cleared, the need properties below, which dereference m_Character,
            // throw.
            this.m_Character = null;
            foreach (BodySection p in this.m_BodySections)
            {
                p.OnDelete();
            }
        }

        public bool IsHungry
        {
            get
            {
                // Lower values mean hungrier. A body is hungry once m_HungerLevel drops below the
                // race's HungerLevel, and starving below StarvationLevel. A new body starts at
                // 2.0.
                return this.m_HungerLevel < this.m_Character.RaceDef.HungerLevel;
            }
        }

        public bool IsStarving
        {
            get
            {
                return this.m_HungerLevel < this.m_Character.RaceDef.StarvationLevel;
            }
        }

        public float ThirstLevel
        {
            get
            {
                return this.m_ThirstLevel;
            }
        }

        public bool IsThirsty
        {
            get
            {
                // Thirst uses the same rule: lower is worse, tested against the race's ThirstLevel
                // and DyingOfThirstLevel.
                return this.m_ThirstLevel < this.m_Character.RaceDef.ThirstLevel;
            }
        }

        public bool IsDyingOfThirst
        {
            get
            {
                return this.m_ThirstLevel < this.m_Character.RaceDef.DyingOfThirstLevel;
            }
        }

        public bool IsSuffocating
        {
            get
            {
                return this.m_OxygenLevel < A.ConstantPool.GetSingle(91788);
            }
        }

        public float LungCapacity
        {
            get
            {
                // This returns the current oxygen level, the same value IsSuffocating tests.
                return this.m_OxygenLevel;
            }
        }

        public bool IsPregnant
        {
            get
            {
                return this.m_PregnancyStage > A.ConstantPool.GetSingle(91792);
            }
        }

        public bool ReadyToMate
        {
            get
            {
                return this.m_ReadyToMate;
            }
            set
            {
                this.m_ReadyToMate = value;
            }
        }

        public bool CanDodge
        {
            get
            {
                // The recovery test becomes 1 when m_DodgeRecovery is not at or below the first
                // pooled value, and 0 otherwise. A NaN recovery therefore yields 1, because <= is
                // false. That 0 or 1 is then compared with a pooled integer.
                return (!(this.m_DodgeRecovery <= A.ConstantPool.GetSingle(91796)) ? 1 : 0) == A.ConstantPool.GetInt32(91800);
            }
        }

        public bool CanPickupWeapon
        {
            get
            {
                // Uses the same 0-or-1 comparison as CanDodge, applied to m_PickupRecovery.
                return (!(this.m_PickupRecovery <= A.ConstantPool.GetSingle(91804)) ? 1 : 0) == A.ConstantPool.GetInt32(91808);
            }
        }

        public bool IsLookingForFood
        {
            get
            {
                return this.m_LookingForFood;
            }
        }

        public bool IsLookingForDrink
        {
            get
            {
                return this.m_LookingForDrink;
            }
        }
    }
}
