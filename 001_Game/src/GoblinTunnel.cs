/*
 * Both entity types save their links to other entities as IDs and resolve those IDs to objects
 * once loading has finished. AutomatonCore is an item that carries an automaton's ID, mind and
 * history, plus the workshop it belongs to. GoblinTunnel sits in its cell's wall slot, counts down
 * a random dig time and can be paired with one other tunnel. Deconstructing a tunnel tears down
 * the pair, notifies the neighbouring cells and clears any goblin faction that used it as an
 * entrance.
 */
#region Using Directives

using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

#endregion

namespace Game
{
  public sealed class AutomatonCore : Item
  {
    protected uint mAutomatonID;
    protected Mind mAutomatonMind;
    private Workshop mWorkshop;
    private uint mWorkshopID;

    public AutomatonCore(Microsoft.Xna.Framework.Vector3 pos, string materialID, Automaton character)
      : base(pos, GnomanEmpire.Instance.GameDefs.AutomatonSettings.CoreItemID, materialID)
    {
      this.mAutomatonID = character.ID;
      this.mAutomatonMind = character.Mind;
      this.CrafterHistory = character.History;
    }

    public AutomatonCore(BinaryReader reader, GameEntityManager entMan)
      : base(reader, entMan)
    {
      this.mAutomatonID = reader.ReadUInt32();
      this.mAutomatonMind = new Mind(reader);
      // Saves older than the version compared here have no workshop ID, so a fixed fallback ID is
      // used and later resolved like a stored one.
      if (GnomanEmpire.Instance.LoadingSaveVersion >= (uint) A.ConstantPool.GetInt32(80728))
        this.mWorkshopID = reader.ReadUInt32();
      else
        this.mWorkshopID = (uint) A.ConstantPool.GetInt32(80732);
    }

    public uint AutomatonID
    {
      get
      {
        return this.mAutomatonID;
      }
    }

    public Mind AutomatonMind
    {
      get
      {
        return this.mAutomatonMind;
      }
    }

    public Workshop Workshop
    {
      get
      {
        return this.mWorkshop;
      }
      set
      {
        this.mWorkshop = value;
      }
    }

    public override void OnSerializationComplete()
    {
      base.OnSerializationComplete();
      this.mAutomatonMind.OnSerializationComplete();
      // The workshop is looked up by its saved ID only here, after loading, because that entity
      // may not exist yet while this item is being read.
      this.mWorkshop = GnomanEmpire.Instance.EntityManager.Entity(this.mWorkshopID) as Workshop;
    }

    /// <summary>
    /// Field order must match the reading constructor: automaton ID, mind, then workshop ID.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
      writer.Write(this.mAutomatonID);
      this.mAutomatonMind.Serialize(writer);
      if (this.mWorkshop == null)
      {
        writer.Write((uint) A.ConstantPool.GetInt32(80720));
      }
      else
      {
        writer.Write(this.mWorkshop.ID);
      }
    }

