/*
 * Manages what a body holds in its hands and wears in its equipment slots, keeping the shared
 * m_HeldItems, m_HeldWeapons, m_EquippedItems, m_CombatValue, m_MovementPenalty and m_JobPenalty
 * totals in step with each body section. Slots present in m_EquipmentSlots are backed by lists of
 * body sections. Other slots live in m_EquipmentSlotItems, which holds one item per slot, with
 * null meaning empty. Pickup and drop paths add to or subtract from the totals, and each drop
 * bumps m_PickupRecovery. SheathItem and DrawItem move a single item between a hand and the belt
 * through those same drop, equip and pickup paths.
 */
using System.Collections.Generic;
using GameLibrary;

namespace Game {
  public sealed partial class Body {
    private bool AnyCanCarry(List<BodySection> sections) {
      foreach (BodySection section in sections) {
        if (section.CanCarry()) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Only the two hand slots are checked; any other slot, or a hand the body lacks, answers
    /// false.
    /// </summary>
    public bool IsHandMissing(EquipmentType equipType) {
      if (equipType != EquipmentType.LeftHand && equipType != EquipmentType.RightHand) {
        return false;
      }
      if (!m_EquipmentSlots.ContainsKey(equipType)) {
        return false;
      }
      // One section flagged Missing is enough, even if the hand has other intact sections.
      return AnyMissing(m_EquipmentSlots[equipType]);
    }

    private bool AnyMissing(List<BodySection> sections) {
      foreach (BodySection section in sections) {
        if (section.Status.HasFlag(BodySectionStatus.Missing)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Tries the right hand first and falls back to the left, so a one-handed item goes to the left
    /// only when the right cannot take it.
    /// </summary>
    public bool PickupItem(Item item) {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.TwoHanded) {
        return PickupTwoHanded(item);
      }
      if (PickupItem(item, EquipmentType.RightHand)) {
        return true;
      }
      return PickupItem(item, EquipmentType.LeftHand);
    }

    public bool PickupItem(Item item, EquipmentType equipType) {
      if (!m_EquipmentSlots.ContainsKey(equipType)) {
        return false;
      }
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      // A two-handed item ignores the requested slot and always needs both hands.
      if (itemDef.TwoHanded) {
        return PickupTwoHanded(item);
      }
      return PickupInSections(item, m_EquipmentSlots[equipType]);
    }

    /// <summary>
    /// Needs one free carrying section in each hand; if either hand has none, nothing changes and
    /// false is returned. The same item is then carried by both sections but added to m_HeldItems
    /// and m_HeldWeapons only once.
    /// </summary>
    private bool PickupTwoHanded(Item item) {
      BodySection rightSection = null;
      BodySection leftSection = null;
      foreach (BodySection candidate in m_EquipmentSlots[EquipmentType.RightHand]) {
        if (candidate.CanCarry()) {
          rightSection = candidate;
          break;
        }
      }
      if (rightSection == null) {
        return false;
      }
      foreach (BodySection candidate in m_EquipmentSlots[EquipmentType.LeftHand]) {
        if (candidate.CanCarry()) {
          leftSection = candidate;
          break;
        }
      }
      if (leftSection == null) {
        return false;
      }
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      // Only items with a positive WeaponSize count toward combat value while held; tools and
      // other items add nothing here.
      if (itemDef.WeaponSize > 0) {
        m_CombatValue += item.CombatValue();
        m_HeldWeapons.Add(new Weapon(item));
      }
      rightSection.CarryItem(item);
      leftSection.CarryItem(item);
      m_HeldItems.Add(item);
      return true;
    }

    /// <summary>
    /// Uses the first section that can carry and stops, so at most one section takes the item.
    /// </summary>
    private bool PickupInSections(Item item, List<BodySection> sections) {
      foreach (BodySection section in sections) {
        if (section.CanCarry()) {
          ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
          if (itemDef.WeaponSize > 0) {
            m_CombatValue += item.CombatValue();
            m_HeldWeapons.Add(new Weapon(item));
          }
          section.CarryItem(item);
          m_HeldItems.Add(item);
          return true;
        }
      }
      return false;
    }

    private void OnItemDropped() { m_PickupRecovery += 1f; }

    /// <summary>
    /// Items not in m_HeldItems are rejected up front, so dropping twice returns false the second
    /// time.
    /// </summary>
    public bool DropItem(Item item) {
      if (!m_HeldItems.Contains(item)) {
        return false;
      }
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.TwoHanded) {
        return DropTwoHanded(item);
      }
      // The right hand is searched before the left; the left is tried only when the right has no
      // section holding the item.
      if (m_EquipmentSlots.ContainsKey(EquipmentType.RightHand)
          && DropFromSections(item, m_EquipmentSlots[EquipmentType.RightHand])) {
        return true;
      }
      if (m_EquipmentSlots.ContainsKey(EquipmentType.LeftHand)) {
        return DropFromSections(item, m_EquipmentSlots[EquipmentType.LeftHand]);
      }
      return false;
    }

    /// <summary>
    /// Searches both hands for sections holding the item and releases each one found, so the drop
    /// still completes if only one hand holds it. m_PickupRecovery rises by 1 once, even though two
    /// sections let go.
    /// </summary>
    private bool DropTwoHanded(Item item) {
      BodySection rightSection = null;
      BodySection leftSection = null;
      foreach (BodySection candidate in m_EquipmentSlots[EquipmentType.RightHand]) {
        if (candidate.HeldItem == item) {
          rightSection = candidate;
          break;
        }
      }
      foreach (BodySection candidate in m_EquipmentSlots[EquipmentType.LeftHand]) {
        if (candidate.HeldItem == item) {
          leftSection = candidate;
          break;
        }
      }
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.WeaponSize > 0) {
        m_CombatValue -= item.CombatValue();
        foreach (Weapon weapon in m_HeldWeapons) {
          if (weapon.Item == item) {
            // The break right after Remove ends the foreach before its enumerator advances over
            // the changed list, which would otherwise throw.
            m_HeldWeapons.Remove(weapon);
            break;
          }
        }
      }
      if (rightSection != null) {
        rightSection.DropItem();
      }
      if (leftSection != null) {
        leftSection.DropItem();
      }
      OnItemDropped();
      m_HeldItems.Remove(item);
      return true;
    }

    /// <summary>
    /// Reverses PickupInSections for the first section holding the item: for example, a weapon with
    /// CombatValue 5 lowers m_CombatValue by 5 and leaves m_HeldWeapons.
    /// </summary>
    private bool DropFromSections(Item item, List<BodySection> sections) {
      if (sections == null) {
        return false;
      }
      foreach (BodySection section in sections) {
        if (section.HeldItem == item) {
          ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
          if (itemDef.WeaponSize > 0) {
            m_CombatValue -= item.CombatValue();
            foreach (Weapon weapon in m_HeldWeapons) {
              if (weapon.Item == item) {
                m_HeldWeapons.Remove(weapon);
                break;
              }
            }
          }
          OnItemDropped();
          section.DropItem();
          m_HeldItems.Remove(item);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the items actually dropped from one hand; non-hand slots or a missing hand give an
    /// empty list.
    /// </summary>
    public List<Item> DropItem(EquipmentType equipType) {
      var list = new List<Item>();
      if (equipType != EquipmentType.RightHand && equipType != EquipmentType.LeftHand) {
        return list;
      }
      if (!m_EquipmentSlots.ContainsKey(equipType)) {
        return list;
      }
      List<BodySection> sections = m_EquipmentSlots[equipType];
      foreach (BodySection section in sections) {
        if (section.HeldItem != null) {
          // The item is read into a local before dropping, so the list gets the object that was
          // dropped whatever HeldItem reads afterwards.
          Item heldItem = section.HeldItem;
          if (DropItem(section.HeldItem)) {
            list.Add(heldItem);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Empties the left hand, then the right, and returns every item dropped.
    /// </summary>
    public List<Item> DropItems() {
      var list = new List<Item>();
      List<BodySection> sections;
      if (m_EquipmentSlots.TryGetValue(EquipmentType.LeftHand, out sections)) {
        CollectDroppedItems(ref list, sections);
      }
      if (m_EquipmentSlots.TryGetValue(EquipmentType.RightHand, out sections)) {
        CollectDroppedItems(ref list, sections);
      }
      return list;
    }

    private void CollectDroppedItems(ref List<Item> droppedItems, List<BodySection> sections) {
      foreach (BodySection section in sections) {
        // The Contains check keeps an item that spans both hands from being dropped or listed a
        // second time.
        if (section.HeldItem != null && !droppedItems.Contains(section.HeldItem)) {
          Item heldItem = section.HeldItem;
          if (DropItem(section.HeldItem)) {
            droppedItems.Add(heldItem);
          }
        }
      }
    }

    public bool HasItem(Item item) { return m_HeldItems.Contains(item); }

    /// <summary>
    /// Matches by item definition ID, so any held item of that kind counts, not one specific
    /// instance.
    /// </summary>
    public bool HasItem(string itemID) {
      foreach (Item item in m_HeldItems) {
        if (item.ItemID == itemID) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A two-handed item shows up in the list for each hand slot asked about.
    /// </summary>
    public List<Item> HeldItemsInSlot(EquipmentType equipType) {
      var list = new List<Item>();
      if (!m_EquipmentSlots.ContainsKey(equipType)) {
        return list;
      }
      List<BodySection> sections = m_EquipmentSlots[equipType];
      foreach (BodySection section in sections) {
        if (section.HeldItem != null) {
          list.Add(section.HeldItem);
        }
      }
      return list;
    }

    /// <summary>
    /// Slots with no body sections fall back to m_EquipmentSlotItems, which gives at most one item.
    /// </summary>
    public List<Item> EquippedItemsInSlot(EquipmentType equipType) {
      var list = new List<Item>();
      if (!m_EquipmentSlots.ContainsKey(equipType)) {
        return EquippedItemsInOtherSlot(equipType);
      }
      List<BodySection> sections = m_EquipmentSlots[equipType];
      foreach (BodySection section in sections) {
        if (section.EquippedItem != null) {
          list.Add(section.EquippedItem);
        }
      }
      return list;
    }

    private List<Item> EquippedItemsInOtherSlot(EquipmentType equipType) {
      var list = new List<Item>();
      Item equippedItem = null;
      if (m_EquipmentSlotItems.TryGetValue(equipType,
                                                        out equippedItem)) {
        if (equippedItem != null) {
          list.Add(equippedItem);
        }
      }
      return list;
    }

    /// <summary>
    /// Mirrors Equip with no side effects: true when some section of the item's slot accepts it, or
    /// when the item's slot exists only in m_EquipmentSlotItems and is empty.
    /// </summary>
    public bool CanEquip(Item item) {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.EquipSlot == EquipmentType.None) {
        return false;
      }
      if (!m_EquipmentSlots.ContainsKey(itemDef.EquipSlot)) {
        return CanEquipInOtherSlot(item);
      }
      List<BodySection> sections = m_EquipmentSlots[itemDef.EquipSlot];
      foreach (BodySection section in sections) {
        if (section.CanEquip(item)) {
          return true;
        }
      }
      return false;
    }

    private bool CanEquipInOtherSlot(Item item) {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.EquipSlot == EquipmentType.None) {
        return false;
      }
      Item equippedItem = null;
      if (!m_EquipmentSlotItems.TryGetValue(itemDef.EquipSlot, out equippedItem)) {
        return false;
      }
      // A present key with a null value means the slot exists and is free; an absent key means the
      // body has no such slot.
      return equippedItem == null;
    }

    /// <summary>
    /// Unlike held items, every equipped item adds its combat value and also its movement and job
    /// penalties, whatever its WeaponSize.
    /// </summary>
    public bool Equip(Item item) {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.EquipSlot == EquipmentType.None) {
        return false;
      }
      if (!m_EquipmentSlots.ContainsKey(itemDef.EquipSlot)) {
        return EquipInOtherSlot(item);
      }
      List<BodySection> sections = m_EquipmentSlots[itemDef.EquipSlot];
      foreach (BodySection section in sections) {
        if (section.CanEquip(item)) {
          m_CombatValue += item.CombatValue();
          m_MovementPenalty += item.MovementPenalty();
          m_JobPenalty += item.JobPenalty();
          section.Equip(item);
          m_EquippedItems.Add(item);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the item directly in the slot map rather than on a body section.
    /// </summary>
    private bool EquipInOtherSlot(Item item) {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
      if (itemDef.EquipSlot == EquipmentType.None) {
        return false;
      }
      Item equippedItem = null;
      if (!m_EquipmentSlotItems.TryGetValue(itemDef.EquipSlot, out equippedItem)) {
        return false;
      }
      if (equippedItem != null) {
        return false;
      }
      m_EquipmentSlotItems[itemDef.EquipSlot] = item;
      m_CombatValue += item.CombatValue();
      m_MovementPenalty += item.MovementPenalty();
      m_JobPenalty += item.JobPenalty();
      m_EquippedItems.Add(item);
      return true;
    }

    /// <summary>
    /// Requires a belt slot that exists and is empty. The right hand is emptied when CanCarry says
    /// it cannot take an item; the left is tried only if that dropped nothing. Only the first
    /// dropped item goes on the belt. For a held weapon with CombatValue 5, the drop subtracts 5
    /// and the belt adds 5 back, so m_CombatValue ends unchanged while both penalties rise.
    /// </summary>
    public bool SheathItem() {
      Item item = null;
      if (!m_EquipmentSlotItems.TryGetValue(EquipmentType.Belt, out item)) {
        return false;
      }
      if (item != null) {
        return false;
      }
      var list = new List<Item>();
      if (!CanCarry(EquipmentType.RightHand)) {
        list.AddRange(DropItem(EquipmentType.RightHand));
      }
      if (list.Count == 0) {
        if (!CanCarry(EquipmentType.LeftHand)) {
          list.AddRange(DropItem(EquipmentType.LeftHand));
        }
      }
      if (list.Count == 0) {
        return false;
      }
      m_EquipmentSlotItems[EquipmentType.Belt] = list[0];
      m_CombatValue += list[0].CombatValue();
      m_MovementPenalty += list[0].MovementPenalty();
      m_JobPenalty += list[0].JobPenalty();
      m_EquippedItems.Add(list[0]);
      return true;
    }

    /// <summary>
    /// Takes the first belted item, checks that the hands can carry it, and clears the belt slot
    /// before PickupItem puts the item back in a hand.
    /// </summary>
    public bool DrawItem() {
      List<Item> list = EquippedItemsInSlot(EquipmentType.Belt);
      if (list.Count == 0) {
        return false;
      }
      if (!CanCarry(list[0])) {
        return false;
      }
      Remove(list[0]);
      // Nulling the entry, not removing the key, keeps the belt slot present so SheathItem and
      // CanEquip still see it as existing and empty.
      m_EquipmentSlotItems[EquipmentType.Belt] = null;
      return PickupItem(list[0]);
    }
  }
}
