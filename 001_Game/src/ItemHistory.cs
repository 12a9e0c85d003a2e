/*
 * ItemHistory records an item's identity and origin: its item and material IDs, quality, optional
 * unique name, the component items it was made from, its crafter and the characters it has killed.
 * Loading happens in two steps. The BinaryReader constructor reads raw IDs and converts older save
 * formats by version, and OnSerializationComplete must run afterwards to turn crafter and kill IDs
 * into CharacterHistory objects and upgrade legacy material and core IDs. Serialize writes the
 * same fields in the order the current-format reader expects. When a change alters an item that is
 * in stocks, the item is removed first and re-added after the change.
 */
namespace Game
{
	using GameLibrary;
	using System;
	using System.Collections.Generic;
	using System.IO;

	public sealed partial class ItemHistory
	{
		/// <summary>
		/// Entity ID used to look up the live Item. The constructors set it to 0, so it must be
		/// assigned through ID before Item(), Name() or stock changes can find the item.
		/// </summary>
		private uint mID;
		private string mItemID;
		private string mMaterialID;
		private ItemQuality mQuality;
		/// <summary>
		/// The list is kept in order; consecutive entries with the same ItemID form one run, and
		/// MaterialAtIndex and FillTemplateMaterials treat each run as one slot.
		/// </summary>
		protected List<Item> mComponents;
		private string mName;
		private CharacterHistory mCrafterHistory;
		/// <summary>
		/// Holds the crafter's character ID read from a save until OnSerializationComplete resolves
		/// it; histories built in code leave it at 0.
		/// </summary>
		private uint mCrafterID;
		private Dictionary<uint, CharacterHistory> mKills;
		/// <summary>
		/// Only the BinaryReader constructor fills this; otherwise it stays null, which
		/// OnSerializationComplete checks for.
		/// </summary>
		private List<uint> mKillIDs;
		public uint ID
		{
			get
			{
				return this.mID;
			}
			set
			{
				this.mID = value;
			}
		}
		public string ItemID
		{
			get
			{
				return this.mItemID;
			}
		}
		public string MaterialID
		{
			get
			{
				return this.mMaterialID;
			}
		}
		public ItemQuality Quality
		{
			get
			{
				return this.mQuality;
			}
			set
			{
				// Goes through ApplyQuality, so setting Legendary on an unnamed item also gives it
				// a random name.
				this.ApplyQuality(value);
			}
		}
		public List<Item> Components
		{
			get
			{
				return this.mComponents;
			}
		}
		public CharacterHistory CrafterHistory
		{
			get
			{
				return this.mCrafterHistory;
			}
			set
			{
				this.mCrafterHistory = value;
			}
		}
		public Dictionary<uint, CharacterHistory> Kills
		{
			get
			{
				return this.mKills;
			}
		}
		#region ItemHistory

		public ItemHistory(string id, string materialID, string name = "")
		{
			this.mID = 0u;
			this.mItemID = id;
			this.mMaterialID = materialID;
			this.mQuality = ItemQuality.Any;
			this.mComponents = new List<Item>();
			this.mName = name;
			this.mCrafterHistory = null;
			this.mCrafterID = 0u;
			this.mKills = new Dictionary<uint, CharacterHistory>();
		}

		/// <summary>
		/// The components list must not be empty, since the material is taken from its first entry;
		/// the list reference itself is stored, not a copy.
		/// </summary>
		public ItemHistory(string id, List<Item> components, string name = "")
		{
			this.mID = 0u;
			this.mItemID = id;
			this.mMaterialID = components[0].MaterialID;
			this.mQuality = ItemQuality.Any;
			this.mComponents = components;
			this.mName = name;
			this.mCrafterHistory = null;
			this.mCrafterID = 0u;
			this.mKills = new Dictionary<uint, CharacterHistory>();
		}

