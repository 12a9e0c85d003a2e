/*
 * Models an object on the fortress map that can be placed, claimed and built from other items. Its
 * identity, material, quality and components live in an ItemHistory, and its static data comes
 * from an ItemDef looked up by item ID. Items are either built fresh or read from a save; on load,
 * claimant and parent are kept as raw IDs until OnSerializationComplete resolves them and
 * reconciles stocks, stockpile flags and older save formats. Spawning, moving or losing a floor
 * runs FallCheck; a falling item joins the update list, and Update moves it down until HasLanded
 * finds support. Value, names and effects come from the definitions, recursing through components.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Game
{
  /// <summary>
  /// A parented item has no independent place for readers: Position, the light level used in Draw
  /// and the drawn screen position all follow the parent entity.
  /// </summary>
  public class Item : GameEntity
  {
    /// <summary>
    /// Holds the item ID, material, quality, crafter and component list. ItemID, MaterialID, the
    /// name methods and the value methods all read through it, so it must be set before mItemDef is
    /// looked up.
    /// </summary>
    private ItemHistory mHistory;
    private float mDamageTaken;
    private bool mInStockpile;
    /// <summary>
    /// mClaimedBy is the live claimant. mClaimedByID only carries the claimant's ID from the load
    /// constructor until OnSerializationComplete looks it up, after which the field is reset.
    /// </summary>
    private Character mClaimedBy;
    /// <summary>
    /// Same split as the claimant: mParent is the live reference, and mParentID is the loaded ID
    /// waiting for OnSerializationComplete to resolve it.
    /// </summary>
    private GameEntity mParent;
    private uint mParentID;
    private uint mClaimedByID;
    /// <summary>
    /// -Vector3.One marks an item that is not falling. Any other value is the cell where the
    /// current fall began; FallCheck, Update, HasLanded and SetParent test or reset it.
    /// </summary>
    private Vector3 mFallStartPosition;
    /// <summary>
    /// Accumulates scaled frame time while the item falls; Update spends it in fixed steps, one
    /// move per step.
    /// </summary>
    private float mFallTimer;
    protected ItemDef mItemDef;
    /// <summary>
    /// Assigned in OnSpawn and in the load constructor, and read through HasSpawned.
    /// </summary>
    protected bool mHasSpawned;

    /// <summary>
    /// Save versions from which a raiding envoy stores whether it returns empty-handed, and then
    /// the value of the items it collected.
    /// </summary>
    public const uint SaveVersionRaidEmptyHanded = 96;
    public const uint SaveVersionRaidValue = 97;

    /// <summary>
    /// The history is created before the ItemDef lookup at the end because ItemID, which that
    /// lookup uses, reads the history.
    /// </summary>
    public Item(Vector3 pos, string id, string materialID)
      : base(pos)
    {
      this.mHistory = new ItemHistory(id, materialID, "");
      this.mDamageTaken = A.ConstantPool.GetSingle(9372);
      this.mInStockpile = A.ConstantPool.GetInt32(9376) != 0;
      this.mClaimedBy = null;
      this.mClaimedByID = (uint) A.ConstantPool.GetInt32(9380);
      this.mParent = null;
      this.mParentID = (uint) A.ConstantPool.GetInt32(9384);
      this.mFallStartPosition = -Vector3.One;
      this.mFallTimer = A.ConstantPool.GetSingle(9388);
      this.mItemDef = GnomanEmpire.Instance.GameDefs.ItemDef(this.ItemID);
    }

    /// <summary>
    /// Each component gets this item as its Parent before the history takes the list. Through
    /// SetParent, this drops the component from any StorageContainer that held it and cancels any
    /// fall in progress.
    /// </summary>
    public Item(Vector3 pos, string id, List<Item> components)
      : base(pos)
    {
      using (List<Item>.Enumerator enumerator = components.GetEnumerator())
      {
        while (enumerator.MoveNext())
          enumerator.Current.Parent = this;
      }
      this.mHistory = new ItemHistory(id, components, "");
      this.mDamageTaken = A.ConstantPool.GetSingle(9392);
      this.mInStockpile = A.ConstantPool.GetInt32(9396) != 0;
      this.mClaimedBy = null;
      this.mClaimedByID = (uint) A.ConstantPool.GetInt32(9400);
      this.mParent = null;
      this.mParentID = (uint) A.ConstantPool.GetInt32(9404);
      this.mFallStartPosition = -Vector3.One;
      this.mFallTimer = A.ConstantPool.GetSingle(9408);
      this.mItemDef = GnomanEmpire.Instance.GameDefs.ItemDef(this.ItemID);
    }

    /// <summary>
    /// Reads the fields in the order Serialize writes them after the base fields. Claimant and
    /// parent are read as raw IDs because those entities may not be loaded yet; the
    /// serialization-finished callback has OnSerializationComplete resolve them once every entity
    /// exists.
    /// </summary>
    public Item(BinaryReader reader, GameEntityManager entMan)
      : base(reader, entMan)
    {
      this.mDamageTaken = A.ConstantPool.GetSingle(9412);
      // Saves older than a pooled version stored damage as a counted list of floats. Those floats
      // are read here only to keep the reader positioned for the fields that follow, so
      // mDamageTaken keeps the value set just above.
      if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9416))
      {
        int length = reader.ReadInt32();
        float[] legacyDamage = length <= A.ConstantPool.GetInt32(9420) ? (float[]) null : new float[length];
        for (int index = A.ConstantPool.GetInt32(9424); index < length; index += A.ConstantPool.GetInt32(9428))
          legacyDamage[index] = reader.ReadSingle();
      }
      else
        this.mDamageTaken = reader.ReadSingle();
      this.mInStockpile = reader.ReadBoolean();
      this.mClaimedBy = null;
      this.mClaimedByID = reader.ReadUInt32();
      this.mParent = null;
      this.mParentID = reader.ReadUInt32();
      // The fall start point is stored as three ints, so fractional coordinates are truncated; the
      // all-minus-one sentinel survives the round trip unchanged.
      this.mFallStartPosition = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
      this.mFallTimer = reader.ReadSingle();
      entMan.AddToSerializationFinishedCallback(this);
      this.mHasSpawned = A.ConstantPool.GetInt32(9432) != 0;
    }

    /// <summary>
    /// Setting the ID also registers the history with the fortress HistoryManager under that ID, so
    /// assigning a new ID registers the same history again under the new key.
    /// </summary>
    public override uint ID
    {
      get
      {
        return base.ID;
      }
      set
      {
        base.ID = value;
        this.RegisterHistory();
      }
    }

    /// <summary>
    /// A parented item reports its parent's position, so items inside a container or held by a
    /// character move with it. The setter still writes the item's own position, which stays hidden
    /// until the parent is cleared.
    /// </summary>
    public override Vector3 Position
    {
      get
      {
        if (this.mParent == null)
          return base.Position;
        else
          return this.mParent.Position;
      }
      set
      {
        base.Position = value;
      }
    }

    public ItemHistory History
    {
      get
      {
        return this.mHistory;
      }
      // Goes through SetHistory so mItemDef is refreshed to match the new history's ItemID.
      set
      {
        this.SetHistory(value);
      }
    }

    public string ItemID
    {
      get
      {
        return this.mHistory.ItemID;
      }
    }

    public string MaterialID
    {
      get
      {
        return this.mHistory.MaterialID;
      }
    }

    public GameLibrary.ItemQuality Quality
    {
      get
      {
        return this.mHistory.Quality;
      }
      set
      {
       this.mHistory.Quality = value;
      }
    }

    public float DamageTaken
    {
      get
      {
        return this.mDamageTaken;
      }
      set
      {
        this.mDamageTaken = value;
      }
    }

    public bool InStockpile
    {
      get
      {
        return this.mInStockpile;
      }
      // Goes through SetInStockpile, which may refuse true outside a stockpile cell and notifies
      // both the stockpile and the StockManager.
      set
      {
        this.SetInStockpile(value);
      }
    }

    public virtual bool Claimed
    {
      get
      {
        // Derived only from whether mClaimedBy is null, compared against a pooled value; ClaimedBy
        // returns the character itself.
        return (this.mClaimedBy == null ? 1 : 0) == A.ConstantPool.GetInt32(8664);
      }
    }

    public Character ClaimedBy
    {
      get
      {
        return this.mClaimedBy;
      }
    }

    public CharacterHistory CrafterHistory
    {
      get
      {
        return this.mHistory.CrafterHistory;
      }
      set
      {
       this.mHistory.CrafterHistory = value;
      }
    }

    public GameEntity Parent
    {
      get
      {
        return this.mParent;
      }
      // Goes through the virtual SetParent, so container removal and the fall reset happen on
      // every assignment.
      set
      {
        this.SetParent(value);
      }
    }

    /// <summary>
    /// Meaningful only between the load constructor and OnSerializationComplete, which resets it
    /// after resolving mParent. Serialize writes the ID taken from mParent, not this field.
    /// </summary>
    public uint ParentID
    {
      get
      {
        return this.mParentID;
      }
    }

    public ItemDef ItemDef
    {
      get
      {
        return this.mItemDef;
      }
    }

    public bool HasSpawned
    {
      get
      {
        return this.mHasSpawned;
      }
    }

    /// <summary>
    /// Runs once every entity is loaded. It resolves saved references, applies repairs for older
    /// save versions, then settles falling, resource piles and the stockpile flag, in that order.
    /// </summary>
    public override void OnSerializationComplete()
    {
      base.OnSerializationComplete();
      // An invalid item is removed from the fortress lists, but the method keeps going unless the
      // history is also missing.
      if (!this.IsValid())
        GnomanEmpire.Instance.Fortress.RemoveItem(this);
      if (this.mHistory == null)
        return;
      GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
      // The claimant ID is resolved only when it differs from a pooled value. The as-cast leaves
      // mClaimedBy null when the entity is missing or is not a Character, and the ID field is
      // cleared afterwards either way.
      if ((int) this.mClaimedByID != A.ConstantPool.GetInt32(8668))
      {
        this.mClaimedBy = (object) entityManager.Entity(this.mClaimedByID) as Character;
      }
      this.mClaimedByID = (uint) A.ConstantPool.GetInt32(8672);
      // A parent ID that resolves to no entity destroys the item, so a child whose parent did not
      // load does not linger. The ID field is cleared afterwards.
      if ((int) this.mParentID != A.ConstantPool.GetInt32(8676))
      {
        this.mParent = entityManager.Entity(this.mParentID);
        if (this.mParent == null)
          this.Destroy();
      }
      this.mParentID = (uint) A.ConstantPool.GetInt32(8680);
      // The fall check runs only when the ID differs from a pooled value, the item is on the map
      // and it is listed among its cell's objects. Carried or contained items are therefore not
      // dropped on load.
      if ((int) this.ID != A.ConstantPool.GetInt32(8684) && !this.IsOffMap && this.Cell().Objects.Contains((GameEntity) this))
        this.FallCheck();
      // For saves older than a pooled version, this item and one of its components are compared
      // with given item IDs. If they match, components at a pooled index whose ID matches another
      // given ID are removed and destroyed; the loop bounds and the index also come from the pool.
      if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8688) && this.ItemID == ((object) (ItemID) A.ConstantPool.GetInt32(8692)).ToString() && (this.mHistory.Components.Count > A.ConstantPool.GetInt32(8696) && this.mHistory.Components[A.ConstantPool.GetInt32(8700)].ItemID == ((object) (ItemID) A.ConstantPool.GetInt32(8704)).ToString()))
      {
        Item component;
        for (int index = A.ConstantPool.GetInt32(8708); index < A.ConstantPool.GetInt32(8724); index += A.ConstantPool.GetInt32(8720))
        {
          component = this.mHistory.Components[A.ConstantPool.GetInt32(8712)];
          if (component.ItemID == ((object) (ItemID) A.ConstantPool.GetInt32(8716)).ToString())
          {
            this.mHistory.Components.Remove(component);
            component.Destroy();
          }
        }
      }
      // For saves from a pooled version on, stocks are reconciled with the map. An item lying in
      // its cell but unknown to the StockManager is added to the fortress. An unparented item
      // known to stocks but absent from its cell is passed through MoveTo at its own position.
      if (GnomanEmpire.Instance.LoadingSaveVersion >= A.ConstantPool.GetInt32(8728) && !this.IsOffMap)
      {
        if (!GnomanEmpire.Instance.Fortress.StockManager.IsItemInStocks(this) && this.Cell().Objects.Contains(this))
          GnomanEmpire.Instance.Fortress.AddItem(this);
        if (this.mParent == null && !this.Cell().Objects.Contains(this) && GnomanEmpire.Instance.Fortress.StockManager.IsItemInStocks(this))
          this.MoveTo(this.Position, A.ConstantPool.GetInt32(8732) != 0);
      }
      StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
      // For older saves, an artificial limb whose parent is a Character and which is missing from
      // stocks is claimed by that character and added to the fortress. Each component whose Parent
      // is not this item is then removed from the fortress, unclaimed and reattached by writing
      // its fields directly, which bypasses SetParent's container removal and fall reset.
      if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8736) && GnomanEmpire.Instance.GameDefs.ItemSettings.IsArtificialLimb(this.ItemID) && this.mParent is Character && !stockManager.IsItemInStocks(this))
      {
        this.Claim(this.mParent as Character);
        GnomanEmpire.Instance.Fortress.AddItem(this);
        foreach (Item component in this.History.Components)
        {
          if (component.Parent != this)
          {
            GnomanEmpire.Instance.Fortress.RemoveItem(component);
            component.Abandon();
            component.mParent = this;
            component.mParentID = (uint) A.ConstantPool.GetInt32(8740);
          }
        }
      }
      // The resource-pile check runs after parent and cell membership are settled. The stockpile
      // flag is then reassigned through the setter when the item's cell is no longer a Stockpile
      // designation.
      this.ResourcePileCheck();
      if (!this.InStockpile || this.Cell().Designation is Stockpile)
        return;
      this.InStockpile = A.ConstantPool.GetInt32(8744) != 0;
    }

    /// <summary>
    /// Field order must match the load constructor exactly, after the base fields. The fall start
    /// is cast to int per axis, and damage is always written as a single float.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
      writer.Write(this.mDamageTaken);
      writer.Write(this.mInStockpile);
      // A missing claimant or parent is written as a pooled value. OnSerializationComplete
      // resolves only IDs that differ from its own pooled comparison values.
      if (this.mClaimedBy == null)
        writer.Write((uint) A.ConstantPool.GetInt32(8748));
      else
        writer.Write(this.mClaimedBy.ID);
      if (this.mParent == null)
        writer.Write((uint) A.ConstantPool.GetInt32(8752));
      else
        writer.Write(this.mParent.ID);
      writer.Write((int) this.mFallStartPosition.X);
      writer.Write((int) this.mFallStartPosition.Y);
      writer.Write((int) this.mFallStartPosition.Z);
      writer.Write(this.mFallTimer);
    }

    /// <summary>
    /// Keeps the claim if there is no claimant, if the claimant's current need goal is this item,
    /// if the claimant carries or wears it, if the item's parent Item is worn by the claimant, or
    /// if the claimant's job has claimed it as a component. In every other case the claim is
    /// dropped through Abandon.
    /// </summary>
    public void FixClaimedItems()
    {
      if (this.mClaimedBy == null || this.mClaimedBy.CurrentNeedGoal == this || (this.mClaimedBy.HasItem(this) || this.mClaimedBy.Body.EquippedItems.Contains(this)) || this.Parent != null && this.mClaimedBy.Body.EquippedItems.Contains(this.Parent as Item) || (this.mClaimedBy.Job != null && this.mClaimedBy.Job.ClaimedComponents.Contains(this)))
        return;
      this.Abandon();
    }

    public override int TypeID()
    {
      return A.ConstantPool.GetInt32(8756);
    }

    /// <summary>
    /// Refreshes mItemDef because it depends on the history's ItemID. It does not re-register with
    /// the HistoryManager; only the ID setter does that.
    /// </summary>
    private void SetHistory(ItemHistory history)
    {
      this.mHistory = history;
      this.mItemDef = GnomanEmpire.Instance.GameDefs.ItemDef(this.ItemID);
    }

    public override string Name()
    {
      return this.mHistory.Name();
    }

    public string GenericName()
    {
      return this.mHistory.GenericName();
    }

    public bool HasUniqueName()
    {
      return this.mHistory.HasUniqueName();
    }

    public string MaterialName()
    {
      return this.mHistory.MaterialName();
    }

    /// <summary>
    /// Builds a display name from definitions alone: prefix, then material text, then the item name
    /// and suffix.
    /// </summary>
    public static string Name(string itemID, string materialID, Item item = null)
    {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);
      MaterialProperty materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(materialID);
      StringBuilder stringBuilder = new StringBuilder();
      if (itemDef.Prefix != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10696), (object) itemDef.Prefix);
      // A supplied item contributes its own material name; otherwise the material's group name is
      // used, falling back to the material's plain name.
      if (item != null)
        stringBuilder.Append(item.MaterialName());
      else if (materialProperty.GroupName != null)
        stringBuilder.Append(materialProperty.GroupName);
      else
        stringBuilder.Append(materialProperty.Name);
      // The name and the suffix are each preceded by a separator only when the builder already
      // holds text, so the result never starts with a separator.
      if (itemDef.Name != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10705), (object) (stringBuilder.Length == 0 ? "" : A.StringPool.GetString(10718)), (object) itemDef.Name);
      if (itemDef.Suffix != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10705), (object) (stringBuilder.Length == 0 ? "" : A.StringPool.GetString(10718)), (object) itemDef.Suffix);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Works like Name but leaves out the material. It uses the prefix, then the group name
    /// (falling back to the item name), then the suffix with its own format.
    /// </summary>
    public static string GroupName(string itemID)
    {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);
      StringBuilder stringBuilder = new StringBuilder();
      if (itemDef.Prefix != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10696), (object) itemDef.Prefix);
      if (itemDef.GroupName != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10721), (object) itemDef.GroupName);
      else if (itemDef.Name != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10721), (object) itemDef.Name);
      if (itemDef.Suffix != null)
        stringBuilder.AppendFormat(A.StringPool.GetString(10728), (object) itemDef.Suffix);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Adds a pooled offset to RawValue; the uint cast then truncates toward zero.
    /// </summary>
    public virtual uint Value()
    {
      return (uint) ((double) this.RawValue() + (double) A.ConstantPool.GetSingle(8760));
    }

    /// <summary>
    /// A leaf item uses the static Value(item, material, quality). A composite sums its components'
    /// raw values, starting from a pooled total, multiplies the sum by ValueMultiplier and adds the
    /// definition's BaseValue. Example: components worth 4 and 6, a multiplier of 1.5 and a
    /// BaseValue of 2 give (start + 10) × 1.5 + 2. The composite's own material is not used.
    /// </summary>
    private float RawValue()
    {
      if (this.History.Components.Count == 0)
        return Item.Value(this.History.ItemID, this.History.MaterialID, this.History.Quality);
      float total = A.ConstantPool.GetSingle(8764);
      foreach (Item component in this.History.Components)
        total += component.RawValue();
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(this.History.ItemID);
      return (float) ((double) total * (double) Item.ValueMultiplier(this.History.ItemID, this.History.Quality) + itemDef.BaseValue);
    }

    /// <summary>
    /// Writes a value tree to the console, one line per item, indented by depth. For composites, it
    /// sums each component's public Value, recurses with a deeper indent, and adds one more pooled
    /// term to the formula used by RawValue.
    /// </summary>
    public void PrintValue(int indent = 0)
    {
      StringBuilder stringBuilder = new StringBuilder();
      for (int index = A.ConstantPool.GetInt32(8768); index < indent; index += A.ConstantPool.GetInt32(8772))
        stringBuilder.Append(A.StringPool.GetString(10737));
      stringBuilder.AppendFormat(A.StringPool.GetString(10744), (object) this.Name());
      if (this.History.Components.Count == 0)
      {
        float value = Item.Value(this.History.ItemID, this.History.MaterialID, this.History.Quality);
        stringBuilder.Append(value);
        Console.WriteLine(stringBuilder.ToString());
      }
      else
      {
        float total = A.ConstantPool.GetSingle(8780);
        foreach (Item component in this.History.Components)
        {
          total += component.Value();
          component.PrintValue(indent + A.ConstantPool.GetInt32(8784));
        }
        ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(this.History.ItemID);
        float value = (float) ((double) total * (double) Item.ValueMultiplier(this.History.ItemID, this.History.Quality) + (double) itemDef.BaseValue + (double) A.ConstantPool.GetSingle(8788));
        stringBuilder.Append(value);
        Console.WriteLine(stringBuilder.ToString());
      }
    }

    /// <summary>
    /// Weapons and armour scale by EquipmentValueModifier and all other items by ValueModifier,
    /// each times the definition's Value. Example: a modifier of 2 and a Value of 3 give 6.
    /// </summary>
    public static float ValueMultiplier(string itemID, GameLibrary.ItemQuality quality = GameLibrary.ItemQuality.Average)
    {
      ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);
      return GnomanEmpire.Instance.GameDefs.ItemSettings.IsWeaponOrArmor(itemID) ? GameLibrary.ItemDef.EquipmentValueModifier(quality) * itemDef.Value : GameLibrary.ItemDef.ValueModifier(quality) * itemDef.Value;
    }

    /// <summary>
    /// Multiplies the quality modifier, the item definition's Value and the material's Value.
    /// Example: 1.2 × 5 × 3 gives 18.
    /// </summary>
    public static float Value(string itemID, string materialID, GameLibrary.ItemQuality quality = GameLibrary.ItemQuality.Average)
    {
      GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
      ItemDef itemDef = gameDefs.ItemDef(itemID);
      MaterialProperty materialProperty = gameDefs.MaterialDef(materialID);
      return GameLibrary.ItemDef.ValueModifier(quality) * itemDef.Value * materialProperty.Value;
    }

    public override void ShowDetailsUI()
    {
      GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewItemUI(GnomanEmpire.Instance.GuiManager.Manager, this), A.ConstantPool.GetInt32(8792) != 0);
    }

    /// <summary>
    /// The definition's amount is scaled by the quality effect modifier. Example: an amount of 10
    /// with a modifier of 1.5 gives 15.
    /// </summary>
    public override float EffectAmount(GameLibrary.ItemEffectType effectType)
    {
      return this.mItemDef.EffectAmount(effectType) * GameLibrary.ItemDef.EffectModifier(this.History.Quality);
    }

    /// <summary>
    /// Checks presence only; quality changes the amount but never whether the effect exists.
    /// </summary>
    public bool HasEffect(GameLibrary.ItemEffectType effectType)
    {
      return this.mItemDef.HasEffect(effectType);
    }

    /// <summary>
    /// Sets only the live reference and leaves mClaimedByID as it is.
    /// </summary>
    public virtual void Claim(Character owner)
    {
      this.mClaimedBy = owner;
    }

    /// <summary>
    /// Clears both the live claimant and the saved-ID field, so a later OnSerializationComplete has
    /// nothing to resolve.
    /// </summary>
    public virtual void Abandon()
    {
      this.mClaimedBy = null;
      this.mClaimedByID = (uint) A.ConstantPool.GetInt32(8796);
    }

    /// <summary>
    /// An item spawned without a history is deleted at once. Any other item is checked for a fall
    /// and for conversion into a resource pile.
    /// </summary>
    public override void OnSpawn()
    {
      base.OnSpawn();
      this.mHasSpawned = A.ConstantPool.GetInt32(8800) != 0;
      if (this.mHistory == null)
      {
        GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
      }
      else
      {
        this.FallCheck();
        this.ResourcePileCheck();
      }
    }

    private void RegisterHistory()
    {
      GnomanEmpire.Instance.Fortress.HistoryManager.AddItemHistory(this.ID, this.mHistory);
    }

    /// <summary>
    /// The claim is released before deletion. The history entry is removed from the HistoryManager
    /// unless the quality equals a pooled value.
    /// </summary>
    public override void PrepareForDeletion(bool cleanUp = false)
    {
      base.PrepareForDeletion(cleanUp);
      this.Abandon();
      if ((int) this.Quality == A.ConstantPool.GetInt32(8804))
        return;
      GnomanEmpire.Instance.Fortress.HistoryManager.RemoveItemHistory(this.ID);
    }

    /// <summary>
    /// Removes and deletes this item, then frees its components in its place. Nothing happens when
    /// IsValid fails.
    /// </summary>
    public virtual void Deconstruct()
    {
      if (!this.IsValid())
        return;
      GnomanEmpire.Instance.Fortress.RemoveItem(this);
      GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
      Fortress fortress = GnomanEmpire.Instance.Fortress;
      // Each component is detached first so its Position is its own again. It is then moved to
      // this item's position (the parent's, if this item is itself parented) and added back to the
      // fortress. The list is cleared at the end.
      foreach (Item component in this.History.Components)
      {
        component.Parent = null;
        component.MoveTo(this.Position, A.ConstantPool.GetInt32(8808) != 0);
        fortress.AddItem(component);
      }
      this.History.Components.Clear();
    }

    /// <summary>
    /// Removes the item and all of its components. Nothing happens when IsValid fails.
    /// </summary>
    public virtual void Destroy()
    {
      if (!this.IsValid())
        return;
      // Detaching first lets a StorageContainer parent drop the item before it leaves the
      // fortress.
      this.SetParent(null);
      GnomanEmpire.Instance.Fortress.RemoveItem(this);
      GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
      // Components are detached and destroyed recursively, so a nested composite is removed down
      // to its leaf items.
      foreach (Item component in this.History.Components)
      {
        component.Parent = null;
        component.Destroy();
      }
      this.History.Components.Clear();
    }

    public override void Draw(SpriteBatch spriteBatch, Vector3 position)
    {
      // Draws with the SpriteEffects value taken from the pool.
      this.Draw(spriteBatch, position, (SpriteEffects) A.ConstantPool.GetInt32(8812));
    }

    public override void Draw(SpriteBatch spriteBatch, Vector3 position, SpriteEffects spriteEffect)
    {
      GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
      // A parented item takes the light level of its parent's cell.
      MapCell mapCell = this.Parent == null ? this.Cell() : this.Parent.Cell();
      float lightLevel = mapCell.LightLevel;
      Color tintColor = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);
      // The screen position comes from this.Position, which follows the parent, not from the
      // position argument; that argument is only passed on to base.Draw.
      Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);
      GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
      // Draws one iso tile per sprite layer of the ItemDef, in list order. Each layer picks its
      // material from the history by MaterialIndex. The layer whose index equals a pooled value
      // uses the plain tint darkened by the light, and the others use the material's colour at
      // that light level.
      foreach (SpriteDesc spriteDesc in this.mItemDef.SpriteIDs)
      {
        string material = this.History.MaterialAtIndex(spriteDesc.MaterialIndex);
        entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.GetSpriteID(material)), screenPos, spriteDesc.MaterialIndex == A.ConstantPool.GetInt32(8820) ? tintColor : gameDefs.MaterialDef(material).ConvertColor(lightLevel), spriteEffect, A.ConstantPool.GetSingle(8824));
      }
      base.Draw(spriteBatch, position, spriteEffect);
    }

    public override void Update(float dt)
    {
      Map map = GnomanEmpire.Instance.Map;
      // Only falling items need updates. Once the sentinel is back, the item takes itself off the
      // update list.
      if (this.mFallStartPosition == -Vector3.One)
      {
        GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
      }
      else
      {
        // Time is scaled by a pooled rate and spent in fixed steps, so a long frame can move the
        // item several times. Example: a timer worth three steps runs the loop three times unless
        // the item lands sooner.
        this.mFallTimer += A.ConstantPool.GetSingle(8832) * dt;
        while ((double) this.mFallTimer > A.ConstantPool.GetSingle(8852))
        {
          this.mFallTimer -= A.ConstantPool.GetSingle(8836);
          // Reaching the map depth destroys the item. Otherwise it moves along Z by a pooled
          // amount, and MoveTo's FallCheck calls HasLanded, which restores the sentinel on support
          // and so ends the loop.
          if (this.Position.Z + A.ConstantPool.GetSingle(8840) == map.mMapDepth)
          {
            this.Destroy();
          }
          else
          {
            Vector3 position = new Vector3(this.Position.X, this.Position.Y, this.Position.Z + A.ConstantPool.GetSingle(8844));
            this.MoveTo(position, A.ConstantPool.GetInt32(8848) != 0);
          }
          if (this.mFallStartPosition == -Vector3.One)
            break;
        }
      }
    }

    /// <summary>
    /// Every move re-runs the fall and resource-pile checks, so callers need not trigger them
    /// separately.
    /// </summary>
    public override void MoveTo(Vector3 position, bool stopPathing = false)
    {
      base.MoveTo(position, stopPathing);
      this.FallCheck();
      this.ResourcePileCheck();
    }

    /// <summary>
    /// Losing the floor below can start a fall.
    /// </summary>
    public override void OnFloorRemoved(MapCell cell)
    {
      base.OnFloorRemoved(cell);
      this.FallCheck();
    }

    /// <summary>
    /// A push given to the item (Velocity, one step) and whether it collides on the way.
    /// ActivateGroundCheck carries the item by the push when it does not collide, then hands it
    /// to FallCheck; a colliding push stays where it is and is checked for a fall there.
    /// </summary>
    public sealed class ItemActor
    {
      public bool Colliding = true;
    }

    public ItemActor Actor { get; } = new ItemActor();

    public Vector3 Velocity { get; set; }

    /// <summary>
    /// Velocity is used once and then zeroed. A push toward a position with no map cell is refused,
    /// and the item is only checked for a fall. Colliding is set back to true afterwards, so each
    /// non-colliding push must be flagged again before the next call.
    /// </summary>
    public void ActivateGroundCheck()
    {
      Vector3 pushed = this.Position + this.Velocity;
      this.Velocity = Vector3.Zero;
      if (!this.Actor.Colliding && GnomanEmpire.Instance.Map.GetCell(pushed) != null)
        this.MoveTo(pushed);
      else
        this.FallCheck();
      this.Actor.Colliding = true;
    }

    /// <summary>
    /// An item already falling is tested for landing instead. An item standing on a walkable cell
    /// or a floor stays put. Otherwise the fall begins: the timer is reset, the start cell is
    /// recorded, and the item joins the update list so Update can move it.
    /// </summary>
    protected void FallCheck()
    {
      if (this.mFallStartPosition != -Vector3.One)
      {
        this.HasLanded();
      }
      else
      {
        Map map = GnomanEmpire.Instance.Map;
        if (map.IsWalkable(this.Position) || this.Cell().HasFloor())
          return;
        this.mFallTimer = A.ConstantPool.GetSingle(8856);
        this.mFallStartPosition = this.Position;
        GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
      }
    }

    /// <summary>
    /// Does nothing while the cell under the item gives no support. On support it resolves the
    /// impact and ends the fall.
    /// </summary>
    protected bool HasLanded()
    {
      Map map = GnomanEmpire.Instance.Map;
      if (map.IsWalkable(this.Position) || this.Cell().HasFloor())
      {
        GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
        List<Character> characters = this.Cell().Characters;
        // Fall height is the Z distance since the fall began; for example, a start at Z 2 and a
        // landing at Z 6 give 4. Only when this exceeds a pooled threshold and the cell holds
        // characters does one character, chosen at random, take the hit.
        int fallHeight = (int) (this.Position.Z - this.mFallStartPosition.Z);
        if (fallHeight > A.ConstantPool.GetInt32(8860) && characters.Count > A.ConstantPool.GetInt32(8864))
        {
          Character character = characters[GnomanEmpire.Instance.Rand.Next(characters.Count)];
          character.EntityLandedOnCharacter(this, fallHeight);
        }
        // Landing in a cell with a natural wall removes that wall. Otherwise an embedded
        // Construction that has a given property flag is deconstructed.
        if (this.Cell().HasNaturalWall())
        {
          GnomanEmpire.Instance.Map.RemoveWall(this.Position);
        }
        else
        {
          Construction construction = this.Cell().EmbeddedWall as Construction;
          if (construction != null && construction.Properties.HasFlag((ConstructionProperty) A.ConstantPool.GetInt32(8868)))
            construction.Deconstruct();
        }
        // Restoring the sentinel and leaving the update list end the fall. Both branches return
        // flags taken from the pool.
        this.mFallStartPosition = -Vector3.One;
        entityManager.RemoveFromUpdateList(this);
        return A.ConstantPool.GetInt32(8872) != 0;
      }
      else
        return A.ConstantPool.GetInt32(8876) != 0;
    }

    /// <summary>
    /// Acts only for item IDs the settings mark for conversion, and only when the item is
    /// unparented and listed in its cell's objects. It spawns a ResourcePile built from this item
    /// and registers the pile with the fortress.
    /// </summary>
    public void ResourcePileCheck()
    {
      if (!GnomanEmpire.Instance.GameDefs.ItemSettings.ConvertsToResourcePile(this.ItemID) || this.Parent != null || !this.Cell().Objects.Contains(this))
        return;
      ResourcePile entity = new ResourcePile(this.Position, this);
      GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(entity);
      GnomanEmpire.Instance.Fortress.AddItem(entity);
    }

    public void Repair()
    {
      this.mDamageTaken = A.ConstantPool.GetSingle(8880);
    }

    /// <summary>
    /// Multiplies the definition's combat rating modifier by the material's strength. Example: 1.5
    /// × 10 gives 15.
    /// </summary>
    public float CombatValue()
    {
      MaterialProperty materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(this.MaterialID);
      return this.mItemDef.CombatRatingModifier * materialProperty.Strength;
    }

    public float MovementPenalty()
    {
      return this.mItemDef.EquippedMovePenalty;
    }

    public float JobPenalty()
    {
      return this.mItemDef.EquippedJobPenalty;
    }

    /// <summary>
    /// Assigning the same value does nothing. In a Stockpile cell the stockpile is told of the
    /// change; elsewhere a request for true is replaced by a pooled value. The StockManager is
    /// notified in every case that reaches the end.
    /// </summary>
    private void SetInStockpile(bool value)
    {
      if (this.mInStockpile == value)
        return;
      this.mInStockpile = value;
      Stockpile stockpile = this.Cell().Designation as Stockpile;
      if (stockpile != null)
        stockpile.StockStateChanged(this);
      else if (this.mInStockpile)
        this.mInStockpile = A.ConstantPool.GetInt32(8884) != 0;
      GnomanEmpire.Instance.Fortress.StockManager.StockStateChanged(this);
    }

    /// <summary>
    /// When the parent changes away from a StorageContainer, the container drops the item first.
    /// Gaining any non-null parent cancels a fall; Update then leaves the update list on its next
    /// tick.
    /// </summary>
    protected virtual void SetParent(GameEntity parent)
    {
      if (this.mParent != null && this.mParent != parent && this.mParent is StorageContainer)
        (this.mParent as StorageContainer).RemoveItem(this);
      this.mParent = parent;
      if (this.mParent == null)
        return;
      this.mFallStartPosition = -Vector3.One;
    }

    /// <summary>
    /// Saves older than a pooled version pass the number through the per-version table in
    /// ConvertItemIDPre73 before ConvertItemIDPre74; newer saves go straight to ConvertItemIDPre74.
    /// </summary>
    public static string ConvertItemID(int itemID, bool skipCount = false)
    {
      if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8888))
        return Item.ConvertItemIDPre74((int) Item.ConvertItemIDPre73(itemID, skipCount));
      else
        return Item.ConvertItemIDPre74(itemID);
    }

    /// <summary>
    /// Three specific numbers map to strings from the pool; any other number becomes the name of
    /// the matching ItemID enum member.
    /// </summary>
    public static string ConvertItemIDPre74(int itemID)
    {
      ItemID itemId = (ItemID) itemID;
      if ((int) itemId == A.ConstantPool.GetInt32(8892))
        return A.StringPool.GetString(10767);
      if ((int) itemId == A.ConstantPool.GetInt32(8896))
        return A.StringPool.GetString(10790);
      if ((int) itemId == A.ConstantPool.GetInt32(8900))
        return A.StringPool.GetString(10811);
      else
        return itemId.ToString();
    }

    /// <summary>
    /// The version bands form an if/else-if chain, so only the first band whose pooled bound
    /// exceeds the loading version is applied. Each band remaps a few specific numbers, and
    /// anything else comes back unchanged.
    /// </summary>
    public static ItemID ConvertItemIDPre73(int itemID, bool skipCount = false)
    {
      if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8904))
      {
        int num1 = A.ConstantPool.GetInt32(8908);
        int num2 = A.ConstantPool.GetInt32(8912);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(8916);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(8920);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8924))
      {
        int num1 = A.ConstantPool.GetInt32(8928);
        int num2 = A.ConstantPool.GetInt32(8932);
        int num3 = A.ConstantPool.GetInt32(8936);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(8940);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(8944);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(8948);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8952))
      {
        int num1 = A.ConstantPool.GetInt32(8956);
        int num2 = A.ConstantPool.GetInt32(8960);
        int num3 = A.ConstantPool.GetInt32(8964);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(8968);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(8972);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(8976);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(8980))
      {
        int num1 = A.ConstantPool.GetInt32(8984);
        int num2 = A.ConstantPool.GetInt32(8988);
        int num3 = A.ConstantPool.GetInt32(8992);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(8996);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9000);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9004);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9008) && !skipCount)
      {
        int num1 = A.ConstantPool.GetInt32(9012);
        int num2 = A.ConstantPool.GetInt32(9016);
        int num3 = A.ConstantPool.GetInt32(9020);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9024);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9028);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9032);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9036))
      {
        int num1 = A.ConstantPool.GetInt32(9040);
        int num2 = A.ConstantPool.GetInt32(9044);
        int num3 = A.ConstantPool.GetInt32(9048);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9052);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9056);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9060);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9064))
      {
        int num1 = A.ConstantPool.GetInt32(9068);
        int num2 = A.ConstantPool.GetInt32(9072);
        int num3 = A.ConstantPool.GetInt32(9076);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9080);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9084);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9088);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9092))
      {
        int num1 = A.ConstantPool.GetInt32(9096);
        int num2 = A.ConstantPool.GetInt32(9100);
        int num3 = A.ConstantPool.GetInt32(9104);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9108);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9112);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9116);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9120))
      {
        int num1 = A.ConstantPool.GetInt32(9124);
        int num2 = A.ConstantPool.GetInt32(9128);
        int num3 = A.ConstantPool.GetInt32(9132);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9136);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9140);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9144);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9148))
      {
        int num1 = A.ConstantPool.GetInt32(9152);
        int num2 = A.ConstantPool.GetInt32(9156);
        int num3 = A.ConstantPool.GetInt32(9160);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9164);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9168);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9172);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9176))
      {
        int num1 = A.ConstantPool.GetInt32(9180);
        int num2 = A.ConstantPool.GetInt32(9184);
        int num3 = A.ConstantPool.GetInt32(9188);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9192);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9196);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9200);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9204))
      {
        int num1 = A.ConstantPool.GetInt32(9208);
        int num2 = A.ConstantPool.GetInt32(9212);
        int num3 = A.ConstantPool.GetInt32(9216);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9220);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9224);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9228);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9232))
      {
        int num1 = A.ConstantPool.GetInt32(9236);
        int num2 = A.ConstantPool.GetInt32(9240);
        int num3 = A.ConstantPool.GetInt32(9244);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9248);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9252);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9256);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9260))
      {
        int num1 = A.ConstantPool.GetInt32(9264);
        int num2 = A.ConstantPool.GetInt32(9268);
        int num3 = A.ConstantPool.GetInt32(9272);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9276);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9280);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9284);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9288))
      {
        int num1 = A.ConstantPool.GetInt32(9292);
        int num2 = A.ConstantPool.GetInt32(9296);
        int num3 = A.ConstantPool.GetInt32(9300);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9304);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9308);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9312);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9316))
      {
        int num1 = A.ConstantPool.GetInt32(9320);
        int num2 = A.ConstantPool.GetInt32(9324);
        int num3 = A.ConstantPool.GetInt32(9328);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9332);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9336);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9340);
      }
      else if (GnomanEmpire.Instance.LoadingSaveVersion < A.ConstantPool.GetInt32(9344))
      {
        int num1 = A.ConstantPool.GetInt32(9348);
        int num2 = A.ConstantPool.GetInt32(9352);
        int num3 = A.ConstantPool.GetInt32(9356);
        if (itemID == num1)
          return (ItemID) A.ConstantPool.GetInt32(9360);
        if (itemID == num2)
          return (ItemID) A.ConstantPool.GetInt32(9364);
        if (itemID == num3)
          return (ItemID) A.ConstantPool.GetInt32(9368);
      }
      // Numbers that no band remapped are returned as they are, cast to ItemID.
      return (ItemID) itemID;
    }
  }
}
