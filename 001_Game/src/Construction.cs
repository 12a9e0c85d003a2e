/*
 * Models a placed map object built from component items: it is drawn from sprite descriptions
 * tinted by those items' materials, and it is torn back down into its items either on demand or
 * when accumulated damage exceeds its capacity. A new instance takes ownership of the items it is
 * given. A loaded instance reads only entity IDs, registers for the serialization-finished
 * callback, and resolves items, owner and claimant in OnSerializationComplete. Serialize writes
 * the fields in the same order the reading constructor reads them for the newest save format.
 * OnSpawn links the construction into its cell, nav graph, room and fortress, and OnDelete and
 * PrepareForDeletion undo those links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
  /// <summary>
  /// Fields under Serialized State are written by Serialize. mComponentIDs and mClaimedByID only
  /// carry IDs between the reading constructor and OnSerializationComplete.
  /// </summary>
  public class Construction : GameEntity
  {
    // Serialized State
    protected string mConstructionID;
    /// <summary>
    /// Rebuilt from the definition's flags in both constructors and never written by Serialize.
    /// </summary>
    protected ConstructionProperties mProperties;
    /// <summary>
    /// Order matters: index 0 supplies MaterialID, Quality and CrafterHistory, and sprite material
    /// indices select entries from this list.
    /// </summary>
    protected List<Item> mComponents; // These items that make up the construction, used to calculate item effects
    /// <summary>
    /// Non-null only between the reading constructor and OnSerializationComplete, which sets it
    /// back to null.
    /// </summary>
    private List<uint> mComponentIDs; // Used during deserialization to resolve mComponents
    private Character mOwner;
    /// <summary>
    /// Only filled by the reading constructor; OnSerializationComplete turns it into mOwner.
    /// </summary>
    private uint mOwnerID;
    private CameraOrientation mOrientation;
    private Character mClaimedBy;
    /// <summary>
    /// Only read from saves of version 17 or later, so older saves leave the field's default value
    /// and the claim check is skipped.
    /// </summary>
    private uint mClaimedByID;
    /// <summary>
    /// Compared against the capacity computed in DamageConstruction; reaching it deconstructs the
    /// construction.
    /// </summary>
    private float mTotalDamageTaken;

    // Immutable State
    protected ConstructionDef mConstructionDef;
    /// <summary>
    /// Null when the definition has no animation string; only animated constructions are added to
    /// the update list in OnSpawn.
    /// </summary>
    protected Animation mAnimation;

    #region Constructors

    public Construction(Vector3 position, string constructionID, List<Item> components) : base(position)
    {
      mConstructionID = constructionID;
      mComponents = components;
      mComponentIDs = null;

      // Construction takes ownership of these items
      foreach (Item c in mComponents) {
        // Deconstruct later clears Parent again when it hands the items to the fortress.
        c.Parent = this;
      }

      // Translate Construction Info
      mConstructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(mConstructionID);
      mProperties = new ConstructionProperties(mConstructionDef.Properties.Flags);

      // Ownership
      mOwner = null;
      mOwnerID = GameEntity.INVALID;

      mOrientation = CameraOrientation.FrontLeft;

      mClaimedBy = null;

      mAnimation = null;
      // An empty animation string means a static construction, which draws the definition's fixed
      // SpriteIDs instead.
      if (mConstructionDef.Animation.Length > 0) {
        mAnimation = new Animation(mConstructionDef.Animation);
      }

      mTotalDamageTaken = 0.0f;
    }

    public Construction(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
    {
      // Serialized State
      if (GnomanEmpire.Instance.LoadingSaveVersion < 6) {
        mConstructionID = ((ConstructionID)reader.ReadInt32()).ToString();
      }
      else {
        mConstructionID = reader.ReadString();
      }

      // Only IDs are read here because the items may not be loaded yet; OnSerializationComplete
      // resolves them after all entities are loaded.
      int numComponents = reader.ReadInt32();
      mComponentIDs = new List<uint>(numComponents);
      mComponents = new List<Item>(numComponents);
      for (int i = 0; i < numComponents; i += 1) {
        mComponentIDs.Add(reader.ReadUInt32());
      }

      var gameDefs = GnomanEmpire.Instance.GameDefs;
      mConstructionDef = gameDefs.ConstructionDef(mConstructionID);
      mProperties = new ConstructionProperties(mConstructionDef.Properties.Flags);

      mOwnerID = reader.ReadUInt32();

      mOrientation = (CameraOrientation)reader.ReadInt32();

      mClaimedBy = null;
      if (GnomanEmpire.Instance.LoadingSaveVersion >= 17) {
        mClaimedByID = reader.ReadUInt32();
      }

      mAnimation = null;
      if (mConstructionDef.Animation.Length > 0) {
        mAnimation = new Animation(mConstructionDef.Animation);
      }

      mTotalDamageTaken = 0.0f;

      // Versions 29 to 39 stored per-tile damage. That data is read only to advance the stream and
      // is then discarded, so damage loads as zero. Version 40 and later store the single total.
      if (GnomanEmpire.Instance.LoadingSaveVersion >= 29) {
        if (GnomanEmpire.Instance.LoadingSaveVersion < 40) {
          int numTiles = reader.ReadInt32();
          float[] tileDamageTaken = null;
          if (numTiles > 0) {
            tileDamageTaken = new float[numTiles];
          }
          for (int i = 0; i < numTiles; ++i) {
            tileDamageTaken[i] = reader.ReadSingle();
          }
        }
        else {
          mTotalDamageTaken = reader.ReadSingle();
        }
      }

      // Defers OnSerializationComplete until the entity manager has finished loading, so the ID
      // lookups there can succeed.
      entMan.AddToSerializationFinishedCallback(this);
    }

    #endregion Constructors

    #region Properties

    public string ConstructionID
    {
      get { return mConstructionID; }
    }

    public ConstructionProperties Properties
    {
      get { return mProperties; }
    }

    /// <summary>
    /// With no components this falls back to the terrain's air material, and Quality and
    /// CrafterHistory likewise fall back to Average and null.
    /// </summary>
    public string MaterialID
    {
      get {
        if (mComponents.Count > 0) {
          return mComponents[0].MaterialID;
        }

        return GnomanEmpire.Instance.GameDefs.TerrainSettings.AirMaterialID;
      }
    }

    public GameLibrary.ItemQuality Quality
    {
      get {
        if (mComponents.Count > 0) {
          return mComponents[0].Quality;
        }

        return GameLibrary.ItemQuality.Average;
      }
    }

    public CharacterHistory CrafterHistory
    {
      get {
        if (mComponents.Count > 0) {
          return mComponents[0].CrafterHistory;
        }

        return null;
      }
    }

    public Character OwnedBy
    {
      get { return mOwner; }
    }

    public GameLibrary.CameraOrientation Orientation
    {
      get { return mOrientation; }
      set { mOrientation = value; }
    }

    public virtual bool Claimed
    {
      get { return mClaimedBy != null; }
    }

    public Character ClaimedBy
    {
      get { return mClaimedBy; }
    }

    public float DamageTaken
    {
      get { return mTotalDamageTaken; }
    }

    #endregion Properties

    #region Serialization

    /// <summary>
    /// Resolves the IDs read by the reading constructor. Components that fail to resolve are
    /// skipped and trigger a Deconstruct at the end, so only the resolved items are released.
    /// </summary>
    public override void OnSerializationComplete()
    {
      base.OnSerializationComplete();

      bool deconstruct = false;

      var entityManager = GnomanEmpire.Instance.EntityManager;
      foreach (uint compID in mComponentIDs) {
        Item comp = entityManager.Entity(compID) as Item;
        if (comp == null) {
          deconstruct = true; // We failed to resolved a component, deconstruct later
          continue;
        }

        // Saves before version 6 did not restore the parent link, so it is set here.
        if (GnomanEmpire.Instance.LoadingSaveVersion < 6) {
          comp.Parent = this;
        }

        // Fortresses serialize all owned items at start. Pull abandoned alone items from this construction into the
        //  fortress container for proper serialiazation.
        if (GnomanEmpire.Instance.LoadingSaveVersion < 38) {
          comp.Abandon();
        }

        mComponents.Add(comp);
      }

      mComponentIDs = null; // These are no longer needed

      // A lookup that does not return a Character leaves the owner null.
      mOwner = entityManager.Entity(mOwnerID) as Character;
      if (GnomanEmpire.Instance.LoadingSaveVersion >= 17) {
        if (mClaimedByID != GameEntity.INVALID) {
          mClaimedBy = entityManager.Entity(mClaimedByID) as Character;
          // A claim is kept only if the claimant still targets this construction as its current
          // need goal; otherwise Abandon clears mClaimedBy.
          if (mClaimedBy == null || mClaimedBy.CurrentNeedGoal != this) {
            Abandon();
          }
        }
      }
      mClaimedByID = GameEntity.INVALID; // This is stored only to serialize the pointer, nothing is resolved

      // This runs last so that Deconstruct sees the resolved claimant and the components that did
      // load.
      if (deconstruct) {
        Deconstruct();
      }
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);

      writer.Write(mConstructionID);

      writer.Write(mComponents.Count);
      foreach (Item i in mComponents) {
        writer.Write(i.ID);
      }

      // A missing owner or claimant is written as INVALID, which OnSerializationComplete treats as
      // no reference.
      if (mOwner == null) {
        writer.Write(GameEntity.INVALID);
      }
      else {
        writer.Write(mOwner.ID);
      }

      writer.Write((int)mOrientation);

      if (mClaimedBy == null) {
        writer.Write(GameEntity.INVALID);
      }
      else {
        writer.Write(mClaimedBy.ID);
      }

      writer.Write(mTotalDamageTaken);
    }

    public override int TypeID()
    {
      return (int)GameEntityType.Construction;
    }

    #endregion Serialization

    #region Utility

    public override string Name()
    {
      return Name(mConstructionID, MaterialID, this);
    }

    /// <summary>
    /// When an instance with components is given, the first component's material name overrides
    /// materialID. For example, prefix P, material M and name N give "P M N"; a null prefix or name
    /// drops that part and its space.
    /// </summary>
    public static string Name(string constructionID, string materialID, Construction construction = null)
    {
      var gameDefs = GnomanEmpire.Instance.GameDefs;
      GameLibrary.ConstructionDef def = gameDefs.ConstructionDef(constructionID);
      GameLibrary.MaterialProperty mat = gameDefs.MaterialDef(materialID);

      StringBuilder name = new StringBuilder();
      if (def.Prefix != null) {
        name.AppendFormat("{0} ", def.Prefix);
      }

      if (construction != null && construction.mComponents.Count > 0) {
        name.Append(construction.mComponents[0].MaterialName());
      }
      else {
        name.Append(mat.Name);
      }

      if (def.Name != null) {
        name.AppendFormat(" {0}", def.Name);
      }

      return name.ToString();
    }

    /// <summary>
    /// GroupName wins over Name. If the prefix, GroupName and Name are all null, the result is an
    /// empty string.
    /// </summary>
    public static string GroupName(string constructionID)
    {
      GameLibrary.ConstructionDef def = GnomanEmpire.Instance.GameDefs.ConstructionDef(constructionID);

      StringBuilder name = new StringBuilder();
      if(def.Prefix != null) {
        name.AppendFormat("{0} ", def.Prefix);
      }

      if (def.GroupName != null) {
        name.AppendFormat("{0}", def.GroupName);
      }
      else if (def.Name != null) {
        name.AppendFormat("{0}", def.Name);
      }

      return name.ToString();
    }

    #endregion Utility

    #region Update and Rendering

    public override void Draw(SpriteBatch spriteBatch, Vector3 position)
    {
      var entityManager = GnomanEmpire.Instance.EntityManager;
      var map = GnomanEmpire.Instance.Map;

      var gameDefs = GnomanEmpire.Instance.GameDefs;

      // tintColor darkens the neutral tint by the cell's light level and is used for sprites
      // marked as untinted.
      float lightLevel = Cell().LightLevel;
      gameDefs.MaterialDef(MaterialID).ConvertColor(lightLevel);
      Color tintColor = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);

      var screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

      // Draw Construction
      SpriteDesc[] spriteDescs = mConstructionDef.SpriteIDs;
      // An animated construction draws its animation's current frame instead of the definition's
      // fixed sprites.
      if (mAnimation != null) {
        spriteDescs = mAnimation.TileDescs();
      }

      foreach (SpriteDesc sd in spriteDescs) {
        string tintID = MaterialAtIndex(sd.MaterialIndex);
        string spriteID = sd.GetSpriteID(tintID);
        // Rotating definitions append the camera's suffix for this construction's orientation to
        // select the matching sprite.
        if (mConstructionDef.Rotates) {
          spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(Orientation);
        }

        // Sprites with NoTintMaterialIndex get the plain darkened tint; the rest get their
        // material's color adjusted for the same light level.
        entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenPos,
           (sd.MaterialIndex == GameLibrary.SpriteDef.NoTintMaterialIndex) ? tintColor : gameDefs.MaterialDef(tintID).ConvertColor(lightLevel));
      }

      base.Draw(spriteBatch, position);
    }

    /// <summary>
    /// A negative index means the main material. An index past the component list is looked up in
    /// the history components of the single component when there is exactly one; otherwise it falls
    /// back to MaterialID.
    /// </summary>
    protected virtual string MaterialAtIndex(int index)
    {
      if (index < 0) {
        return MaterialID;
      }

      if (index >= mComponents.Count) {
        if (mComponents.Count == 1) {
          return MaterialAtIndex(mComponents[0].History.Components, index);
        }
        else {
          return MaterialID;
        }
      }

      return MaterialAtIndex(mComponents, index);
    }

    /// <summary>
    /// For example, with item IDs [A, A, B], index 1 backs up to 0 and returns the first A's
    /// material, while index 2 stays at B. Out-of-range indices return MaterialID.
    /// </summary>
    protected virtual string MaterialAtIndex(List<Item> components, int index)
    {
      if (index >= 0 && index < components.Count) {
        while (index > 0 && index < components.Count && components[index].ItemID == components[index - 1].ItemID) {
          index -= 1; // Backup to the logically first item of a contiguous run of items with the same type -> matches SpriteDescs order
        }

        return components[index].MaterialID;
      }

      return this.MaterialID;
    }

    #endregion Update and Rendering

    #region Gameplay Management

    /// <summary>
    /// OnSpawn must run once the construction has a position, because it registers the construction
    /// with its cell, the nav graph, any room designation and the fortress tracker.
    /// </summary>
    public override void OnSpawn()
    {
      if (mAnimation != null) {
        var entityManager = GnomanEmpire.Instance.EntityManager;
        entityManager.AddToUpdateList(this);
      }

      // Add construction to the embedded construction stack
      MapCell cell = Cell();
      cell.SetInWall(this);

      // Movement-blocking constructions remove their tile from navigation; PrepareForDeletion adds
      // it back.
      if (mProperties.HasFlag(ConstructionProperty.BlocksMovement)) {
        GnomanEmpire.Instance.Map.NavGraph.RemoveTile(Position);
      }

      if (cell.Designation is Room) {
        Room room = cell.Designation as Room;
        room.AddFurniture(this);
      }

      var fortress = GnomanEmpire.Instance.Fortress;
      fortress.TrackConstruction(this);
    }

    public override void OnDelete()
    {
      MapCell cell = Cell();
      if (cell.Designation is Room) {
        Room room = cell.Designation as Room;
        room.RemoveFurniture(this);
      }

      var fortress = GnomanEmpire.Instance.Fortress;
      fortress.StopTrackingConstruction(this);
    }

    /// <summary>
    /// Acts only if this construction is still the cell's embedded wall. With cleanUp set, it
    /// clears the wall but leaves the nav graph untouched.
    /// </summary>
    public override void PrepareForDeletion(bool cleanUp = false)
    {
      // If this construction has never spawned clean-up AddToWall() call
      MapCell cell = Cell();
      if (cell.EmbeddedWall == this) {
        cell.SetInWall(null);
        if (!cleanUp) {
          // Replace nav-graph blockage from this construction being built
          if (mProperties.HasFlag(ConstructionProperty.BlocksMovement)) {
            GnomanEmpire.Instance.Map.NavGraph.AddTile(Position);
          }
        }
      }
    }

    public override void Update(float dt)
    {
      base.Update(dt);

      if (mAnimation != null) {
        mAnimation.Update(dt);
      }
    }

    // Tear down construction, spawning ingredients and reverting cells back to natural blocks
    public virtual void Deconstruct()
    {
      Deconstruct(Position);
    }

    /// <summary>
    /// Returns at once for an invalid entity. A claimant whose need goal is this construction just
    /// loses that goal; any other claimant has its Abandon called. Deletion is requested before the
    /// components are released to the fortress at componentPos.
    /// </summary>
    public virtual void Deconstruct(Vector3 componentPos, bool deleteImmediate = false)
    {
      if (!IsValid()) {
        return;
      }

      if (Claimed) {
        if (ClaimedBy.CurrentNeedGoal == this) {
          ClaimedBy.CurrentNeedGoal = null;
        }
        else {
          ClaimedBy.Abandon();
        }
      }

      if (deleteImmediate) {
        GnomanEmpire.Instance.EntityManager.DeleteEntityImmediate(this);
      }
      else {
        GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
      }

      var fortress = GnomanEmpire.Instance.Fortress;
      foreach (Item i in mComponents) {
        i.Parent = null;
        i.MoveTo(componentPos);
        fortress.AddItem(i);
      }

      // Clear embedded construction flag on all neighbors and self
      MapCell cell = Cell();
      Map map = GnomanEmpire.Instance.Map;
      int iVal = (int)Position.X;
      int jVal = (int)Position.Y;
      int kVal = (int)Position.Z;

      // Visits every tile section from AboveLeftCorner through BelowRightInside around this
      // position and tells each existing cell that this cell's wall is gone.
      int first = (int)TileSet.TileSection.AboveLeftCorner;
      int last = (int)TileSet.TileSection.BelowRightInside;
      for (int section = first; section <= last; ++section) {
        MapCell otherCell = map.GetCell(kVal, jVal, iVal, (TileSet.TileSection)section);
        if (otherCell != null) {
          otherCell.OnWallRemoved(cell);
        }
      }
    }

    /// <summary>
    /// Sums the component values and scales them by the definition's multiplier; the added 0.5
    /// rounds to the nearest value before the truncating cast. For example, values 10 and 5 with a
    /// multiplier of 1.2 give 18.5, which becomes 18.
    /// </summary>
    public virtual uint Value()
    {
      float sumeOfValueOfComponents = 0.0f;
      foreach (Item i in mComponents) {
        sumeOfValueOfComponents += i.Value();
      }

      return (uint)(sumeOfValueOfComponents * GnomanEmpire.Instance.GameDefs.ConstructionDef(mConstructionID).Value + 0.5f);
    }

    public override void ShowDetailsUI()
    {
      var guiManager = GnomanEmpire.Instance.GuiManager;
      guiManager.HUD.ShowWindow(new GUI.ViewConstructionUI(guiManager.Manager, this));
    }

    public override float EffectAmount(ItemEffectType effectType)
    {
      // The definition's base effect is scaled by the modifier for the quality of the first
      // component.
      return mConstructionDef.EffectAmount(effectType) * ItemDef.EffectModifier(Quality);
    }

    public void SetOwner(Character owner)
    {
      mOwner = owner;
    }

    public virtual void Claim(Character owner)
    {
      mClaimedBy = owner;
    }

    public virtual void Abandon()
    {
      mClaimedBy = null;
    }

    /// <summary>
    /// Indestructible definitions ignore the attack completely. Otherwise the sound event name
    /// joins the first damage type and the material type in upper case with "_" between them.
    /// </summary>
    public virtual void Damage(Attack attack, ref List<string> hitEffects)
    {
      if (!mConstructionDef.Destructible)
        return;

      GnomanEmpire.Instance.AudioManager.FireSFXEvent3D(Damage_GetSFXEvent(attack), Position);
      DamageConstruction(attack, 0, ref hitEffects);
    }
    private string Damage_GetSFXEvent(Attack aAttack)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      sb.Append(aAttack.Damages[0].mType.ToString().ToUpper());
      sb.Append("_");
      sb.Append(GnomanEmpire.Instance.GameDefs.MaterialDef(this.MaterialID).Type.ToString().ToUpper());

      return sb.ToString();
    }

    /// <summary>
    /// Capacity is material Sustains × Thickness × quality modifier, and a construction already at
    /// capacity returns at once. A damage type below Blocks passes to the next type. Otherwise
    /// (damage − Blocks) × PercentReceived is added, and a single transfer of at least Break jumps
    /// the total past capacity. For example, with a capacity of 300 and a transfer of 20 against a
    /// Break of 15, the total becomes 320.
    /// </summary>
    protected virtual void DamageConstruction(Attack attack, int damageTypeIndex, ref List<string> hitEffects)
    {
      DamageType damageType = attack.Damages[damageTypeIndex].mType;
      int index = (int)damageType;
      float damage = attack.Damages[damageTypeIndex].mDamage;

      var gameDefs = GnomanEmpire.Instance.GameDefs;
      MaterialProperty mat = gameDefs.MaterialDef(MaterialID);

      DamageProperty dp = mat.DamageProperties[index];
      float constructionSustains = mat.Sustains * mConstructionDef.Thickness * EquipmentQualityModifier();

      if (mTotalDamageTaken >= constructionSustains) {
        return;
      }

      if (damage >= dp.Blocks) {
        float damageUnBlocked = damage - dp.Blocks;
        float damageTransfered = damageUnBlocked * dp.PercentReceived;

        mTotalDamageTaken += damageTransfered;
        if (damageTransfered >= dp.Break) {
          // Allow destroying if single hit break requirement is met
          mTotalDamageTaken = (constructionSustains + damageTransfered);
        }

        // On destruction the attack's entry keeps only the overflow (total minus capacity), and
        // later damage types are not processed.
        if (mTotalDamageTaken >= constructionSustains) {
          hitEffects.Add(string.Format("{0} {1}", AttackDef.DestroyString(attack.Damages[damageTypeIndex].mType), this.Name()));
          attack.Damages[damageTypeIndex].mDamage = mTotalDamageTaken - constructionSustains;
          Deconstruct();
        }
        else {
          hitEffects.Add(string.Format("{0} {1}", AttackDef.DamageString(attack.Damages[damageTypeIndex].mType), this.Name()));
          // A hit that damages without destroying recurses into the attack's next damage type
          // until all of them are used.
          damageTypeIndex += 1;
          if (damageTypeIndex < attack.Damages.Count) {
            DamageConstruction(attack, damageTypeIndex, ref hitEffects);
          }
        }
      }
      else {
        damageTypeIndex += 1;
        if (damageTypeIndex < attack.Damages.Count) {
          DamageConstruction(attack, damageTypeIndex, ref hitEffects);
        }
      }
    }

    /// <summary>
    /// Quality scales the damage a construction can sustain. Average and any unlisted quality give
    /// 1.
    /// </summary>
    protected float EquipmentQualityModifier()
    {
      switch (Quality) {
        case GameLibrary.ItemQuality.Crude:
          return .4f;
        case GameLibrary.ItemQuality.Poor:
          return .8f;
        case GameLibrary.ItemQuality.Fine:
          return 1.5f;
        case GameLibrary.ItemQuality.Masterful:
          return 2f;
        case GameLibrary.ItemQuality.Legendary:
          return 3f;
      }
      return 1f;
    }

    #endregion Gameplay Management
  }
}
