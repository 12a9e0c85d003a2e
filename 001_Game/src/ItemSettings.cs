/*
 * Keeps the game's item classification tables and answers membership and mapping queries by item
 * ID. ReadDefs builds every table fresh from one GameLibrary.ItemSettings, loaded either through
 * the content pipeline or from a mod XML file. It also derives the food and drink sets from the
 * item definitions already loaded in GameDefs. AddNewDefs then merges further mod files into those
 * same tables, so a Read call must come first or the still-null fields make merging throw. On a
 * miss, lookups return null, ItemDef.ITEMID_NONE or "Invalid", depending on the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLibrary;

namespace Game
{
	public sealed class ItemSettings
	{
		/// <summary>
		/// Filled only by ReadDefs from item effects, not from the settings file; AddNewDefs leaves
		/// this set and drinks untouched.
		/// </summary>
		private HashSet<string> food;
		private HashSet<string> drinks;
		private HashSet<string> transportContainers;
		private Dictionary<string, WornEquipmentDef> wornEquipment;
		private HashSet<string> furniture;
		private Dictionary<string, ToolSettings> toolSettings;
		private HashSet<string> weapons;
		private HashSet<string> armor;
		/// <summary>
		/// Holds every pile item ID that appears as a value in itemIDToPileItemID, kept alongside
		/// that map so IsPile is one hash lookup instead of a scan of the map's values.
		/// </summary>
		private HashSet<string> pileIDset;
		private Dictionary<string, string> itemIDToPileItemID;
		private Dictionary<string, string> storages;
		private Dictionary<MaterialType, string> materialTypeToItemID;
		private Dictionary<string, string> itemIDToAmmoID;
		/// <summary>
		/// Maps an ammo item ID to the item IDs that can hold it; the lists are the objects from
		/// the loaded settings, not copies.
		/// </summary>
		private Dictionary<string, List<string>> ammoContainers;
		/// <summary>
		/// Flattened union of all lists in ammoContainers, so IsAmmoContainer needn't search each
		/// list.
		/// </summary>
		private HashSet<string> ammoContainerIDs;
		private Dictionary<string, string> bodyPartIDToItemID;
		private Dictionary<string, string> itemIDtoArtificialBodypartID;
		private List<string> artificialLimbMaterialIDs;
		/// <summary>
		/// Set only by ReadDefs; mod files merged later cannot change this, limbItemID or
		/// defaultWeapon.
		/// </summary>
		private string corpseItemID;
		private string limbItemID;
		private WeaponDef defaultWeapon;

		/// <summary>
		/// Returns the live set, so a caller that adds or removes IDs changes what the class
		/// reports; the same holds for the other collection properties.
		/// </summary>
		public HashSet<string> Food
		{
			get
			{
				return this.food;
			}
		}

		public HashSet<string> Drinks
		{
			get
			{
				return this.drinks;
			}
		}
        public HashSet<string> TransportContainers
		{
			get
			{
				return this.transportContainers;
			}
		}
        public Dictionary<string, WornEquipmentDef> WornEquipment
		{
			get
			{
				return this.wornEquipment;
			}
		}
        public HashSet<string> Furniture
		{
			get
			{
				return this.furniture;
			}
		}
        public HashSet<string> Weapons
		{
			get
			{
				return this.weapons;
			}
		}
        public HashSet<string> Armor
		{
			get
			{
				return this.armor;
			}
		}
        public Dictionary<string, string> StorageIDs
		{
			get
			{
				return this.storages;
			}
		}
        public List<string> ArtificialLimbMaterialIDs
        {
            get
            {
                return this.artificialLimbMaterialIDs;
            }
        }
        public string CorpseItemID
        {
            get
            {
                return this.corpseItemID;
            }
        }
        public string LimbItemID
        {
            get
            {
                return this.limbItemID;
            }
        }
        public WeaponDef DefaultWeapon
        {
            get
            {
                return this.defaultWeapon;
            }
        }

		public void ReadDefsVanilla(string path)
		{
			// Loads through the content manager of the global game instance, whereas ReadDefsMod
			// parses a raw XML path.
			this.ReadDefs(GnomanEmpire.Instance.Content.Load<GameLibrary.ItemSettings>(path));
		}

		public void ReadDefsMod(string path)
		{
			this.ReadDefs(GameLibrary.ItemSettings.ParseXML(path));
		}

		public void AddDefsMod(string path, StringBuilder log)
		{
			// A missing file is skipped with no error and no log line; only files that exist are
			// logged and merged.
			if (File.Exists(path))
			{
                log.AppendLine(string.Format("ItemSettings: {0}", path));
                GameLibrary.ItemSettings itemSettings = GameLibrary.ItemSettings.ParseXML(path);
				this.AddNewDefs(itemSettings);
			}
		}

		/// <summary>
		/// Replaces every table with a new one and discards anything merged earlier, so calling it
		/// again resets all mod additions.
		/// </summary>
		private void ReadDefs(GameLibrary.ItemSettings settings)
		{
			this.food = new HashSet<string>();
			this.drinks = new HashSet<string>();
			// Food and drink come from the definitions' effects, so GameDefs.ItemDefs must be
			// loaded before this runs; an item with both effects lands in both sets.
			foreach (KeyValuePair<string, ItemDef> current in GnomanEmpire.Instance.GameDefs.ItemDefs)
			{
				if (current.Value.HasEffect(ItemEffectType.Food))
				{
					this.food.Add(current.Key);
				}
				if (current.Value.HasEffect(ItemEffectType.Drink))
				{
					this.drinks.Add(current.Key);
				}
			}
			this.transportContainers = new HashSet<string>(settings.TransportContainers);
			this.wornEquipment = new Dictionary<string, WornEquipmentDef>();
			// When the settings list an item ID twice, the first entry wins and later ones are
			// dropped, since Dictionary.Add would throw on a duplicate key.
			foreach (WornEquipmentDef wornEquipmentDef in settings.WornEquipment)
			{
				if (!this.wornEquipment.ContainsKey(wornEquipmentDef.ItemID))
				{
					this.wornEquipment.Add(wornEquipmentDef.ItemID, wornEquipmentDef);
				}
			}
			this.furniture = new HashSet<string>(settings.Furniture);
			this.toolSettings = new Dictionary<string, ToolSettings>();
			foreach (ToolSettings tool in settings.Tools)
			{
				if (!this.toolSettings.ContainsKey(tool.ItemID))
				{
					this.toolSettings.Add(tool.ItemID, tool);
				}
			}
			this.weapons = new HashSet<string>(settings.Weapons);
			this.armor = new HashSet<string>(settings.Armor);
			this.itemIDToPileItemID = new Dictionary<string, string>(settings.ItemIDToPileItemID);
			this.pileIDset = new HashSet<string>();
			// Built after the copy so the pile set matches the map's values exactly; several items
			// mapping to one pile give a single set entry.
			foreach (KeyValuePair<string, string> pileMapping in this.itemIDToPileItemID)
			{
				this.pileIDset.Add(pileMapping.Value);
			}
			this.storages = new Dictionary<string, string>(settings.ItemIDToStorageID);
			this.materialTypeToItemID = new Dictionary<MaterialType, string>(settings.MaterialTypeToItemID);
			this.itemIDToAmmoID = new Dictionary<string, string>(settings.ItemIDToAmmoID);
			// The copy constructor copies only the dictionary, so each container list is still the
			// same object the settings hold.
			this.ammoContainers = new Dictionary<string, List<string>>(settings.AmmoContainersByAmmoItemID);
			this.ammoContainerIDs = new HashSet<string>();
			foreach (KeyValuePair<string, List<string>> ammoEntry in this.ammoContainers)
			{
				foreach (string containerID in ammoEntry.Value)
				{
					this.ammoContainerIDs.Add(containerID);
				}
			}
			this.itemIDtoArtificialBodypartID = new Dictionary<string, string>(settings.ItemIDToArtificialLimbBodyPartID);
			// Unlike AddNewDefs, this copies the list as it stands, so repeated material IDs in
			// the source remain.
			this.artificialLimbMaterialIDs = new List<string>(settings.ArtificialLimbMaterialIDs);
			this.bodyPartIDToItemID = new Dictionary<string, string>(settings.BodyPartIDToItemID);
			this.corpseItemID = settings.CorpseItemID;
			this.limbItemID = settings.LimbItemID;
			this.defaultWeapon = settings.DefaultWeapon;
		}

		/// <summary>
		/// Merges a mod's tables into the ones ReadDefs built without ever overwriting an existing
		/// key, so the earliest definition of an item wins: if the base maps item X to one storage
		/// and a mod maps X to another, X keeps the base storage.
		/// </summary>
		private void AddNewDefs(GameLibrary.ItemSettings settings)
		{
            foreach (string key in settings.TransportContainers)
            {
                this.transportContainers.Add(key);
            }
            foreach (WornEquipmentDef current in settings.WornEquipment)
            {
                if (!this.wornEquipment.ContainsKey(current.ItemID))
                {
                    this.wornEquipment.Add(current.ItemID, current);
                }
            }
            foreach (string key in settings.Furniture)
            {
                this.furniture.Add(key);
            }
            foreach (ToolSettings current in settings.Tools)
            {
                if (!this.toolSettings.ContainsKey(current.ItemID))
                {
                    this.toolSettings.Add(current.ItemID, current);
                }
            }
            foreach (string current in settings.Weapons)
            {
                this.weapons.Add(current);
            }
            foreach (string current in settings.Armor)
            {
                this.armor.Add(current);
            }
            foreach (KeyValuePair<string, string> current in settings.ItemIDToPileItemID)
            {
                // The pile set grows only for new keys, which keeps it equal to the map's values;
                // a skipped duplicate brings no new pile ID.
                if (!this.itemIDToPileItemID.ContainsKey(current.Key))
                {
                    this.itemIDToPileItemID.Add(current.Key, current.Value);
                    this.pileIDset.Add(current.Value);
                }
            }
            foreach (KeyValuePair<string, string> current in settings.ItemIDToStorageID)
            {
                if (!this.storages.ContainsKey(current.Key))
                {
                    this.storages.Add(current.Key, current.Value);
                }
            }
            foreach (KeyValuePair<MaterialType, string> current in settings.MaterialTypeToItemID)
            {
                if (!this.materialTypeToItemID.ContainsKey(current.Key))
                {
                    this.materialTypeToItemID.Add(current.Key, current.Value);
                }
            }
            foreach (KeyValuePair<string, string> current in settings.ItemIDToAmmoID)
            {
                if (!this.itemIDToAmmoID.ContainsKey(current.Key))
                {
                    this.itemIDToAmmoID.Add(current.Key, current.Value);
                }
            }
            foreach (KeyValuePair<string, List<string>> current in settings.AmmoContainersByAmmoItemID)
            {
                if (!this.ammoContainers.ContainsKey(current.Key))
                {
                    // The mod's list is stored by reference, and its IDs enter the flat set only
                    // when the ammo key is new.
                    this.ammoContainers.Add(current.Key, current.Value);
                    foreach (string containerID in current.Value)
                    {
                        this.ammoContainerIDs.Add(containerID);
                    }
                }
            }
            foreach (KeyValuePair<string, string> current in settings.ItemIDToArtificialLimbBodyPartID)
            {
                if (!this.itemIDtoArtificialBodypartID.ContainsKey(current.Key))
                {
                    this.itemIDtoArtificialBodypartID.Add(current.Key, current.Value);
                }
            }
            foreach (string current in settings.ArtificialLimbMaterialIDs)
            {
                // List.Contains scans the whole list, which keeps new repeats out of the material
                // list at linear cost per ID.
                if (!this.artificialLimbMaterialIDs.Contains(current))
                {
                    this.artificialLimbMaterialIDs.Add(current);
                }
            }
            foreach (KeyValuePair<string, string> current in settings.BodyPartIDToItemID)
            {
                if (!this.bodyPartIDToItemID.ContainsKey(current.Key))
                {
                    this.bodyPartIDToItemID.Add(current.Key, current.Value);
                }
            }
		}

		public bool IsTransportContainer(string itemID)
		{
			return this.transportContainers.Contains(itemID);
		}

		public bool IsWornEquipment(string itemID)
		{
			return this.wornEquipment.ContainsKey(itemID);
		}

		public WornEquipmentDef GetWornEquipmentDef(string itemID)
		{
			WornEquipmentDef result;
			if (this.wornEquipment.TryGetValue(itemID, out result))
			{
				return result;
			}
			return null;
		}

		public bool IsWeapon(string itemID)
		{
			return this.weapons.Contains(itemID);
		}

		public bool IsArmor(string itemID)
		{
			return this.armor.Contains(itemID);
		}

		public bool IsWeaponOrArmor(string itemID)
		{
            // The weapon set is checked first, and armor only when that misses.
            if (!this.IsWeapon(itemID))
            {
                return this.IsArmor(itemID);
            }
            return true;
			
		}

		public bool IsTool(string itemID)
		{
			return this.toolSettings.ContainsKey(itemID);
		}

		/// <summary>
		/// Returns null for an item that is not a tool, so IsTool can be used to test first.
		/// </summary>
		public List<string> ToolRelatedSkills(string toolitemID)
		{
			ToolSettings toolSettings;
			if (this.toolSettings.TryGetValue(toolitemID, out toolSettings))
			{
				return toolSettings.RelatedSkills;
			}
			return null;
		}

		public bool ConvertsToResourcePile(string itemID)
		{
			return this.itemIDToPileItemID.ContainsKey(itemID);
		}

		/// <summary>
		/// Returns null when the item has no pile form; ConvertsToResourcePile answers the same
		/// question as a bool.
		/// </summary>
		public string ItemIDToPileID(string itemID)
		{
			string result;
			if (this.itemIDToPileItemID.TryGetValue(itemID, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Tests pile IDs, the values of the pile map, not the items that turn into piles.
		/// </summary>
		public bool IsPile(string itemID)
		{
			return this.pileIDset.Contains(itemID);
		}

		public bool IsStorage(string itemID)
		{
			return this.storages.ContainsKey(itemID);
		}

		/// <summary>
		/// Unlike the other lookups, an unknown item falls back to ItemDef.ITEMID_NONE instead
		/// of null, so callers cannot use null to detect a non-storage item; use IsStorage for
		/// that.
		/// </summary>
		public string ItemIDToStorageID(string itemID)
		{
			string result;
			if (this.storages.TryGetValue(itemID, out result))
			{
				return result;
			}
			return ItemDef.ITEMID_NONE;
		}

		/// <summary>
		/// Null on a miss, unlike the storage and ammo lookups, which return ItemDef.ITEMID_NONE.
		/// </summary>
		public string MaterialTypeToItemID(MaterialType materialType)
		{
			string result;
			if (this.materialTypeToItemID.TryGetValue(materialType, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// An unknown item falls back to ItemDef.ITEMID_NONE, never null.
		/// </summary>
		public string ItemIDToAmmoID(string itemID)
		{
			string result;
			if (this.itemIDToAmmoID.TryGetValue(itemID, out result))
			{
				return result;
			}
			return ItemDef.ITEMID_NONE;
		}

		public bool IsAmmo(string itemID)
		{
			return this.itemIDToAmmoID.ContainsKey(itemID);
		}

		/// <summary>
		/// Returns the stored list itself, so changes made by a caller alter the table; null when
		/// no container is listed for the ammo.
		/// </summary>
		public List<string> ContainersByAmmoItemID(string ammoItemID)
		{
			List<string> result;
			if (this.ammoContainers.TryGetValue(ammoItemID, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Despite the parameter name, this tests the flattened set of container IDs, so it answers
		/// for a container's item ID.
		/// </summary>
		public bool IsAmmoContainer(string ammoItemID)
		{
			return this.ammoContainerIDs.Contains(ammoItemID);
		}

		/// <summary>
		/// An unknown body part falls back to "Invalid", which BodySection tests for.
		/// </summary>
		public string BodyPartToItemID(string bodyPartID)
		{
			string result;
			if (this.bodyPartIDToItemID.TryGetValue(bodyPartID, out result))
			{
				return result;
			}
			return "Invalid";
		}

		/// <summary>
		/// Falls back to "Invalid" like BodyPartToItemID; IsArtificialLimb tells a real miss apart.
		/// </summary>
		public string ItemIDToArtificialLimb(string itemID)
		{
			string result;
			if (this.itemIDtoArtificialBodypartID.TryGetValue(itemID, out result))
			{
                return result;
			}
			return "Invalid";
		}

		public bool IsArtificialLimb(string itemID)
		{
			return this.itemIDtoArtificialBodypartID.ContainsKey(itemID);
		}

		/// <summary>
		/// String == compares by value, and if corpseItemID is null a null argument matches.
		/// </summary>
		public bool IsCorpse(string itemID)
		{
			return this.corpseItemID == itemID;
		}

		public bool IsLimb(string itemID)
		{
			return this.limbItemID == itemID;
		}

		public bool IsCorpseOrLimb(string itemID)
		{
            // True when the ID equals the corpse ID; otherwise the result of the limb comparison.
            if (!(this.corpseItemID == itemID))
            {
                return this.limbItemID == itemID;
            }
            return true;
		}
	}
}
