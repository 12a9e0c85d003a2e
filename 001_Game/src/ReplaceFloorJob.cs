/*
 * Replaces the floor of one map cell with a new construction. The constructor scales the job's
 * difficulty by the strength of what is being removed. Complete runs when a character finishes the
 * job: it clears the old floor, consumes the claimed components and lays the new floor. Clearing
 * means a natural floor becomes a dropped item plus air, a constructed floor is deconstructed, and
 * grass or farm plots are deleted. The components then become either natural floor material or a
 * spawned ConstructedTerrain. Draw, ShowUI and Serialize all work from the
 * BuildConstructionJobData kept in Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.GUI;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class ReplaceFloorJob : Job
    {
        /// <summary>
        /// The difficulty multiplier is the floor material's strength plus, when the embedded floor
        /// is a ConstructedTerrain, that terrain's material strength. For example, a floor of
        /// strength 2 under a constructed floor of strength 3 multiplies mDifficulty by 5. The base
        /// time comes from the BuildFloor job definition.
        /// </summary>
        public ReplaceFloorJob(Vector3 position, BuildConstructionJobData data) : base(JobType.BuildFloor, position, true, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildFloor).Time, data.ConstructionID.GetHashCode(), data, false)
        {
            this.mAdjacentComponents = false;
            this.mAttributeUsed = CharacterAttributeType.Nimbleness;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(base.Position);
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            float strength = gameDefs.MaterialDef(cell.Floor).Strength;
            if (cell.HasEmbeddedFloor())
            {
                ConstructedTerrain constructedTerrain = cell.EmbeddedFloor as ConstructedTerrain;
                if (constructedTerrain != null)
                {
                    strength += gameDefs.MaterialDef(constructedTerrain.MaterialID).Strength;
                }
            }
            this.mDifficulty *= strength;
        }

        /// <summary>
        /// Reads the base job state and then the construction data, in the same order Serialize
        /// writes them; both sides must change together or saved jobs load misaligned.
        /// </summary>
        public ReplaceFloorJob(BinaryReader reader) : base(reader)
        {
            this.mData = new BuildConstructionJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            this.mData.Serialize(writer);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(base.Position);
            // The floor may already be gone when the job finishes; in that case nothing is built
            // and no components are consumed.
            if (!cell.HasFloor())
            {
                return;
            }
            BuildConstructionJobData data = this.BuildData();
            if (data == null)
            {
                Console.WriteLine("set up your job in a sane way!!");
            }
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // If not all components are gathered, the job stops here and the cell keeps its old
            // floor.
            if (!this.AreComponentsGathered())
            {
                return;
            }
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Digging out a natural floor drops one item matching the material's type at the
            // worker's position, but only when the item settings map that type to an item; the
            // floor is reset to the air material either way.
            if (cell.HasNaturalFloor())
            {
                Item item = null;
                string materialID = gameDefs.MaterialFromIndex(cell.Floor);
                string itemID = gameDefs.ItemSettings.MaterialTypeToItemID(gameDefs.MaterialDef(materialID).Type);
                if (itemID != null)
                {
                    item = new Item(character.Position, itemID, materialID);
                    GnomanEmpire.Instance.Fortress.CreateItem(item);
                }
                cell.Floor = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
            }
            if (cell.HasEmbeddedFloor())
            {
                ConstructedTerrain constructedTerrain = cell.EmbeddedFloor as ConstructedTerrain;
                if (constructedTerrain != null)
                {
                    constructedTerrain.Deconstruct(character.Position);
                }
                // Grass and farm plots are deleted as entities rather than deconstructed.
                if (cell.EmbeddedFloor is Grass || cell.EmbeddedFloor is FarmPlot)
                {
                    entityManager.DeleteEntity(cell.EmbeddedFloor);
                }
            }
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // Claimed components are removed from their cells and from the fortress item list
            // before they are destroyed or handed to the new terrain.
            foreach (Item component in this.ClaimedComponents)
            {
                component.Cell().RemoveObject(component);
                fortress.RemoveItem(component);
            }
            ConstructionSettings constructionSettings = gameDefs.ConstructionSettings;

            // Natural-terrain constructions take the floor material from the first claimed
            // component, so at least one must be claimed. Other constructions spawn a
            // ConstructedTerrain that holds its own copy of the component list.
            if (constructionSettings.ConvertsToNaturalTerrainIDs(data.ConstructionID))
            {
                cell.Floor = gameDefs.IndexOfMaterial(this.ClaimedComponents[0].MaterialID);
                foreach (Item component in this.ClaimedComponents)
                {
                    component.Destroy();
                }
            }
            else
            {
                List<Item> components = new List<Item>(this.ClaimedComponents);
                entityManager.SpawnEntityImmediate(new ConstructedTerrain(this.Position, data.ConstructionID, components, ConstructedTerrainType.Chiseled));
            }
            // Registers the new floor with the map; if the cell now blocks movement, its tile is
            // dropped from the navigation graph.
            map.AddFloor(this.Position);
            if (cell.BlocksMovement())
            {
                map.NavGraph.RemoveTile(this.Position);
            }
            // The attribute gain scales with the strength-adjusted difficulty, so replacing
            // stronger floors trains more.
            character.IncreaseAttribute(this.mAttributeUsed, JobConstants.JOB_ATTRIBUTE_INCREASE * this.mDifficulty);
            this.IncreaseSkills(character);
            // Coordinates are truncated to whole cells. Only a ramp anchored exactly in the cell
            // above is deconstructed; ramps whose position is elsewhere are left alone.
            Vector3 above = new Vector3((int)this.Position.X, (int)this.Position.Y, (int)this.Position.Z + 1);
            MapCell cellAbove = map.GetCell(above);
            if (cellAbove != null && cellAbove.HasRamp() && cellAbove.Ramp.Position == above)
            {
                cellAbove.Ramp.Deconstruct();
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 screenPos = camera.MapIndexToScreenCoords(position);
            // Claimed jobs are tinted half-transparent green and unclaimed ones half-transparent
            // orange. Every sprite of the construction definition is drawn, in order, at the same
            // screen position.
            Color color = (this.Claimed ? new Color(0, 255, 0, 128) : new Color(255, 165, 0, 128));
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef = gameDefs.ConstructionDef(this.BuildData().ConstructionID);
            SpriteDesc[] spriteIDs = constructionDef.SpriteIDs;
            for (int i = 0; i < spriteIDs.Length; i++)
            {
                SpriteDesc spriteDesc = spriteIDs[i];
                entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), screenPos, color);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        /// <summary>
        /// Returns null when Data is not a BuildConstructionJobData.
        /// </summary>
        private BuildConstructionJobData BuildData()
        {
            return this.Data as BuildConstructionJobData;
        }
    }
}