		/// <summary>
		/// Reads the material ID by save version: below 98 it is an int; 98 to 106 and 107 to 108
		/// are strings passed through the two converters; 109 and later are read as is.
		/// </summary>
		public ItemHistory(BinaryReader reader)
		{
			this.mID = 0u;
			if (GnomanEmpire.Instance.LoadingSaveVersion < 97u)
			{
				this.mItemID = Game.Item.ConvertItemID(reader.ReadInt32(), false);
			}
			else
			{
				this.mItemID = reader.ReadString();
			}
			if (GnomanEmpire.Instance.LoadingSaveVersion < 98u)
			{
				this.mMaterialID = Map.ConvertMaterialID(reader.ReadInt32());
			}
			else
			{
				if (GnomanEmpire.Instance.LoadingSaveVersion < 107u)
				{
					this.mMaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
				}
				else
				{
					if (GnomanEmpire.Instance.LoadingSaveVersion < 109u)
					{
						this.mMaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
					}
					else
					{
						this.mMaterialID = reader.ReadString();
					}
				}
			}
			this.mQuality = (ItemQuality)reader.ReadInt32();
			// Saves up to version 100 could carry a quality on a Handcrank; it is cleared here before
			// the rest of the record is read.
			if (GnomanEmpire.Instance.LoadingSaveVersion <= 100u)
			{
				if (this.mItemID == GameLibrary.ItemID.Handcrank.ToString())
				{
					this.mQuality = ItemQuality.Any;
				}
			}
			this.mName = reader.ReadString();
			GameEntityManager eManager = GnomanEmpire.Instance.EntityManager;
			int count = reader.ReadInt32();
			this.mComponents = new List<Item>(count);
			int componentIndex = 0;
			while (componentIndex < count)
			{
				// IDs that do not resolve to an Item in the entity manager are skipped, so the
				// loaded list can be shorter than count.
				Item item = eManager.Entity(reader.ReadUInt32()) as Item;
				if (item != null)
				{
					this.mComponents.Add(item);
				}
				componentIndex++;
			}
			// The crafter and kills are kept as raw IDs here and are resolved in
			// OnSerializationComplete.
			this.mCrafterID = reader.ReadUInt32();
			this.mCrafterHistory = null;
			count = reader.ReadInt32();
			this.mKillIDs = new List<uint>(count);
			this.mKills = new Dictionary<uint, CharacterHistory>(count);
			int killIndex = 0;
			while (killIndex < count)
			{
				this.mKillIDs.Add(reader.ReadUInt32());
				killIndex++;
			}
		}

		/// <summary>
		/// Writes only the current format; mID itself is not written. A missing crafter is written
		/// as 0.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.mItemID);
			writer.Write(this.mMaterialID);
			writer.Write((int)this.mQuality);
			writer.Write(this.mName);
			writer.Write(this.mComponents.Count);
			foreach (Item current in this.mComponents)
			{
				writer.Write(current.ID);
			}
			if (this.mCrafterHistory == null)
			{
				writer.Write(0u);
			}
			else
			{
				writer.Write(this.mCrafterHistory.CharacterID);
			}
			writer.Write(this.mKills.Count);
			foreach (KeyValuePair<uint, CharacterHistory> kill in this.mKills)
			{
				writer.Write(kill.Key);
			}
		}

		/// <summary>
		/// Run this once for each loaded history after the reader constructor. Because mKillIDs is
		/// not cleared, a second run would repeat keys in Dictionary.Add.
		/// </summary>
		public void OnSerializationComplete()
		{
			HistoryManager historyManager = GnomanEmpire.Instance.Region.Fortress.HistoryManager;
			this.mCrafterHistory = historyManager.History(this.mCrafterID);
			if (this.mKillIDs != null)
			{
				foreach (uint current in this.mKillIDs)
				{
					this.mKills.Add(current, historyManager.History(current));
				}
			}
			this.ConvertLegacyMaterial();
			this.ConvertLegacyAutomatonCore();
		}

