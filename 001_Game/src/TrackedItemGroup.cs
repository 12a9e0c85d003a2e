/*
 * Tracks a named group of allowed item kinds, optionally narrowed to certain materials per kind,
 * and keeps a running count of matching items in stock. Allowed kinds live in an ItemGroup, and a
 * per-kind material set narrows them; IsMaterialAllowed treats a kind with no set as accepting any
 * material. Changes to the rules call RecountItems, which rebuilds the count from the fortress
 * stock manager. AddItem and RemoveItem instead move the count by one as single items come and go.
 * The reader constructor reads fields in the order Serialize writes them, and also reads an older
 * layout used by saves before version 59.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Common;
using GameLibrary;

namespace Game
{
	public sealed class TrackedItemGroup
	{
		private GameProperty<string> name;

		private ItemGroup allowedItems;

		/// <summary>
		/// Keyed by item ID. A kind with no key has no material limit in IsMaterialAllowed; a key
		/// is added only through AddAllowedMaterial or RemoveAllowedMaterial.
		/// </summary>
		private Dictionary<string, HashSet<string>> allowedMaterials;

		private GameProperty<int> itemCount;

		public GameProperty<string> Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public ItemGroup AllowedItems
		{
			get
			{
				return this.allowedItems;
			}
			set
			{
				this.allowedItems = value;
			}
		}

		public GameProperty<int> ItemCount
		{
			get
			{
				return this.itemCount;
			}
			set
			{
				this.itemCount = value;
			}
		}

		public TrackedItemGroup()
		{
			this.name = new GameProperty<string>("TrackedItemGroup");
			this.allowedItems = new ItemGroup();
			this.allowedMaterials = new Dictionary<string, HashSet<string>>();
			this.itemCount = new GameProperty<int>(0);
		}

		public TrackedItemGroup(BinaryReader reader)
		{
			this.name = new GameProperty<string>(reader.ReadString());
			int count;
			// Saves before version 59 store allowed items as numeric IDs, which are handed to
			// ItemGroup in one batch. Newer saves store each item ID as a string.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 59u)
			{
				uint[] itemIDs = new uint[reader.ReadInt32()];
				for (int i = 0; i < itemIDs.Length; i++)
				{
					itemIDs[i] = reader.ReadUInt32();
				}
				this.allowedItems = new ItemGroup(itemIDs);
			}
			else
			{
				this.allowedItems = new ItemGroup();
				count = reader.ReadInt32();
				for (int j = 0; j < count; j++)
				{
					this.allowedItems.AddItem(reader.ReadString());
				}
			}
			// Each material entry is a key, a material count and then the materials. Old saves
			// write the key and the materials as enum integers, which are turned into their enum
			// names here.
			count = reader.ReadInt32();
			this.allowedMaterials = new Dictionary<string, HashSet<string>>(count);
			for (int k = 0; k < count; k++)
			{
				string itemID;
				if (GnomanEmpire.Instance.LoadingSaveVersion < 59u)
				{
					itemID = ((ItemID)reader.ReadInt32()).ToString();
				}
				else
				{
					itemID = reader.ReadString();
				}
				int materialCount = reader.ReadInt32();
				HashSet<string> materials = new HashSet<string>();
				if (GnomanEmpire.Instance.LoadingSaveVersion < 59u)
				{
					for (int l = 0; l < materialCount; l++)
					{
						materials.Add(((Material)reader.ReadInt32()).ToString());
					}
				}
				else
				{
					for (int m = 0; m < materialCount; m++)
					{
						materials.Add(reader.ReadString());
					}
				}
				this.allowedMaterials.Add(itemID.ToString(), materials);
			}
			// The stored count is restored as saved and is not recomputed from stock.
			this.itemCount = new GameProperty<int>(reader.ReadInt32());
		}

		/// <summary>
		/// Always writes the version 59+ string layout. The field order must match the reading
		/// constructor.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write((string)this.name);
			writer.Write(this.allowedItems.AllowedItems.Count);
			foreach (string itemID in this.allowedItems.AllowedItems)
			{
				writer.Write(itemID);
			}
			writer.Write(this.allowedMaterials.Count);
			foreach (KeyValuePair<string, HashSet<string>> entry in this.allowedMaterials)
			{
				writer.Write(entry.Key);
				writer.Write(entry.Value.Count);
				foreach (string materialID in entry.Value)
				{
					writer.Write(materialID);
				}
			}
			writer.Write(this.itemCount.Value);
		}

		public void RecountItems()
		{
			// Starts from zero and walks every defined item kind. Each allowed kind that has stock
			// data adds its quantity for each material in its set. For example, a set {A, B} with
			// 3 and 2 in stock adds 5.
			this.itemCount.Value = 0;
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			foreach (string itemID in GnomanEmpire.Instance.GameDefs.ItemDefs.Keys)
			{
				if (this.IsItemAllowed(itemID))
				{
					ItemsByQuality itemsByQuality = stockManager.ItemsByQuality(itemID);
					if (itemsByQuality != null)
					{
						HashSet<string> materials;
						if (this.allowedMaterials.TryGetValue(itemID, out materials))
						{
							foreach (string materialID in materials)
							{
								this.itemCount.Value += itemsByQuality.QuantityInStock(ItemQuality.Average, materialID);
							}
							continue;
						}
						// Kinds with no material set are counted under MATERIALID_NONE alone.
						this.itemCount.Value += itemsByQuality.QuantityInStock(ItemQuality.Average, MaterialProperty.MATERIALID_NONE);
					}
				}
			}
		}

		public void AddItem(Item item)
		{
			// Changes the count by one only for items whose kind and material both pass
			// IsMaterialAllowed.
			if (this.IsMaterialAllowed(item.ItemID, item.MaterialID))
			{
				this.itemCount.Value++;
			}
		}

		public void RemoveItem(Item item)
		{
			if (this.IsMaterialAllowed(item.ItemID, item.MaterialID))
			{
				this.itemCount.Value--;
			}
		}

		public bool IsItemAllowed(string itemID)
		{
			return this.allowedItems.IsItemAllowed(itemID);
		}

		public bool IsMaterialAllowed(string itemID, string materialID)
		{
			if (!this.IsItemAllowed(itemID))
			{
				return false;
			}
			HashSet<string> materials;
			// True when the kind has no material set, or when its set contains the material.
			return !this.allowedMaterials.TryGetValue(itemID, out materials) || materials.Contains(materialID);
		}

		public void AddAllowedItem(string itemID)
		{
			// This guard means a kind that is already allowed causes no recount.
			if (!this.allowedItems.IsItemAllowed(itemID))
			{
				this.allowedItems.AddItem(itemID);
				this.RecountItems();
			}
		}

		public void RemoveAllowedItem(string itemID)
		{
			if (this.allowedItems.IsItemAllowed(itemID))
			{
				this.allowedItems.RemoveItem(itemID);
				// The kind's material set is dropped as well, so re-adding the kind later starts
				// with no material limit.
				this.allowedMaterials.Remove(itemID);
				this.RecountItems();
			}
		}

		public void AddAllowedMaterial(string itemID, string materialID)
		{
			// This also allows the kind. If the kind is new, AddAllowedItem has already recounted,
			// so the count is rebuilt twice.
			this.AddAllowedItem(itemID);
			HashSet<string> materials;
			if (this.allowedMaterials.TryGetValue(itemID, out materials))
			{
				materials.Add(materialID);
			}
			else
			{
				materials = new HashSet<string>();
				materials.Add(materialID);
				this.allowedMaterials.Add(itemID, materials);
			}
			this.RecountItems();
		}

		public void RemoveAllowedMaterial(string itemID, string materialID)
		{
			HashSet<string> materials;
			if (this.allowedMaterials.TryGetValue(itemID, out materials))
			{
				materials.Remove(materialID);
			}
			else
			{
				// With no set, the kind had no material limit. A limit is built from the materials
				// now in stock for this kind, minus the one being removed. For example, stock in
				// A, B and C with B removed stores {A, C}. If only the removed material is in
				// stock, the empty set is not stored and the kind stays unlimited.
				materials = new HashSet<string>();
				Dictionary<string, List<Item>> itemsByMaterial = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(itemID);
				foreach (var entry in itemsByMaterial)
				{
					materials.Add(entry.Key);
				}
				materials.Remove(materialID);
				if (materials.Count > 0)
				{
					this.allowedMaterials.Add(itemID, materials);
				}
			}
			this.RecountItems();
		}
	}
}
