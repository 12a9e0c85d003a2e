/*
 * Mud is a farm plot that sets itself as its cell's embedded floor. Outdoors it counts down a
 * randomized lifetime while its cell holds no water, and deletes itself when that lifetime runs
 * out. Indoors it stays, grows any planted seed into a crop once the grow timer expires, and then
 * leaves the update list. Its saved data is the base plot's data followed by the remaining
 * lifetime.
 */
namespace Game
{
    using System.IO;
    using BehaviorTree;
    using Behaviors;
    using GameLibrary;
            using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public sealed class Mud : FarmPlot
    {
        private float mTimeToLive;

        public Mud(Vector3 position)
            : base(position)
        {
            // For example, with a maximum time of 100 and a random scale of 0.2, the lifetime
            // falls between 80 and 120.
            mTimeToLive = GameConstants.Durations.MaxMudTime *
                GnomanEmpire.Instance.RandomInRange(1f - GameConstants.Scales.MudDecayTimeRndScale,
                1f + GameConstants.Scales.MudDecayTimeRndScale);
        }

        public Mud(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Read after the base data, in the same order Serialize writes it.
            mTimeToLive = reader.ReadSingle();
            entMan.AddToSerializationFinishedCallback(this);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mTimeToLive);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Mud;
        }

        public override string Name()
        {
            return "Mud Entity";
        }

        /// <summary>
        /// Only outdoor mud joins the update list when spawned.
        /// </summary>
        public override void OnSpawn()
        {
            Cell().EmbeddedFloor = this;

            if (IsOutside())
            {
                GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
            }
        }

        public override void OnDelete()
        {
        }

        public override void PrepareForDeletion(bool cleanUp = false)
        {
            MapCell cell = Cell();

            // Clears the floor only if the cell still points at this mud, so a floor that later
            // replaced it is left alone.
            if (cell.EmbeddedFloor == this)
            {
                cell.SetInFloor(null);
            }

            if (mPlantedSeed != null)
            {
                mPlantedSeed.Destroy();
            }

            base.PrepareForDeletion(cleanUp);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;

            MaterialProperty material = gameDefs.MaterialDef(gameDefs.TerrainSettings.MudMaterialID);

            MapCell cell = map.GetCell(position);

            Color color = material.ConvertColor(cell.LightLevel * GameConstants.Scales.RoughstoneFloorColorScale);

            Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

            var entMan = GnomanEmpire.Instance.EntityManager;

            // Draws the mud sprites tinted by the cell's light, then the seed's "growing" sprites
            // in untinted color darkened by that light, and then whatever the base plot draws.
            foreach (var spriteDesc in GnomanEmpire.Instance.GameDefs.DesignationSettings.MudSprite)
                entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID), screenCoords, color);

            if (mPlantedSeed != null)
            {
                Color darkenedColor = Darken(SpriteDef.NoTintColor, cell.LightLevel);

                var stateSprites = mPlantedSeed.ItemDef.StateSprites["growing"];

                foreach (var stateSprite in stateSprites)
                    entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(stateSprite.GetSpriteID(mPlantedSeed.MaterialID)), screenCoords, darkenedColor);
            }

            base.Draw(spriteBatch, position);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // The outdoor branch always returns, so the growth code below only runs for indoor
            // mud.
            if (IsOutside())
            {
                MapCell cell = Cell();
                // Decay pauses while water lies on the cell; any other liquid does not stop it.
                if (cell.Liquid == null || cell.Liquid.MaterialID != GnomanEmpire.Instance.GameDefs.TerrainSettings.WaterMaterialID)
                {
                    mTimeToLive -= dt;

                    if (mTimeToLive < 0f)
                        GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                }
                return;
            }

            // Indoor mud with no seed has nothing to do and stops getting updates.
            if (mPlantedSeed == null)
            {
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                return;
            }

            mTimeToGrow -= dt;

            // Once the timer drops below zero the seed grows once and updates stop.
            if (mTimeToGrow < 0f)
            {
                Grow();
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
            }
        }

        private bool IsOutside()
        {
            return Cell().Outside;
        }

        public override void OnFloorRemoved(MapCell cell)
        {
            // Deletes itself only when its own cell's floor is removed; the base handler runs in
            // either case.
            if (cell == Cell())
            {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }

            base.OnFloorRemoved(cell);
        }

        protected override void Grow()
        {
            if (mPlantedSeed != null)
            {
                GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;

                MapCell cell = Cell();

                Farm farm = cell.Designation as Farm;

                // A crop is spawned only on a cell with no wall and no ramp, but the seed is
                // destroyed either way. Its last argument is true outdoors, and indoors only when
                // the cell belongs to a farm.
                if (!cell.HasWall())
                {
                    if (cell.Ramp == null)
                        entMan.SpawnEntity(new Crop(Position, mPlantedSeed.MaterialID, IsOutside() ? true : farm != null));
                }

                mPlantedSeed.Destroy();

                mPlantedSeed = null;
            }
        }
    }
}