		/// <summary>
		/// Saves before version 109 may hold a material ID the defs no longer know, in the older
		/// "material.name" form Map's converters give; it becomes the Material of that name.
		/// </summary>
		private void ConvertLegacyMaterial()
		{
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 109u || GnomanEmpire.Instance.GameDefs.MaterialDef(this.mMaterialID) != null)
			{
				return;
			}
			// For example, "material.iron" becomes "iron" and is parsed case-insensitively as a
			// Material; "empty" maps to Air, and a name that doesn't parse leaves the ID
			// unchanged.
			string name = this.mMaterialID.StartsWith("material.") ? this.mMaterialID.Substring("material.".Length) : this.mMaterialID;
			Material material;
			if (name == "empty")
			{
				this.ChangeMaterial(Material.Air);
			}
			else if (Enum.TryParse<Material>(name, true, out material))
			{
				this.ChangeMaterial(material);
			}
		}

		/// <summary>
		/// Saves before version 141 get the configured core item ID for AutomatonCore items. A
		/// stocked item is removed first and re-added after the change, so the fortress files it
		/// under the new ID.
		/// </summary>
		private void ConvertLegacyAutomatonCore()
		{
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 141u)
			{
				return;
			}
			Item item = this.Item();
			if (!(item is AutomatonCore))
			{
				return;
			}
			AutomatonSettings automatonSettings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			if (fortress.StockManager.IsItemInStocks(item))
			{
				fortress.RemoveItem(item);
				this.mItemID = automatonSettings.CoreItemID;
				fortress.AddItem(item);
				return;
			}
			this.mItemID = automatonSettings.CoreItemID;
		}

		/// <summary>
		/// Follows the first component down until it reaches an item with no components, then
		/// returns that item's crafter. Before OnSerializationComplete has run, it looks the
		/// crafter up by mCrafterID instead.
		/// </summary>
		private CharacterHistory OriginHistory()
		{
			if (this.mComponents.Count == 0)
			{
				if (this.mCrafterHistory != null)
				{
					return this.mCrafterHistory;
				}
				return GnomanEmpire.Instance.Region.Fortress.HistoryManager.History(this.mCrafterID);
			}
			else
			{
				return this.mComponents[0].History.OriginHistory();
			}
		}

		private void ChangeMaterial(Material material)
		{
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			Item item = this.Item();
			if (item == null)
			{
				return;
			}
			// The item is taken out of stocks under its old material and put back under the new
			// one. An item that was not in stocks only has its ID changed.
			bool wasInStocks = false;
			if (stockManager.IsItemInStocks(item))
			{
				stockManager.RemoveItem(item);
				wasInStocks = true;
			}
			this.mMaterialID = material.ToString();
			if (wasInStocks)
			{
				stockManager.AddItem(item);
			}
		}

		public string Name()
		{
			if (!this.HasUniqueName())
			{
				// The live Item is looked up by mID and is null when it doesn't resolve.
				return Game.Item.Name(this.mItemID, this.mMaterialID, GnomanEmpire.Instance.EntityManager.Entity(this.mID) as Item);
			}
			return this.mName;
		}

		public string GenericName()
		{
			return Game.Item.Name(this.mItemID, this.mMaterialID, GnomanEmpire.Instance.EntityManager.Entity(this.mID) as Item);
		}

		/// <summary>
		/// With components, this delegates to the first component. Otherwise it returns the
		/// material def's name when there is no crafter or for two specific item IDs. Materials
		/// marked OnlyAddUniqueName give "crafter name + material name" if the crafter has a unique
		/// name; other materials give the crafter's name alone.
		/// </summary>
		public string MaterialName()
		{
			if (this.mComponents.Count == 0)
			{
				MaterialProperty materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(this.mMaterialID);
				if (this.CrafterHistory == null || this.mItemID == ((GameLibrary.ItemID)219).ToString() || this.mItemID == ((GameLibrary.ItemID)221).ToString())
				{
					return materialProperty.Name;
				}
				if (materialProperty.OnlyAddUniqueName)
				{
					if (this.CrafterHistory.HasUniqueName())
					{
						return string.Format("{0} {1}", this.CrafterHistory.Name(), materialProperty.Name);
					}
					return materialProperty.Name;
				}
				else
				{
					return this.CrafterHistory.Name();
				}
			}
			else
			{
				return this.mComponents[0].MaterialName();
			}
		}

		/// <summary>
		/// With component ItemIDs [A, A, B, C] and materials [m1, m2, m3, m4], index 0 gives m1, 1
		/// gives m3, 2 gives m4, and 3 runs past the end and gives the item's own material.
		/// </summary>
		public string MaterialAtIndex(int index)
		{
			if (index < 0 || index >= this.mComponents.Count)
			{
				return this.mMaterialID;
			}
			if (index == 0)
			{
				return this.mComponents[index].MaterialID;
			}
			int componentIndex = 0;
			// Each step skips one whole run; if the last run is passed, componentIndex can equal
			// Count and the item's own material is returned.
			for (int i = 0; i < index; i++)
			{
				componentIndex++;
				while (componentIndex < this.mComponents.Count && this.mComponents[componentIndex].ItemID == this.mComponents[componentIndex - 1].ItemID)
				{
					componentIndex++;
				}
			}
			if (componentIndex >= this.mComponents.Count)
			{
				return this.mMaterialID;
			}
			return this.mComponents[componentIndex].MaterialID;
		}

		/// <summary>
		/// Gives one entry per run, taken from its first component: [A, A, B] yields two materials.
		/// No components yields an empty array.
		/// </summary>
		public void FillTemplateMaterials(out string[] templateMaterialIDs)
		{
			List<string> list = new List<string>();
			int i = 0;
			while (i < this.mComponents.Count)
			{
				list.Add(this.mComponents[i].MaterialID);
				i++;
				while (i < this.mComponents.Count && this.mComponents[i].ItemID == this.mComponents[i - 1].ItemID)
				{
					i++;
				}
			}
			templateMaterialIDs = new string[list.Count];
			list.CopyTo(templateMaterialIDs);
		}

		public void SetName(string name)
		{
			this.mName = name;
		}

		public bool HasUniqueName()
		{
			// mName defaults to the empty string, which marks no unique name.
			return this.mName != "";
		}

		public Item Item()
		{
			return GnomanEmpire.Instance.EntityManager.Entity(this.mID) as Item;
		}

		/// <summary>
		/// Adding the same victim ID twice makes Dictionary.Add throw. At the 50th kill, an unnamed
		/// item announces itself and becomes Legendary. ApplyQuality then names it, so later kills
		/// return early.
		/// </summary>
		public void Killed(Character victim)
		{
			this.mKills.Add(victim.ID, victim.History);
			if (this.HasUniqueName())
			{
				return;
			}
			if (this.mKills.Count >= 50)
			{
				string text = this.GenericName();
				// text[0] assumes the generic name is not empty; the article is "An" before a
				// lowercase vowel.
				if (LanguageSettings.IsLowerCaseVowel(text[0]))
				{
					text = "An " + text;
				}
				else
				{
					text = "A " + text;
				}
				GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format("{0} {1}", text, ItemDef.CraftedText(ItemQuality.Legendary)), false);
				StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
				Item item = this.Item();
				if (stockManager.IsItemInStocks(item))
				{
					Fortress fortress = GnomanEmpire.Instance.Fortress;
					fortress.RemoveItem(item);
					this.Quality = ItemQuality.Legendary;
					fortress.AddItem(item);
					return;
				}
				this.Quality = ItemQuality.Legendary;
			}
		}

		/// <summary>
		/// Only Legendary on an item with no unique name triggers naming, using the player
		/// faction's language and the item ID.
		/// </summary>
		private void ApplyQuality(ItemQuality value)
		{
			this.mQuality = value;
			if (this.mQuality != ItemQuality.Legendary)
			{
				return;
			}
			if (this.HasUniqueName())
			{
				return;
			}
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			this.SetName(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomItemName(playerFaction.FactionDef.LanguageID, this.mItemID));
		}
		#endregion ItemHistory
	}
}
