/*
 * Holds a named uniform as a fixed array of equipment slots, each storing an item ID, a material
 * ID and a quality rule, and checks fortress stock against those slots for a squad member. The
 * string constructor builds default slots. The reader constructor and Serialize read and write the
 * name followed by every slot in index order, so the two layouts must stay in step. FindItem and
 * FindAmmo search stock for the closest matching item, trying candidate item IDs and allowed
 * materials in list order. DoesItemMatchUniform, IsBestItem and IsItemBetter judge an item that is
 * already known against the same slot rules and the same preference orders.
 */
namespace Game
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using GameLibrary;

    public sealed class Uniform
    {
        #region Constants

        /// <summary>
        /// EquipmentType values are cast to int and used directly as indices into the slot array,
        /// so every slot type passed to the methods below must convert to a value under this count.
        /// </summary>
        public const uint NumberOfEquipmentSlots = 8;

        #endregion

        #region Fields

        private string mName;

        /// <summary>
        /// After either constructor this holds exactly NumberOfEquipmentSlots non-null entries, and
        /// the methods index it with no bounds or null checks.
        /// </summary>
        private EquipmentSlot[] mEquipmentSlots;

        #endregion

        #region Constructors and Destructors

        public Uniform(String name)
        {
            mName = name;
            mEquipmentSlots = new EquipmentSlot[NumberOfEquipmentSlots];
            for (int i = 0; i < mEquipmentSlots.Length; ++i)
            {
                mEquipmentSlots[i] = new EquipmentSlot();
            }
        }

        /// <summary>
        /// Reads the name, then one slot record per index; this must mirror Serialize, which writes
        /// the name and then every slot in array order.
        /// </summary>
        public Uniform(BinaryReader reader)
        {
            mName = reader.ReadString();
            mEquipmentSlots = new EquipmentSlot[NumberOfEquipmentSlots];
            for (int i = 0; i < mEquipmentSlots.Length; ++i)
            {
                mEquipmentSlots[i] = new EquipmentSlot(reader);
            }
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get
            {
                return this.mName;
            }

            set
            {
                this.mName = value;
            }
        }
        
        /// <summary>
        /// Returns the live array rather than a copy, so a caller that replaces or edits an element
        /// changes this uniform directly.
        /// </summary>
        public EquipmentSlot[] EquipmentSlots
        {
            get 
            {
                return mEquipmentSlots;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the name first and then each slot in array order, the exact layout the
        /// BinaryReader constructor reads back.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mName);
            foreach (EquipmentSlot slot in mEquipmentSlots)
            {
                slot.Serialize(writer);
            }
        }

        /// <summary>
        /// Overwrites the item and material of the existing slot at this index rather than adding
        /// one; the slot's quality and at-least flag stay as they were.
        /// </summary>
        public void AddEquipmentSlot(EquipmentType slotIndex, string itemID, string materialID)
        {
            int index = (int)slotIndex;

            mEquipmentSlots[index].mItemID = itemID;
            mEquipmentSlots[index].mMaterialID = materialID;
        }

        /// <summary>
        /// Returns null when the slot holds "Item:None" or no stock matches. The generic IDs
        /// "Item:WeaponT1" and "Item:WeaponT2" are first expanded into concrete candidate item IDs,
        /// while any other ID is searched as it stands.
        /// </summary>
        public Item FindItem(Character squadMember, EquipmentType slotIndex)
        {
            int index = (int)slotIndex;

            if (mEquipmentSlots[index].mItemID != "Item:None")
            {
                if (mEquipmentSlots[index].mItemID == "Item:WeaponT1" || mEquipmentSlots[index].mItemID == "Item:WeaponT2")
                {
                    // Collects the candidates in search order; in a non-hand slot it holds armor
                    // IDs, not weapons.
                    List<String> validWeapons = new List<String>();

                    GameDefs defs = GnomanEmpire.Instance.GameDefs;

                    // If we're looking for a weapon we
                    //   will order the weapons we would
                    //   match to by the squad members
                    //   highest weapon skill and then 
                    //   look for each in the order
                    if ((int)slotIndex == (int)EquipmentType.RightHand || (int)slotIndex == (int)EquipmentType.LeftHand)
                    {
                        UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
                        // WeaponT1 selects the one-handed groups and WeaponT2 the two-handed
                        // groups. Groups keep their configured order, and only the IDs inside each
                        // group are sorted by the member's skill with that weapon, so a group [A,
                        // B] with skills 2 and 5 yields B, then A.
                        List<List<String>> weapons = mEquipmentSlots[index].mItemID == "Item:WeaponT1" ? settings.Any1HWeapon : settings.Any2HWeapon;
                        foreach (List<String> subItems in weapons)
                        {
                            foreach(String itemID in subItems.OrderByDescending(weaponID => this.GetWeaponSkillLevel(squadMember, weaponID)))
                            {
                                ItemDef subDef = defs.ItemDef(itemID);
                                validWeapons.Add(itemID);
                            }
                        }
                    }
                    else
                    {
                        UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
                        // In a slot other than the two hands, the candidates are every armor entry
                        // whose definition equips into this slot, kept in the armor list's order.
                        foreach (string possibleItemID in settings.Armor)
                        {
                            ItemDef itemDef = defs.ItemDef(possibleItemID);
                            if (itemDef.EquipSlot == slotIndex)
                            {
                                validWeapons.Add(possibleItemID);
                            }
                        }
                    }



                    // With "Material:Any", each candidate is tried in every allowed material, in
                    // list order, before the next candidate is tried, so candidate order outranks
                    // material order. After its listed materials fail, the same candidate is
                    // searched once more with the literal "Material:Any" ID.
                    if (mEquipmentSlots[index].mMaterialID == "Material:Any")
                    {
                        StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                        UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
                        foreach(String itemID in validWeapons)
                        {
                            List<string> materialIDs = settings.AllowedMaterialsPerItemIDs[itemID];

                            foreach (string materialID in materialIDs)
                            {
                                Item item = stockManager.FindClosestItem(squadMember.Position, itemID, materialID, mEquipmentSlots[index].mQuality, mEquipmentSlots[index].mAtLeastQuality, false, false);
                                if (item != null)
                                {
                                    return item;
                                }
                            }

                            Item anyItem = stockManager.FindClosestItem(squadMember.Position, itemID, mEquipmentSlots[index].mMaterialID, mEquipmentSlots[index].mQuality, mEquipmentSlots[index].mAtLeastQuality, false, false);
                            if (anyItem != null)
                            {
                                return anyItem;
                            }
                        }
                    }
                    else
                    {
                        // With a fixed material, the first candidate that has stock in that
                        // material is returned.
                        foreach (String itemID in validWeapons)
                        {
                            Item item = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(squadMember.Position, itemID, mEquipmentSlots[index].mMaterialID, mEquipmentSlots[index].mQuality, mEquipmentSlots[index].mAtLeastQuality, false, false);
                            if (item != null)
                            {
                                return item;
                            }
                        }
                    }

                }
                else if (mEquipmentSlots[index].mMaterialID == "Material:Any")
                {
                    StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                    UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
                    List<string> materialIDs = settings.AllowedMaterialsPerItemIDs[mEquipmentSlots[index].mItemID];

                    foreach (string materialID in materialIDs)
                    {
                        Item item = stockManager.FindClosestItem(squadMember.Position, mEquipmentSlots[index].mItemID, materialID, mEquipmentSlots[index].mQuality, mEquipmentSlots[index].mAtLeastQuality, false, false);
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
                else
                {
                    // A fully specified slot needs only one search, and its result, which may be
                    // null, is returned directly.
                    return GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(squadMember.Position, mEquipmentSlots[index].mItemID, mEquipmentSlots[index].mMaterialID, mEquipmentSlots[index].mQuality, mEquipmentSlots[index].mAtLeastQuality, false, false);
                }
            }

            return null;
        }

        /// <summary>
        /// Materials listed before the requested one are tried first, and reaching the requested
        /// material ends that loop. With allowed [M1, M2, M3] and a request for M2, it tries M1,
        /// then M2 alone, and returns null without trying M3. If the requested material is not in
        /// the list, every listed material is tried first.
        /// </summary>
        public Item FindAmmo(Character squadMember, string ammoType, string materialID)
        {
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            List<String> materialIDs = settings.AllowedMaterialsPerItemIDs[ammoType];

            foreach (String possibleMaterialID in materialIDs)
            {
                if (possibleMaterialID == materialID)
                {
                    break;
                }

                Item item = stockManager.FindClosestItem(squadMember.Position, ammoType, possibleMaterialID, ItemQuality.Masterful, false, false, false);
                if (item != null)
                {
                    return item;
                }
            }

            // For a concrete material, the single search below decides the result. Only a
            // "Material:Any" request reaches the final search with the literal ID.
            if (materialID != "Material:Any")
            {
                Item secondItem = stockManager.FindClosestItem(squadMember.Position, ammoType, materialID, ItemQuality.Masterful, false, false, false);
                if (secondItem != null)
                {
                    return secondItem;
                }
                else
                {
                    return null;
                }
            }

            Item anyItem = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(squadMember.Position, ammoType, "Material:Any", ItemQuality.Masterful, false, false, false);
            if (anyItem != null)
            {
                return anyItem;
            }

            return null;
        }

        /// <summary>
        /// Returns false as soon as ammo is available in a material ranked above the given one.
        /// Reaching the given material, or exhausting the list when it is absent, returns true.
        /// </summary>
        public bool IsBestAmmo(Character squadMember, string ammoType, string materialID)
        {
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            List<String> materialIDs = settings.AllowedMaterialsPerItemIDs[ammoType];

            foreach (String possibleMaterialID in materialIDs)
            {
                if (possibleMaterialID == materialID)
                {
                    return true;
                }

                if (stockManager.IsItemAvailable(squadMember.Position, ammoType, possibleMaterialID, GameLibrary.ItemQuality.Masterful, false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Definitions without weapon data score 0, so such IDs sort after every skilled weapon in
        /// the descending order.
        /// </summary>
        private int GetWeaponSkillLevel(Character character, string itemID)
        {
            GameLibrary.ItemDef def = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);

            if (def.WeaponDef == null)
            {
                return 0;
            }

            return character.SkillLevel(def.WeaponDef.Skill);
        }

        /// <summary>
        /// The material must equal the slot's unless the slot says "Material:Any". When the slot's
        /// at-least flag is set, quality must be the slot's or higher; otherwise it must match
        /// exactly.
        /// </summary>
        public bool DoesItemMatchUniform(Item item, EquipmentType slotIndex)
        {
            EquipmentSlot slot = mEquipmentSlots[(int)slotIndex];

            if (slot.mMaterialID != "Material:Any")
            {
                if (item.MaterialID != slot.mMaterialID)
                {
                    return false;
                }
            }

            if (slot.mAtLeastQuality)
            {
                if (item.Quality < slot.mQuality)
                {
                    return false;
                }
            }
            else if (item.Quality != slot.mQuality)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the item fails the slot's quality or material rule, has the wrong
        /// handedness for a generic weapon slot, or when stock holds something the uniform prefers.
        /// The candidate list is built the same way as in FindItem.
        /// </summary>
        public bool IsBestItem(Character squadMember, Item item, EquipmentType slotIndex)
        {
            UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            EquipmentSlot slot = mEquipmentSlots[(int)slotIndex];

            List<string> materialIDs = new List<string>();
            // The list starts as just the slot's own material and is replaced by the item's
            // allowed list only when the slot says "Material:Any".
            materialIDs.Add(slot.mMaterialID);

            if (slot.mAtLeastQuality)
            {
                if (slot.mQuality > item.Quality)
                {
                    return false;
                }
            }
            else if (slot.mQuality != item.Quality)
            {
                return false;
            }

            if (slot.mMaterialID != "Material:Any")
            {
                if (item.MaterialID != slot.mMaterialID)
                {
                    return false;
                }
            }
            else
            {
                materialIDs = settings.AllowedMaterialsPerItemIDs[slot.mItemID];
            }

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            List<String> validItems = new List<String>();
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            if (slot.mItemID == "Item:WeaponT1" || slot.mItemID == "Item:WeaponT2")
            {
                if (slot.mItemID == "Item:WeaponT1")
                {
                    if (settings.Is2HWeapon(item.ItemID))
                    {
                        return false;
                    }
                }
                if (slot.mItemID == "Item:WeaponT2")
                {
                    if (!settings.Is2HWeapon(item.ItemID))
                    {
                        return false;
                    }
                }

                if ((int)slotIndex == (int)EquipmentType.RightHand || (int)slotIndex == (int)EquipmentType.LeftHand)
                {
                    List<List<String>> weapons = slot.mItemID == "Item:WeaponT1" ? settings.Any1HWeapon : settings.Any2HWeapon;
                    foreach (List<String> subItems in weapons)
                    {
                        foreach(String itemID in subItems.OrderByDescending(weaponID => this.GetWeaponSkillLevel(squadMember, weaponID)))
                        {
                            ItemDef subDef = defs.ItemDef(itemID);
                            validItems.Add(itemID);
                        }
                    }
                }
                else
                {
                    foreach (string possibleItemID in settings.Armor)
                    {
                        ItemDef itemDef = defs.ItemDef(possibleItemID);
                        if (itemDef.EquipSlot == slotIndex)
                        {
                            validItems.Add(possibleItemID);
                        }
                    }
                }
            }
            else
            {
                validItems.Add(slot.mItemID);
            }

            // Materials ranked above the item's material are checked first: any candidate with
            // stock in one of them makes the item not the best. At the first entry that equals the
            // item's material or is the literal "Material:Any", candidates ranked before the item
            // are checked, and the walk stops there. With allowed [Steel, Iron] and an iron item,
            // any stocked steel candidate returns false.
            foreach (string materialID in materialIDs)
            {
                if (materialID == item.MaterialID || materialID == "Material:Any")
                {
                    foreach(string possibleItemID in validItems)
                    {
                        if (possibleItemID == item.ItemID)
                        {
                            // For an at-least slot, a copy one quality step higher also beats the
                            // item; the Masterful check keeps Quality + 1 from passing the top
                            // quality.
                            if (slot.mAtLeastQuality == true && item.Quality < ItemQuality.Masterful && stockManager.IsItemAvailable(squadMember.Position, possibleItemID, materialID, item.Quality + 1, slot.mAtLeastQuality))
                            {
                                return false;
                            }
                            break;
                        }
                        else if (stockManager.IsItemAvailable(squadMember.Position, possibleItemID, materialID, slot.mQuality, slot.mAtLeastQuality))
                        {
                            return false;
                        }
                    }
                    break;
                }
                else
                {
                    foreach (string possibleItemID in validItems)
                    {
                        if (stockManager.IsItemAvailable(squadMember.Position, possibleItemID, materialID, slot.mQuality, slot.mAtLeastQuality))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only the candidate item is checked against the slot's quality and material rules; the
        /// current item is checked only for handedness in generic weapon slots. Both are then
        /// ranked with the same material and candidate orders that FindItem uses.
        /// </summary>
        public bool IsItemBetter(Character squadMember, Item item, Item currentItem, EquipmentType slotIndex)
        {
            UniformSettings settings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            EquipmentSlot slot = mEquipmentSlots[(int)slotIndex];

            List<string> materialIDs = new List<string>();
            materialIDs.Add(slot.mMaterialID);

            if (slot.mAtLeastQuality)
            {
                if (slot.mQuality > item.Quality)
                {
                    return false;
                }
            }
            else if (slot.mQuality != item.Quality)
            {
                return false;
            }

            if (slot.mMaterialID != "Material:Any")
            {
                if (item.MaterialID != slot.mMaterialID)
                {
                    return false;
                }
            }
            else
            {
                materialIDs = settings.AllowedMaterialsPerItemIDs[slot.mItemID];
            }

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            List<String> validItems = new List<String>();
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            if (slot.mItemID == "Item:WeaponT1" || slot.mItemID == "Item:WeaponT2")
            {
                if (slot.mItemID == "Item:WeaponT1")
                {
                    if (settings.Is2HWeapon(item.ItemID))
                    {
                        return false;
                    }
                }
                if (slot.mItemID == "Item:WeaponT2")
                {
                    if (!settings.Is2HWeapon(item.ItemID))
                    {
                        return false;
                    }
                }

                if (slot.mItemID == "Item:WeaponT1")
                {
                    if (settings.Is2HWeapon(currentItem.ItemID))
                    {
                        return false;
                    }
                }
                if (slot.mItemID == "Item:WeaponT2")
                {
                    if (!settings.Is2HWeapon(currentItem.ItemID))
                    {
                        return false;
                    }
                }

                if ((int)slotIndex == (int)EquipmentType.RightHand || (int)slotIndex == (int)EquipmentType.LeftHand)
                {
                    List<List<String>> weapons = slot.mItemID == "Item:WeaponT1" ? settings.Any1HWeapon : settings.Any2HWeapon;
                    foreach (List<String> subItems in weapons)
                    {
                        foreach(String itemID in subItems.OrderByDescending(weaponID => this.GetWeaponSkillLevel(squadMember, weaponID)))
                        {
                            ItemDef subDef = defs.ItemDef(itemID);
                            validItems.Add(itemID);
                        }
                    }
                }
                else
                {
                    foreach (string possibleItemID in settings.Armor)
                    {
                        ItemDef itemDef = defs.ItemDef(possibleItemID);
                        if (itemDef.EquipSlot == slotIndex)
                        {
                            validItems.Add(possibleItemID);
                        }
                    }
                }
            }
            else
            {
                validItems.Add(slot.mItemID);
            }

            // Both lists run in preference order, so the first material that matches either item
            // decides. If it matches the current item's material, the candidate must share that
            // material and come earlier in the weapon or armor list. A "Material:Any" entry also
            // lets a differing material win. If it first matches the candidate's material, the
            // candidate's material ranks higher and it wins.
            foreach (string materialID in materialIDs)
            {
                if (materialID == currentItem.MaterialID || materialID == "Material:Any")
                {
                    if (item.MaterialID != currentItem.MaterialID)
                    {
                        return materialID != currentItem.MaterialID;
                    }

                    // Here both items share a material, so whichever item ID appears first in the
                    // candidate list decides.
                    foreach (string possibleItemID in validItems)
                    {
                        if (possibleItemID == currentItem.ItemID)
                        {
                            if (item.ItemID != currentItem.ItemID)
                            {
                                return false;
                            }
                            else
                            {
                                // When the item ID and material are the same, an at-least slot
                                // prefers strictly higher quality. An exact-quality slot never
                                // replaces an equal item.
                                if (slot.mAtLeastQuality)
                                {
                                    return item.Quality > currentItem.Quality;
                                }

                                return false;
                            }
                        }
                        else if (possibleItemID == item.ItemID)
                        {
                            return true;
                        }
                    }

                    // When neither item ID is in the candidate list, the candidate does not win.
                    return false;
                }
                else if (materialID == item.MaterialID)
                {
                    return true;
                }
            }

            // When no listed material matches either item, the current item is kept.
            return false;
        }

        #endregion
    }
}
