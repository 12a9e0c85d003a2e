/*
 * Runs a gate that, through its Walkable flag, switches between a closed state that can become the
 * floor of the cell at Z − 1 and an open state that cannot. Every Update calls OnSystemUpdate,
 * which closes the gate through ActiveAction while its system is active and opens it through
 * ToggleFloor otherwise. Both check the Walkable flag first, so only the tick that changes state
 * does any work. Closing and opening move objects, characters and liquid between the gate's cell
 * and the Z − 1 cell and refresh the navigation graph and lighting. Deleting the gate opens it,
 * and no state is serialized beyond the base Mechanism's.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    public sealed class FloodGate : Mechanism
    {
        #region Properties and Fields

        #endregion

        #region Construction and Initialization

        public FloodGate(Vector3 position, string mechanismID, List<Item> components)
            : base(position, mechanismID, components)
        {

        }

        public FloodGate(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {

        }

        #endregion

        #region IBinarySerializable Implementation
        /// <summary>
        /// Adds nothing to the stream, so the reader constructor likewise reads only base data.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
        #endregion

        #region GameEntity Implementation

        public override int TypeID()
        {
            return (int)GameEntityType.FloodGate;
        }

        public override void OnDelete()
        {
            // After base deletion the gate is opened, so a floor it embedded in the Z − 1 cell and
            // its navigation tile are released; under the Unit_Test scenario this happens without
            // sound.
            base.OnDelete();

            ToggleFloor(GnomanEmpire.Instance.ScenarioManager.ScenarioName == ScenarioManager.Unit_Test);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            OnSystemUpdate();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            var map = GnomanEmpire.Instance.Map;
            var gameDefs = GnomanEmpire.Instance.GameDefs;
            var entMan = GnomanEmpire.Instance.EntityManager;

            var materialTint = gameDefs.MaterialDef(MaterialID).ConvertColor(map.GetCell(position).LightLevel);
            var screenTilePosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

            // Open gates, and any draw position below the gate's own Z, use the Working state
            // sprites; a closed gate draws its base sprites.
            if (!mProperties.HasFlag(ConstructionProperty.Walkable) || position.Z < Position.Z)
            {
                var constructionSpriteDescs = mConstructionDef.StateSprites["Working"];
                foreach (var sprite in constructionSpriteDescs)
                {
                    entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), screenTilePosition, materialTint);
                }
            }
            else
            {
                var constructionSpriteDescs = mConstructionDef.SpriteIDs;
                foreach (var sprite in constructionSpriteDescs)
                {
                    entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), screenTilePosition, materialTint);
                }
                var cell = map.GetCell(position - Vector3.UnitZ);

                if (cell != null)
                {
                    // Empty sprites are overlaid only when the Z − 1 cell has a floor that is not
                    // this gate.
                    if (cell.HasFloor() && cell.EmbeddedFloor != this)
                    {
                        var sex = mConstructionDef.StateSprites["Empty"];
                        foreach (var sprite in sex)
                        {
                            entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), screenTilePosition, materialTint);
                        }
                    }
                }
            }
        }

        public override void OnSystemUpdate()
        {
            if (IsSystemActive())
            {
                ActiveAction();
            }
            else
            {
                ToggleFloor(GnomanEmpire.Instance.ScenarioManager.ScenarioName == ScenarioManager.Unit_Test);
            }
        }


        private bool IsSystemActive()
        {
            // With no system attached the gate counts as active only in the Unit_Test scenario, so
            // in any other scenario it opens.
            if (System == null)
            {
                return GnomanEmpire.Instance.ScenarioManager.ScenarioName == ScenarioManager.Unit_Test;
            }
            return System.IsActive;
        }

        private void ToggleFloor(bool quiet = false)
        {
            // Walkable set means the gate is currently closed, so opening is skipped when already
            // open.
            if (mProperties.HasFlag(ConstructionProperty.Walkable))
            {
                mProperties.ClearFlag(ConstructionProperty.Walkable);
                mProperties.ClearFlag(ConstructionProperty.BlocksVerticalLOS);
                var map = GnomanEmpire.Instance.Map;
                // Coordinates are truncated to whole cells before stepping to Z − 1.
                var belowPos = new Vector3( (int) Position.X, (int) Position.Y, (int) Position.Z - 1 );
                var belowCell = map.GetCell(belowPos);

                if (belowCell != null)
                {
                    // Only a floor this gate embedded is taken out; another floor in the Z − 1
                    // cell is left in place.
                    if (belowCell.EmbeddedFloor == this)
                    {
                        belowCell.SetInFloor(null);

                        map.NavGraph.RemoveTile(belowPos);

                        // Objects and then characters in the Z − 1 cell are moved to the gate's
                        // position; each loop ends only once MoveTo has taken every entry out of
                        // that cell's list.
                        MapCell NorthCell = Cell();

                        while (belowCell.Objects.Count > 0) belowCell.Objects[0].MoveTo(Position, false);

                        while (belowCell.Characters.Count > 0) belowCell.Characters[0].MoveTo(Position, false);

                        
                        // Liquid left in the Z − 1 cell is told the gate's cell no longer has a
                        // wall and wakes its neighbours.
                        if (belowCell.Liquid != null)
                        {
                            belowCell.Liquid.OnWallRemoved(NorthCell);
                            belowCell.Liquid.ActivateNeighbours();
                        }
                    }
                }

                // The gate's own tile is added to navigation whether or not a floor was released.
                map.NavGraph.AddTile(this.Position);
                map.NotifyAdjacentOfRemovedWall(Position);
                GnomanEmpire.Instance.Fortress.UpdateLightSources(Position);

                // quiet only silences the sound; all map changes still happen.
                if (!quiet)
                {
                    GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("DumpWaterFloodGate", Position);
                }
            }
        }

        private void ActiveAction()
        {
            // The flags are set even when the Z − 1 cell is null, which still closes the gate.
            if (!mProperties.HasFlag(ConstructionProperty.Walkable))
            {
                mProperties.AddFlag(ConstructionProperty.Walkable);
                mProperties.AddFlag(ConstructionProperty.BlocksVerticalLOS);

                var map = GnomanEmpire.Instance.Map;
                var belowPos = new Vector3( (int) Position.X, (int) Position.Y, (int) Position.Z - 1 );
                var belowCell = map.GetCell(belowPos);

                if (belowCell != null)
                {
                    // With no floor in the Z − 1 cell the gate becomes its floor and everything in
                    // the gate's cell moves there; with a floor already present, characters in the
                    // gate's cell are killed and its liquid is deleted.
                    if (!belowCell.HasFloor())
                    {
                        belowCell.SetInFloor(this);

                        map.NavGraph.AddTile(belowPos);

                        var NorthCell = Cell();
                        while (NorthCell.Objects.Count > 0) NorthCell.Objects[0].MoveTo(belowPos, false);
                        
                        while (NorthCell.Characters.Count > 0) NorthCell.Characters[0].MoveTo(belowPos, false);

                        
                        // An empty Z − 1 cell gets a new Liquid of the same material and amount;
                        // the same material merges, e.g. 5 in the gate's cell and 3 in the Z − 1
                        // cell gives 8 there and removes 5 from the gate's cell; a different
                        // material is deleted.
                        if (NorthCell.Liquid != null)
                        {
                            if (belowCell.Liquid == null)
                            {
                                var newLiquid = new Liquid(belowPos, NorthCell.Liquid.MaterialID, NorthCell.Liquid.Amount,
                                                           -Vector3.UnitZ, true, false);
                                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(newLiquid);

                                NorthCell.RemoveLiquid();
                            }
                            else if (belowCell.Liquid.MaterialID == NorthCell.Liquid.MaterialID)
                            {
                                belowCell.Liquid.AddAmount(NorthCell.Liquid.Amount);
                                NorthCell.Liquid.RemoveAmount(NorthCell.Liquid.Amount);
                            }
                            else
                            {
                                GnomanEmpire.Instance.EntityManager.DeleteEntity(NorthCell.Liquid);
                            }
                        }
                    }
                    else
                    {
                        //Squash the characters and destroy the liquids
                        MapCell cell = Cell();
                        foreach (Character character in cell.Characters)
                        {
                            // Each killed character yields a body part that is made non-colliding,
                            // given a UnitZ velocity and put under ground check.
                            BodyPartItem part = character.Killed();
                            part.Actor.Colliding = false;
                            Vector3 v = Vector3.UnitZ;
                            part.Velocity = v;
                            part.ActivateGroundCheck();
                        }
                        if (cell.Liquid != null)
                        {
                            GnomanEmpire.Instance.EntityManager.DeleteEntity(cell.Liquid);
                        }
                    }
                }
                // The closed gate's own tile leaves the navigation graph, and the close sound
                // plays with no quiet option.
                map.NavGraph.RemoveTile(Position);
                GnomanEmpire.Instance.Fortress.UpdateLightSources(Position);
                GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("CloseFloodGate", Position);
            }
        }
        #endregion
    }
}
