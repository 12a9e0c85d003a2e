/*
 * Replaces the wall of one map cell with a new construction, following the same steps as the floor
 * job but on the wall layer. The constructor starts from a fixed base time of 1.0 and multiplies
 * difficulty by the strength of the wall material plus any constructed embedded wall. Complete,
 * run when a character finishes, strips the old wall and consumes the claimed components into
 * either natural wall material or a spawned ConstructedTerrain. It then takes the cell out of the
 * navigation graph. Serialize writes the base job state followed by the construction data.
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
    public sealed class ReplaceWallJob : Job
    {
        /// <summary>
        /// For example, a wall of strength 4 with a constructed embedded wall of strength 1
        /// multiplies mDifficulty by 5.
        /// </summary>
        public ReplaceWallJob(Vector3 position, BuildConstructionJobData data) : base(JobType.BuildWall, position, true, 1.0f, data.ConstructionID.GetHashCode(), data, false)
        {
            this.mAttributeUsed = CharacterAttributeType.Fitness;
            this.mAdjacentComponents = false;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(base.Position);
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            float strength = gameDefs.MaterialDef(cell.Wall).Strength;
            if (cell.HasEmbeddedWall())
            {
                ConstructedTerrain constructedTerrain = cell.EmbeddedWall as ConstructedTerrain;
                if (constructedTerrain != null)
                {
                    strength += gameDefs.MaterialDef(constructedTerrain.MaterialID).Strength;
                }
            }
            this.mDifficulty *= strength;
        }

        /// <summary>
        /// Reads the base state and then the construction data, matching the order in which
        /// Serialize writes them.
        /// </summary>
        public ReplaceWallJob(BinaryReader reader) : base(reader)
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
            // If the wall has already disappeared, the job ends without building anything or
            // consuming components.
            if (!cell.HasWall())
            {
                return;
            }
            BuildConstructionJobData data = this.BuildData();
            if (data == null)
            {
                Console.WriteLine("set up your job in a sane way!!");
            }
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Without all components gathered, the cell keeps its old wall.
            if (!this.AreComponentsGathered())
            {
                return;
            }

            // Delete walls
            if (cell.HasNaturalWall())
            {
                // The dropped item is chosen by the wall material's type and placed at the
                // worker's position. If no item is mapped, nothing drops, but the wall still
                // becomes air.
                string materialID = gameDefs.MaterialFromIndex(cell.Wall);
                Item item = null;
                string itemID = gameDefs.ItemSettings.MaterialTypeToItemID(gameDefs.MaterialDef(materialID).Type);
                if (itemID != null)
                {
                    item = new Item(character.Position, itemID, materialID);
                    GnomanEmpire.Instance.Fortress.CreateItem(item);
                }
                cell.Wall = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
            }
            if (cell.HasEmbeddedWall())
            {
                // Only ConstructedTerrain embedded walls are deconstructed; other embedded wall
                // objects are not touched here.
                ConstructedTerrain constructedTerrain = cell.EmbeddedWall as ConstructedTerrain;
                if (constructedTerrain != null)
                {
                    constructedTerrain.Deconstruct(character.Position);
                }
            }

            // Delete components
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // Each claimed component is taken off its cell and out of the fortress item list
            // before being destroyed or handed to the new terrain.
            foreach (Item component in this.ClaimedComponents)
            {
                component.Cell().RemoveObject(component);
                fortress.RemoveItem(component);
            }
            ConstructionSettings constructionSettings = gameDefs.ConstructionSettings;

            // Natural-terrain constructions use the first claimed component's material for the
            // wall, so at least one must be claimed. Other constructions spawn a
            // ConstructedTerrain holding a copy of the component list.
            if (constructionSettings.ConvertsToNaturalTerrainIDs(data.ConstructionID))
            {
                cell.Wall = gameDefs.IndexOfMaterial(this.ClaimedComponents[0].MaterialID);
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
            // The attribute gain is proportional to the strength-adjusted difficulty.
            character.IncreaseAttribute(this.mAttributeUsed, JobConstants.JOB_ATTRIBUTE_INCREASE * this.mDifficulty);
            this.IncreaseSkills(character);
            // The tile is removed from the navigation graph without checking BlocksMovement, and
            // the cell above is not examined for ramps.
            map.NavGraph.RemoveTile(this.Position);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Vector2 screenPos = camera.MapIndexToScreenCoords(position);
            // The tint is half-transparent green once claimed and half-transparent orange
            // otherwise; all construction sprites are stacked at one screen position.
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
        /// Returns null if Data holds another job data type.
        /// </summary>
        private BuildConstructionJobData BuildData()
        {
            return this.Data as BuildConstructionJobData;
        }
    }
}
