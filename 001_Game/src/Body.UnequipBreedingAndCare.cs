/*
 * Manages what a body wears, what it yields when farmed, mating and pregnancy, wound and
 * prosthetic care, and the text shown for its health. Equipment is tracked in two places: slot
 * types with body-section lists (m_EquipmentSlots) and slot types holding one item each
 * (m_EquipmentSlotItems). Both are backed by m_EquippedItems, and every unequip path ends in
 * Remove, which also subtracts the item's combat, movement and job contributions. Most care
 * methods scan m_BodySections in list order and act on the first matching section, and the two
 * treatments refresh the bleeding and blood levels afterwards. Boolean results and many thresholds
 * are read from A.ConstantPool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameLibrary;


namespace Game
{
    /// <summary>
    /// Represents an entity's physical body.
    /// </summary>
    public sealed partial class Body
    {
        #region Methods

        /// <summary>
        /// Removes the given item from this character's inventory and equipment.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool Remove(Item item)
        {
            // Membership in m_EquippedItems decides everything here. The three totals are
            // subtracted only when the item was actually present, so a second call for the same
            // item changes nothing.
            bool success = this.m_EquippedItems.Remove(item);
            if (success)
            {
                this.m_CombatValue -= item.CombatValue();
                this.m_MovementPenalty -= item.MovementPenalty();
                this.m_JobPenalty -= item.JobPenalty();
                // Both branches return a flag read from the constant pool, so callers get one
                // pooled value for a removal and another for an item that was not equipped.
                return (A.ConstantPool.GetInt32(93316) != 0);
            }
            else
            {
                return (A.ConstantPool.GetInt32(93320) != 0);
            }
        }
        /// <summary>
        /// Unequips the given item.
        /// </summary>
        /// <param name="item">The item to unequip</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool Unequip(Item item)
        {
            // An item that is not in m_EquippedItems is rejected before its definition is looked
            // up.
            if (!this.m_EquippedItems.Contains(item))
            {
                return (A.ConstantPool.GetInt32(93324) != 0);
            }
            ItemDef d = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            // Slot types without a section list are kept as single items in m_EquipmentSlotItems,
            // so the work passes to the private overload.
            if (!this.m_EquipmentSlots.ContainsKey(d.EquipSlot))
            {
                return this.UnequipFromItemSlot(item);
            }
            List<BodySection> list = this.m_EquipmentSlots[d.EquipSlot];
            // Only a section whose EquippedItem is this exact instance is cleared, and the loop
            // stops at the first one.
            foreach (BodySection section in list)
            {
                if (section.EquippedItem == item)
                {
                    // Remove updates m_EquippedItems and the three totals, and its result is
                    // ignored. section.Unequip then clears the section's own reference.
                    this.Remove(item);
                    section.Unequip(item);
                    return (A.ConstantPool.GetInt32(93328) != 0);
                }
            }
            // Reached when the item is listed as equipped, but no section of its definition's slot
            // holds it.
            return (A.ConstantPool.GetInt32(93332) != 0);
        }
        /// <summary>
        /// Unequips from a single-item slot and fails in three cases: the item is not equipped, the
        /// slot type has no entry, or the entry holds a different item.
        /// </summary>
        private bool UnequipFromItemSlot(Item item)
        {
            if (!this.m_EquippedItems.Contains(item))
            {
                return (A.ConstantPool.GetInt32(93336) != 0);
            }
            ItemDef d = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            Item candidate = null;
            if (!this.m_EquipmentSlotItems.TryGetValue(d.EquipSlot, out candidate))
            {
                return (A.ConstantPool.GetInt32(93340) != 0);
            }
            if (candidate != item)
            {
                return (A.ConstantPool.GetInt32(93344) != 0);
            }
            this.Remove(candidate);
            // The slot key is kept with a null value rather than deleted. Later lookups therefore
            // still find the key and must handle null, as the ref overload does.
            this.m_EquipmentSlotItems[d.EquipSlot] = null;
            return (A.ConstantPool.GetInt32(93348) != 0);
        }
        /// <summary>
        /// Unequips all the equipment in the given slot
        /// </summary>
        /// <param name="equipType">The equipment slot to remove equipment from.</param>
        /// <returns>A list of unequipped items</returns>
        public List<Item> Unequip(EquipmentType equipType)
        {
            // Collects whatever UnequipSlot takes off; an empty slot gives an empty list, never
            // null.
            List<Item> items = new List<Item>();
            // The pooled checkStatus flag decides whether sections carrying the pooled status bit
            // are skipped.
            this.UnequipSlot(ref items, equipType, A.ConstantPool.GetInt32(93352) != 0);
            return items;
        }
        /// <summary>
        /// Unequips the equipment of a fixed set of equipment slots.
        /// </summary>
        /// <returns>A list of unequipped items</returns>
        public List<Item> UnequipAllAttached()
        {
            List<Item> items = new List<Item>();
            // Seven slot types, each with its own pooled type and checkStatus flag, are cleared in
            // sequence. All removed items land in one list in call order.
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93356), A.ConstantPool.GetInt32(93360) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93364), A.ConstantPool.GetInt32(93368) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93372), A.ConstantPool.GetInt32(93376) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93380), A.ConstantPool.GetInt32(93384) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93388), A.ConstantPool.GetInt32(93392) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93396), A.ConstantPool.GetInt32(93400) != 0);
            this.UnequipSlot(ref items, (EquipmentType)A.ConstantPool.GetInt32(93404), A.ConstantPool.GetInt32(93408) != 0);
            return items;
        }
        /// <summary>
        /// When checkStatus is false, every section in the slot that holds an item is emptied. When
        /// it is true, sections whose Status contains the pooled flag keep their item. Slot types
        /// with no section list fall back to the single-item map.
        /// </summary>
        private void UnequipSlot(ref List<Item> items, EquipmentType equipType, bool checkStatus = false)
        {
            if (!this.m_EquipmentSlots.ContainsKey(equipType))
            {
                this.UnequipFromItemSlot(ref items, equipType);
                return;
            }
            List<BodySection> list = this.m_EquipmentSlots[equipType];
            foreach (BodySection section in list)
            {
                // Both operands are boxed to System.Enum so that Enum.HasFlag can test the pooled
                // BodySectionStatus bit.
                if (!checkStatus || !((System.Enum)section.Status).HasFlag((System.Enum)(BodySectionStatus)A.ConstantPool.GetInt32(93412)))
                {
                    if (section.EquippedItem != null)
                    {
                        // The item is read from section.EquippedItem for both Remove and the list
                        // before section.Unequip runs. It is the last of the three steps.
                        this.Remove(section.EquippedItem);
                        items.Add(section.EquippedItem);
                        section.Unequip();
                    }
                }
            }
        }
        /// <summary>
        /// Takes the item out of a single-item slot and appends it to the caller's list. Slot types
        /// with no entry, or whose entry is null, leave the list unchanged.
        /// </summary>
        private void UnequipFromItemSlot(ref List<Item> items, EquipmentType equipType)
        {
            Item item = null;
            if (!this.m_EquipmentSlotItems.TryGetValue(equipType, out item))
            {
                return;
            }
            // A null value is left behind by an earlier unequip (see the assignments setting the
            // entry to null). Skipping it keeps Remove from being called with null.
            if (item == null)
            {
                return;
            }
            this.Remove(item);
            items.Add(item);
            this.m_EquipmentSlotItems[equipType] = null;
        }
        /// <summary>
        /// Returns true if the character has at least one empty equipment slot.
        /// </summary>
        /// <returns>True if the character has at least one empty equipment slot.</returns>
        public bool HasEmptyEquipSlot()
        {
            EquipmentType et;
            // Steps through EquipmentType values numerically, from a pooled start up to a pooled
            // bound inclusive, by a pooled step. Only types with section lists are examined;
            // single-item slots are not consulted.
            for (et = (EquipmentType)A.ConstantPool.GetInt32(93416); (int)et <= A.ConstantPool.GetInt32(93428); et = (EquipmentType)((int)et + A.ConstantPool.GetInt32(93424)))
            {
                if (this.m_EquipmentSlots.ContainsKey(et))
                {
                    List<BodySection> list = this.m_EquipmentSlots[et];
                    foreach (BodySection section in list)
                    {
                        // Returns at the first section holding no item; later slots are not looked
                        // at.
                        if (section.EquippedItem == null)
                        {
                            return (A.ConstantPool.GetInt32(93420) != 0);
                        }
                    }
                }
            }
            return (A.ConstantPool.GetInt32(93432) != 0);
        }
        /// <summary>
        /// Returns true if the character has something that can be farmed.
        /// </summary>
        /// <returns>True if the character has something that can be farmed.</returns>
        public bool CanBeFarmed()
        {
            // With no production levels the pooled result is returned before any BodyDef lookup.
            if (this.m_ProductionLevels.Count == 0)
            {
                return (A.ConstantPool.GetInt32(93436) != 0);
            }
            BodyDef def = GnomanEmpire.Instance.GameDefs.BodyDef(this.m_Character.RaceDef.BodyID);
            // Index i pairs m_ProductionLevels[i] with def.FarmedItems[i], so both lists must keep
            // the same order. An entry counts when its level is at or below the pooled threshold
            // and the character's gender is in that item's Genders.
            for (int i = (A.ConstantPool.GetInt32(93440)); i < this.m_ProductionLevels.Count; i += (A.ConstantPool.GetInt32(93452)))
            {
                if (this.m_ProductionLevels[i] <= A.ConstantPool.GetSingle(93444))
                {
                    if (def.FarmedItems[i].Genders.Contains(this.m_Character.History.Gender))
                    {
                        return (A.ConstantPool.GetInt32(93448) != 0);
                    }
                }
            }
            return (A.ConstantPool.GetInt32(93456) != 0);
        }
        /// <summary>
        /// Creates the farmed items and resets their regrow timers
        /// </summary>
        /// <param name="farmedItems">A list of new items</param>
        public void FarmItems(ref List<Item> farmedItems)
        {
            BodyDef def = GnomanEmpire.Instance.GameDefs.BodyDef(this.m_Character.RaceDef.BodyID);
            for (int i = (A.ConstantPool.GetInt32(93460)); i < this.m_ProductionLevels.Count; i += (A.ConstantPool.GetInt32(93480)))
            {
                // Each production entry at or below the pooled threshold is harvested. Its timer
                // is reset first, then its items are created.
                if (this.m_ProductionLevels[i] <= A.ConstantPool.GetSingle(93464))
                {
                    FarmedAnimalItemDef itemDef = def.FarmedItems[i];
                    // The new level is a random value between RegrowRateMin and RegrowRateMax
                    // times a pooled factor. For example, if RandomInRange returns 4, the level
                    // becomes 4 times that factor.
                    this.m_ProductionLevels[i] = GnomanEmpire.Instance.RandomInRange(itemDef.RegrowRateMin, itemDef.RegrowRateMax) * A.ConstantPool.GetSingle(93468);
                    // Creates itemDef.Quantity new items at the character's position, each with
                    // the definition's ItemID and MaterialID. A quantity of zero or less adds
                    // nothing.
                    for (int j = (A.ConstantPool.GetInt32(93472)); j < itemDef.Quantity; j += (A.ConstantPool.GetInt32(93476)))
                    {
                        Item skeleton = new Item(this.m_Character.Position, itemDef.ItemID, itemDef.MaterialID);
                        farmedItems.Add(skeleton);
                    }
                }
            }
        }
        /// <summary>
        /// Attempts to impregnate the given mate.
        /// </summary>
        /// <param name="mate">The character to impregnate.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool Impregnate(Character mate)
        {
            // Rejects a null mate, a body not ready to mate, or a caller whose own gender does not
            // equal the pooled value.
            if ((mate == null) || (!this.m_ReadyToMate || ((int)this.m_Character.History.Gender != A.ConstantPool.GetInt32(93484))))
            {
                return (A.ConstantPool.GetInt32(93488) != 0);
            }
            // The mate must not be pregnant, must not be dead, and must have the pooled gender;
            // any other case falls through to the final pooled result.
            if (!mate.Body.IsPregnant)
            {
                if (!mate.Body.IsDead)
                {
                    if ((int)mate.History.Gender == A.ConstantPool.GetInt32(93492))
                    {
                        // Writes the mate's private m_PregnancyStage directly, which is allowed
                        // because both are Body instances. Gestation is drawn from this
                        // character's RaceDef range and scaled by a pooled factor.
                        mate.Body.m_PregnancyStage = A.ConstantPool.GetSingle(93496) * GnomanEmpire.Instance.RandomInRange(this.m_Character.RaceDef.GestationTimeMin, this.m_Character.RaceDef.GestationTimeMax);
                        // m_ReadyToMate is set from a pooled flag only on a successful mating.
                        this.m_ReadyToMate = (A.ConstantPool.GetInt32(93500) != 0);
                        return (A.ConstantPool.GetInt32(93504) != 0);
                    }
                }
            }
            return (A.ConstantPool.GetInt32(93508) != 0);
        }
        /// <summary>
        /// Spawns a newborn of the mother's RaceClassDef at her position into the neutral faction,
        /// with a pooled behavior type, then posts a notification naming it.
        /// </summary>
        private void GiveBirth()
        {
            Faction neutralFaction = GnomanEmpire.Instance.World.AIDirector.NeutralFaction;
            Character newborn = neutralFaction.SpawnMember(this.m_Character.Position, this.m_Character.RaceClassDef, (BehaviorType)A.ConstantPool.GetInt32(93512));
            string childName = newborn.Name();
            // The character at a pooled index of the newborn's name picks one of two format
            // strings depending on whether it is a lower-case vowel. An empty name would throw
            // here.
            if (LanguageSettings.IsLowerCaseVowel(childName[(A.ConstantPool.GetInt32(93516))]))
            {
                childName = string.Format(A.StringPool.GetString(57992), childName);
            }
            else
            {
                childName = string.Format(A.StringPool.GetString(58021), childName);
            }
            // The notification is placed at the mother's position, not the newborn's.
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(childName, this.m_Character.Position, A.ConstantPool.GetInt32(93520) != 0);
        }
        /// <summary>
        /// Gets the overall combat value of the character.
        /// </summary>
        /// <returns>The overall combat value of the character.</returns>
        public float CombatValue()
        {
            // Returns the running total that Remove lowers as items come off.
            return this.m_CombatValue;
        }
        public float MovementPenalty()
        {
            // Turns the accumulated movement penalty into a factor: a pooled base minus the
            // penalty times a pooled scale. With base b and scale s, a penalty of 2 gives b − 2s.
            // The result is not clamped.
            return (float)(A.ConstantPool.GetSingle(93524) - this.m_MovementPenalty * A.ConstantPool.GetSingle(93528));
        }
        public float JobPenalty()
        {
            // Same shape as MovementPenalty, using the job penalty total and its own pooled base
            // and scale.
            return (float)(A.ConstantPool.GetSingle(93532) - this.m_JobPenalty * A.ConstantPool.GetSingle(93536));
        }
        /// <summary>
        /// Checks if the body needs a bandage
        /// </summary>
        public bool NeedsBandage()
        {
            // Returns the pooled result on the first section needing a bandage. An empty section
            // list reaches the other pooled result.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (sect.NeedsBandage())
                    {
                        return (A.ConstantPool.GetInt32(93540) != 0);
                    }
                }
            }
            return (A.ConstantPool.GetInt32(93544) != 0);
        }
        /// <summary>
        /// Checks if the body needs a cast
        /// </summary>
        public bool NeedsCast()
        {
            // Same scan as NeedsBandage, asking each section whether it needs a cast.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (sect.NeedsCast())
                    {
                        return (A.ConstantPool.GetInt32(93548) != 0);
                    }
                }
            }
            return (A.ConstantPool.GetInt32(93552) != 0);
        }
        /// <summary>
        /// Checks if the body needs an artificial limb.
        /// </summary>
        public BodySection NeedsArtificialLimb()
        {
            // Returns the section itself rather than a flag, so InstallArtificialLimb can install
            // onto it; null when no section needs a limb.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (sect.NeedsArtificialLimb())
                    {
                        return sect;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Checks if the body has a damaged artificial limb that needs to be removed.
        /// </summary>
        public Item NeedsArtificialLimbRemoved()
        {
            // Returns the prosthetic item of the first section flagged for removal, not the
            // section; null when none is.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (sect.NeedsArtificialLimbRemoved())
                    {
                        return sect.BodyPart.ProstheticPart;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Marks that the artificial limb at the body section should be removed.
        /// </summary>
        /// <param name="item">The artificial limb.</param>
        public void SetArtificialLimbToBeRemoved(Item item)
        {
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    // Compares by reference and marks only the first section holding this item.
                    if (sect.BodyPart.ProstheticPart == item)
                    {
                        sect.SetArtificialLimbToBeRemoved();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Installs the given artificial limb onto the body, if the limb is needed.
        /// </summary>
        /// <param name="limb">The artificial limb.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool InstallArtificialLimb(Item limb)
        {
            // The limb is tried only against the first section needing one. If that section
            // requires a different item, the pooled failure result is returned.
            BodySection sect = this.NeedsArtificialLimb();
            if (sect == null)
            {
                return (A.ConstantPool.GetInt32(93556) != 0);
            }
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            // BodyPartToItemID maps the section's body part to the item it requires, which must
            // equal the limb's ItemID.
            if (defs.ItemSettings.BodyPartToItemID(sect.BodyPartID) != limb.ItemID)
            {
                return (A.ConstantPool.GetInt32(93560) != 0);
            }
            // ItemIDToArtificialLimb maps the item back to its artificial body-part id, whose
            // definition is installed. The section decides the final result.
            BodyPartDef part = defs.BodyPartDef(defs.ItemSettings.ItemIDToArtificialLimb(limb.ItemID));
            return sect.InstallArtificialPart(part, limb);
        }
        /// <summary>
        /// Uninstalls the given artificial limb and drops it at the character's position.
        /// </summary>
        /// <param name="limb">The artificial limb.</param>
        public void UninstallArtificialLimb(Item limb)
        {
            // A limb whose parent is another item, rather than this character or nothing, is
            // handled by recursing on that parent. This climbs to the outermost item before
            // searching.
            if ((limb.Parent != this.m_Character) && (limb.Parent != null))
            {
                this.UninstallArtificialLimb(limb.Parent as Item);
            }
            else
            {
                using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        BodySection section = enumerator.Current;
                        // The first section holding the limb is detached, and the limb is moved to
                        // the character's position with a pooled flag and abandoned. If no section
                        // matches, nothing happens.
                        if (section.BodyPart.ProstheticPart == limb)
                        {
                            section.RemoveArtificialPart();
                            limb.MoveTo(this.m_Character.Position, A.ConstantPool.GetInt32(93564) != 0);
                            limb.Abandon();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes the given artificial limb and deconstructs it.
        /// </summary>
        /// <param name="limb">The artificial limb.</param>
        public void RemoveArtificialLimb(Item limb)
        {
            // Same parent climb as UninstallArtificialLimb.
            if ((limb.Parent != this.m_Character) && (limb.Parent != null))
            {
                this.RemoveArtificialLimb(limb.Parent as Item);
            }
            else
            {
                using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        BodySection section = enumerator.Current;
                        if (section.BodyPart.ProstheticPart == limb)
                        {
                            section.RemoveArtificialPart();
                            limb.MoveTo(this.m_Character.Position, A.ConstantPool.GetInt32(93568) != 0);
                            // Differs from UninstallArtificialLimb only here: the limb is
                            // deconstructed instead of abandoned.
                            limb.Deconstruct();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes all artificial limbs.
        /// </summary>
        /// <returns>The removed artificial limbs.</returns>
        public List<Item> RemoveArtificialLimbs()
        {
            // Every section is asked to release its prosthetic, and the non-null results are
            // collected. This method neither moves nor drops them.
            List<Item> limbs = new List<Item>();
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection section = enumerator.Current;
                    Item limb = section.RemoveArtificialPart();
                    if (limb != null)
                    {
                        limbs.Add(limb);
                    }
                }
            }
            return limbs;
        }
        /// <summary>
        /// Applies the given bandage to the first body section in need of one.
        /// </summary>
        /// <param name="item">The bandage item.</param>
        public void UseBandage(Item item)
        {
            // Only the first section needing a bandage is treated. The bandage item is passed to
            // DropItem even when no section needed it.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (sect.NeedsBandage())
                    {
                        sect.UseBandage();
                        break;
                    }
                }
            }
            this.DropItem(item);
            // Bleeding is recomputed from TotalBloodLoss after treatment. If it is at or below a
            // pooled threshold, m_BloodLevel is set to a pooled value.
            this.m_BleedingLevel = this.TotalBloodLoss();
            if (this.m_BleedingLevel <= A.ConstantPool.GetSingle(93572))
            {
                this.m_BloodLevel = A.ConstantPool.GetSingle(93576);
            }
        }
        /// <summary>
        /// Repairs the first body section that needs either a cast or a bandage.
        /// </summary>
        public void RepairDestroyedBodySection()
        {
            // One repair per call: the first section needing either a cast or a bandage is
            // repaired, and the rest wait for later calls.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    if (!sect.NeedsCast())
                    {
                        if (!sect.NeedsBandage())
                        {
                            continue;
                        }
                    }
                    sect.RepairDestroyedBodySection();
                    break;
                }
            }
            // Same bleeding and blood refresh as UseBandage.
            this.m_BleedingLevel = this.TotalBloodLoss();
            if (this.m_BleedingLevel <= A.ConstantPool.GetSingle(93580))
            {
                this.m_BloodLevel = A.ConstantPool.GetSingle(93584);
            }
        }
        /// <summary>
        /// Repairs all the equipment on the character's body sections.
        /// </summary>
        public void RepairEquipment()
        {
            // Unlike the treatments, this visits every section.
            using (List<BodySection>.Enumerator enumerator = this.m_BodySections.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BodySection sect = enumerator.Current;
                    sect.RepairEquipment();
                }
            }
        }
        /// <summary>
        /// Returns the text display of the overall status of the character.
        /// </summary>
        /// <returns>The text display of the overall status of the character.</returns>
        public string OverallStatusText()
        {
            // Checks run in a fixed priority order and the first true one wins. Sleep outranks
            // suffocation, and so on down to tiredness. Status effects are reported only when no
            // need applies and their count exceeds a pooled value.
            if (this.IsSleeping)
            {
                return A.StringPool.GetString(20944);
            }
            if (this.IsSuffocating)
            {
                return A.StringPool.GetString(32382);
            }
            if (this.IsBleeding)
            {
                return A.StringPool.GetString(32405);
            }
            if (this.IsDyingOfThirst)
            {
                return A.StringPool.GetString(32422);
            }
            if (this.IsStarving)
            {
                return A.StringPool.GetString(32453);
            }
            if (this.IsExhausted)
            {
                return A.StringPool.GetString(32470);
            }
            if (this.IsThirsty)
            {
                return A.StringPool.GetString(32500);
            }
            if (this.IsHungry)
            {
                return A.StringPool.GetString(32515);
            }
            if (this.IsTired)
            {
                return A.StringPool.GetString(32528);
            }
            if (this.m_StatusEffects.Count > (A.ConstantPool.GetInt32(93588)))
            {
                return A.StringPool.GetString(58048);
            }
            return A.StringPool.GetString(32554);
        }
        /// <summary>
        /// The health window's lines, one for each region of the body: the sections of the region
        /// that are gone or need a bandage, a cast or a new limb. A region with nothing to show
        /// gives null.
        /// </summary>
        public void SectionStatusText(out string head, out string torso, out string leftArm, out string rightArm, out string legs)
        {
            // One slot per region: 0 head, 1 torso, 2 left arm, 3 right arm, 4 legs. Regions with
            // nothing to report stay null.
            string[] lines = new string[5];
            foreach (BodySection section in this.m_BodySections)
            {
                string status = null;
                // Each section reports at most one status, checked in this order: missing or
                // severed, needs a limb, needs a cast, needs a bandage. A missing section is
                // therefore never listed as needing a limb.
                if ((section.Status & (BodySectionStatus.Missing | BodySectionStatus.Severed)) != 0)
                    status = Localization.Get("section_missing");
                else if (section.NeedsArtificialLimb())
                    status = Localization.Get("section_needs_limb");
                else if (section.NeedsCast())
                    status = Localization.Get("section_needs_cast");
                else if (section.NeedsBandage())
                    status = Localization.Get("section_needs_bandage");
                if (status == null)
                    continue;

                int region;
                // Arm, glove and hand sections are split by whether the section name starts with
                // "Left"; any other name goes to the right arm. Types not listed fall to the
                // torso.
                switch (section.EquipType)
                {
                    case EquipmentType.Head: region = 0; break;
                    case EquipmentType.Arm:
                    case EquipmentType.Glove:
                    case EquipmentType.LeftHand:
                    // For example, a section named "Left Hand" goes to region 2, while "Hand" or
                    // "left hand" goes to region 3, because StartsWith is case-sensitive.
                    case EquipmentType.RightHand: region = section.Name.StartsWith("Left") ? 2 : 3; break;
                    case EquipmentType.Leg:
                    case EquipmentType.Foot: region = 4; break;
                    default: region = 1; break;
                }
                // The localized status text is used as a format string, with the section name as
                // its argument.
                string line = string.Format(status, section.Name);
                // Lines in one region are joined with ", " in m_BodySections order. If "Left Arm"
                // needs a cast and then "Left Hand" is missing, leftArm becomes the cast line, ",
                // ", then the missing line.
                lines[region] = (lines[region] == null) ? line : lines[region] + ", " + line;
            }
            head = lines[0];
            torso = lines[1];
            leftArm = lines[2];
            rightArm = lines[3];
            legs = lines[4];
        }
        /// <summary>
        /// Returns the text representation of the character's ailments.
        /// </summary>
        /// <returns>The text representation of the character's ailments, or null if no ailments are present.</returns>
        public string AilmentText()
        {
            // Ailments are copied in the order Keys yields them, and that order sets the sentence
            // order below.
            List<HealthStatusAilment> ailments = Enumerable.ToList<HealthStatusAilment>(this.m_StatusEffects.Keys);
            if (ailments.Count == 0)
            {
                return null;
            }
            string str = "";
            // A character without a unique name gets a pooled prefix before its name.
            if (!this.m_Character.HasUniqueName())
            {
                str = A.StringPool.GetString(10863);
            }
            str = (str + this.m_Character.Name());
            StringBuilder sb = new StringBuilder();
            // The first ailment, at a pooled index, goes into the opening format string together
            // with the subject.
            sb.AppendFormat(A.StringPool.GetString(11490), (object)str, (object)AilmentDescription(ailments[(A.ConstantPool.GetInt32(93592))]));
            // The remaining ailments are appended, each preceded by a separator. The entry whose
            // index equals Count minus a pooled offset gets one pooled separator, and every other
            // entry gets the second.
            for (int i = (A.ConstantPool.GetInt32(93596)); i < ailments.Count; i += (A.ConstantPool.GetInt32(93604)))
            {
                if (i == ailments.Count - (A.ConstantPool.GetInt32(93600)))
                {
                    sb.Append(A.StringPool.GetString(11799));
                }
                else
                {
                    sb.Append(A.StringPool.GetString(11794));
                }
                // AilmentDescription returns null for unlisted ailments. StringBuilder.Append then
                // adds nothing, though the separator is still written.
                sb.Append(AilmentDescription(ailments[i]));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Gets the display text for a given ailment.
        /// </summary>
        /// <param name="ailment">The ailment.</param>
        /// <returns>The display text for the given ailment.</returns>
        private string AilmentDescription(HealthStatusAilment ailment)
        {
            // Most ailments map to one pooled string. Faint differs for automatons, and FallenOver
            // depends on a pooled body function's ability level.
            switch (ailment)
            {
                case HealthStatusAilment.Unconcious:
                {
                     return A.StringPool.GetString(58063);
                }
                case HealthStatusAilment.Dazed:
                {
                     return A.StringPool.GetString(57502);
                }
                case HealthStatusAilment.Faint:
                {
                    if (this.m_Character is Automaton)
                    {
                        return A.StringPool.GetString(57519);
                    }
                    return A.StringPool.GetString(57550);
                }
                case HealthStatusAilment.Winded:
                {
                     return A.StringPool.GetString(57583);
                }
                case HealthStatusAilment.Dizzy:
                {
                     return A.StringPool.GetString(58090);
                }
                case HealthStatusAilment.FallenOver:
                {
                    // When that ability level is at or below a pooled threshold, a different text
                    // is shown than for an ordinary fall.
                    if (this.AbilityLevel((BodyFunction)A.ConstantPool.GetInt32(93608)) <= A.ConstantPool.GetSingle(93612))
                    {
                        return A.StringPool.GetString(57836);
                    }
                    return A.StringPool.GetString(58107);
                }
                case HealthStatusAilment.Blind:
                {
                     return A.StringPool.GetString(57766);
                }
                case HealthStatusAilment.ZombieVirus:
                {
                     return A.StringPool.GetString(57908);
                }
                // Any ailment not listed yields null.
                default:
                {return null;}
            }
        }
        #endregion
    }
}