    public override int TypeID()
    {
      return A.ConstantPool.GetInt32(80724);
    }
  }

  public sealed class GoblinTunnel : GameEntity
  {
    /// <summary>
    /// The pairing is kept symmetric: when this tunnel links to another, that tunnel links back,
    /// and Link and Unlink keep it that way.
    /// </summary>
    private GoblinTunnel mLinkedTunnel;
    private uint mLinkedTunnelID;
    private float mDigTime;

    public GoblinTunnel(Microsoft.Xna.Framework.Vector3 position)
      : base(position)
    {
      this.mLinkedTunnel = null;
      // Each new tunnel draws its own dig time at random from a fixed range, so tunnels finish
      // digging at different times.
      this.mDigTime = GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80712), A.ConstantPool.GetSingle(80716));
    }

    public GoblinTunnel(BinaryReader reader, GameEntityManager entMan)
      : base(reader, entMan)
    {
      this.mLinkedTunnelID = reader.ReadUInt32();
      this.mDigTime = reader.ReadSingle();
      // The linked tunnel may be read after this one, so its ID is resolved in
      // OnSerializationComplete once all entities exist.
      entMan.AddToSerializationFinishedCallback(this);
    }

    public GoblinTunnel LinkedTunnel
    {
      get
      {
        return this.mLinkedTunnel;
      }
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
      if (this.mLinkedTunnel == null)
        writer.Write((uint) A.ConstantPool.GetInt32(80676));
      else
        writer.Write(this.mLinkedTunnel.ID);
      writer.Write(this.mDigTime);
    }

    public override void OnSerializationComplete()
    {
      base.OnSerializationComplete();
      // A stored ID is looked up only when it differs from the value checked here; otherwise the
      // link stays null.
      if ((int) this.mLinkedTunnelID != A.ConstantPool.GetInt32(80680))
        this.mLinkedTunnel = GnomanEmpire.Instance.EntityManager.Entity(this.mLinkedTunnelID) as GoblinTunnel;
    }

    public override int TypeID()
    {
      return A.ConstantPool.GetInt32(80684);
    }

    public override string Name()
    {
      return A.StringPool.GetString(50065);
    }

    public override void OnSpawn()
    {
      this.Cell().SetInWall(this);
    }

    public override void OnDelete()
    {
      this.Cell().SetInWall(null);
    }

    public override void Draw(SpriteBatch spriteBatch, Vector3 position)
    {
      Map map = GnomanEmpire.Instance.Map;
      GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
      Microsoft.Xna.Framework.Color tint = GameEntity.Darken(Microsoft.Xna.Framework.Color.White, this.Cell().LightLevel);
      Microsoft.Xna.Framework.Vector2 drawPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);
      GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
      // Every sprite in the tunnel sprite list is drawn at the same screen position, darkened by
      // the cell's light level.
      foreach (SpriteDesc spriteDesc in GnomanEmpire.Instance.GameDefs.ConstructionSettings.GoblinTunnelSprite)
        entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), drawPosition, tint);
      base.Draw(spriteBatch, position);
    }

    public void Deconstruct()
    {
      GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
      MapCell tunnelCell = this.Cell();
      Map map = GnomanEmpire.Instance.Map;
      int x = (int) this.Position.X;
      int y = (int) this.Position.Y;
      int z = (int) this.Position.Z;
      int lastSection = A.ConstantPool.GetInt32(80696);
      int section = A.ConstantPool.GetInt32(80700);
      // Walks the tile sections from the first value to the last in fixed steps, telling each
      // neighbouring cell that exists that the wall in this cell is gone.
      while (section <= lastSection)
      {
        TileSet.TileSection tileSection = (TileSet.TileSection) section;
        MapCell neighbourCell = map.GetCell(z, y, x, tileSection);
        if (neighbourCell != null)
          neighbourCell.OnWallRemoved(tunnelCell);
        section += A.ConstantPool.GetInt32(80704);
      }
      if (this.mLinkedTunnel != null)
      {
        // The partner's back-reference is cleared first so its Deconstruct does not recurse back
        // into this tunnel, and each tunnel of the pair is torn down once.
        this.mLinkedTunnel.mLinkedTunnel = null;
        this.mLinkedTunnel.Deconstruct();
        this.mLinkedTunnel = null;
      }
      foreach (KeyValuePair<uint, Faction> keyValuePair in GnomanEmpire.Instance.World.AIDirector.Factions)
      {
        GoblinFaction goblinFaction = keyValuePair.Value as GoblinFaction;
        if (goblinFaction != null && goblinFaction.TunnelEntrance == this)
        {
          goblinFaction.SetTunnelEntrance(null);
          break;
        }
      }
    }

    public bool ProgressDig(float dt)
    {
      // Dig time counts down by the elapsed time on each call: 5 seconds left and a dt of 2 leaves
      // 3. The result reports whether the remaining time has dropped below a fixed threshold.
      this.mDigTime -= dt;
      return this.mDigTime < A.ConstantPool.GetSingle(80708);
    }

    public void Link(GoblinTunnel tunnel)
    {
      // Both tunnels are unlinked first so their former partners lose their back-references. If A
      // was paired with B and C with D, then A.Link(C) leaves B and D unlinked and pairs A with C.
      this.Unlink();
      tunnel.Unlink();
      this.mLinkedTunnel = tunnel;
      tunnel.mLinkedTunnel = this;
    }

    private void Unlink()
    {
      if (this.mLinkedTunnel == null)
        return;
      this.mLinkedTunnel.mLinkedTunnel = null;
      this.mLinkedTunnel = null;
    }
  }
}
