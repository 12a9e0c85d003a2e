/*
 * A mechanism whose open or closed state follows its connected system. While the system is active
 * the hatch closes, taking the cell's floor slot and adding the tile to the navigation graph;
 * otherwise it opens and removes that floor and nav tile. Opening also notifies objects and liquid
 * that lost their floor, and both changes refresh lighting and outside propagation. Spawning and
 * deleting register and unregister the hatch with its room, with fortress tracking and with
 * mechanism connections.
 */
#region Using Directives

using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

#endregion

namespace Game
{
  public sealed class Hatch : Mechanism
  {
    public Hatch(Vector3 position, string mechanismID, System.Collections.Generic.List<Item> components)
      : base(position, mechanismID, components)
    {
    }

    public Hatch(BinaryReader reader, GameEntityManager entMan)
      : base(reader, entMan)
    {
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
    }

    public override int TypeID()
    {
      return A.ConstantPool.GetInt32(80592);
    }

    public override void PrepareForDeletion(bool cleanUp = false)
    {
      base.PrepareForDeletion(cleanUp);
      // Deletion goes through the opening path, so the hatch leaves the floor slot and nav graph
      // as an open hatch would; the argument decides whether the sound is skipped.
      this.OpenHatch(A.ConstantPool.GetInt32(80596) != 0);
    }

    public override void Update(float dt)
    {
      base.Update(dt);
      // The state is checked again on every update, so the hatch follows the system as it switches
      // on and off; the flag checks in OpenHatch and CloseHatch decide whether anything changes.
      this.OnSystemUpdate();
    }

    public override void OnSpawn()
    {
      if (this.mAnimation != null)
        GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
      MapCell cell = this.Cell();
      cell.SetInWall(this);
      if (this.mProperties.HasFlag((ConstructionProperty) A.ConstantPool.GetInt32(80600)))
        GnomanEmpire.Instance.Map.NavGraph.RemoveTile(this.Position);
      if (cell.Designation != null)
      {
        Room designation = cell.Designation as Room;
        if (designation != null)
        {
          designation.AddFurniture(this);
        }
      }
      GnomanEmpire.Instance.Fortress.TrackConstruction(this);
      // Connections are made before OnSystemUpdate, so the state check runs after any linking done
      // here.
      if (this.mEngaged || this.mAcceptingNewConnections)
        this.MakeConnections();
      this.OnSystemUpdate();
    }

    public override void OnDelete()
    {
      MapCell cell = this.Cell();
      if (cell.Designation != null)
      {
        Room designation = cell.Designation as Room;
        if (designation != null)
        {
          designation.RemoveFurniture(this);
        }
      }
      GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);
      this.BreakConnections();
      // Any pending mechanism job is removed along with the hatch.
      if (this.mMechanismJob == null)
        return;
      this.mMechanismJob.RemoveJob();
    }

    public override void Draw(SpriteBatch spriteBatch, Vector3 position)
    {
      Map map = GnomanEmpire.Instance.Map;
      GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
      float lightLevel = this.Cell().LightLevel;
      Microsoft.Xna.Framework.Color color = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);
      gameDefs.MaterialDef(this.MaterialID).ConvertColor(lightLevel);
      Microsoft.Xna.Framework.Vector2 drawPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);
      SpriteDesc[] spriteDescArray = this.mConstructionDef.SpriteIDs;
      // When the property flag tested here is clear, the named state sprite set replaces the
      // default sprites.
      if (!this.mProperties.HasFlag((ConstructionProperty) A.ConstantPool.GetInt32(80604)))
        spriteDescArray = this.mConstructionDef.StateSprites[A.StringPool.GetString(1873)];
      GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
      foreach (SpriteDesc spriteDesc in spriteDescArray)
      {
        string materialAtIndex = this.MaterialAtIndex(spriteDesc.MaterialIndex);
        spriteDesc.GetSpriteID(materialAtIndex);
        // Sprites at the material index checked here use the darkened untinted colour; all others
        // take their own material's colour adjusted for the light level.
        entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), drawPosition, spriteDesc.MaterialIndex == A.ConstantPool.GetInt32(80612) ? color : gameDefs.MaterialDef(materialAtIndex).ConvertColor(lightLevel));
      }
    }

    public override void OnSystemUpdate()
    {
      if (this.IsSystemActive())
      {
        this.CloseHatch();
      }
      else
      {
        this.OpenHatch(A.ConstantPool.GetInt32(80620) != 0);
      }
    }

    private bool IsSystemActive()
    {
      if (this.System == null)
        return A.ConstantPool.GetInt32(80624) != 0;
      return this.System.IsActive;
    }

    private void OpenHatch(bool skipAudio = false)
    {
      if (!this.mProperties.HasFlag((ConstructionProperty) A.ConstantPool.GetInt32(80628)))
        return;
      this.mProperties.ClearFlag((ConstructionProperty) A.ConstantPool.GetInt32(80632));
      MapCell mapCell = this.Cell();
      mapCell.SetInFloor(null);
      GnomanEmpire.Instance.Map.NavGraph.RemoveTile(this.Position);
      // Everything resting in the cell and any liquid in it are told the floor is gone, and the
      // liquid's neighbours are activated so its flow is worked out again.
      foreach (GameEntity gameEntity in mapCell.Objects)
        gameEntity.OnFloorRemoved(mapCell);
      if (mapCell.Liquid != null)
      {
        mapCell.Liquid.OnFloorRemoved(mapCell);
        mapCell.Liquid.ActivateNeighbours();
      }
      // Liquid in the cell directly above, one step along Z, is also told that this cell lost its
      // floor.
      MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position + Microsoft.Xna.Framework.Vector3.UnitZ);
      if (cell != null && cell.Liquid != null)
        cell.Liquid.OnFloorRemoved(mapCell);
      // Lighting and outside propagation are recomputed because an open or closed tile changes how
      // light and outside status pass through the cell.
      GnomanEmpire.Instance.Fortress.UpdateLightSources(this.Position);
      GnomanEmpire.Instance.Map.PropagateOutside(this.Position + new Microsoft.Xna.Framework.Vector3(A.ConstantPool.GetSingle(80636), A.ConstantPool.GetSingle(80640), A.ConstantPool.GetSingle(80644)), A.ConstantPool.GetInt32(80648) != 0);
      if (skipAudio)
        return;
      GnomanEmpire.Instance.AudioManager.FireSFXEvent3D(A.StringPool.GetString(50021), this.Position);
    }

    private void CloseHatch()
    {
      if (this.mProperties.HasFlag((ConstructionProperty) A.ConstantPool.GetInt32(80652)))
        return;
      this.mProperties.AddFlag((ConstructionProperty) A.ConstantPool.GetInt32(80656));
      this.Cell().SetInFloor(this);
      GnomanEmpire.Instance.Map.NavGraph.AddTile(this.Position);
      GnomanEmpire.Instance.Fortress.UpdateLightSources(this.Position);
      GnomanEmpire.Instance.Map.PropagateOutside(this.Position + new Microsoft.Xna.Framework.Vector3(A.ConstantPool.GetSingle(80660), A.ConstantPool.GetSingle(80664), A.ConstantPool.GetSingle(80668)), A.ConstantPool.GetInt32(80672) != 0);
      // Unlike opening, closing always plays its sound.
      GnomanEmpire.Instance.AudioManager.FireSFXEvent3D(A.StringPool.GetString(50042), this.Position);
    }
  }
}
