/*
 * Tilled soil sits in its cell as the embedded floor and draws the soil and any growing seed. It
 * grows a crop when FarmPlot's timer runs out, but the timer counts down only outdoors, while
 * outside light is above zero and the season is not winter. Decay switches on automatic mode, in
 * which a second timer deletes the soil when it expires with no seed. If a seed is still growing
 * at that point, the soil is deleted right after the crop spawns.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
namespace Game
{
    public sealed class TilledSoil : FarmPlot
    {
        bool m_isAutomatic;
        float m_decayTime;

        public TilledSoil(Vector3 position)
            : base(position)
        {
            m_isAutomatic = false;
            // The decay timer starts between 180 and 240, the same span StopDecaying resets it to.
            m_decayTime = GnomanEmpire.Instance.RandomInRange(180.0f, 240.0f);
        }
        public TilledSoil(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            m_isAutomatic = reader.ReadBoolean();
            m_decayTime = reader.ReadSingle();
            // Registering for this callback lets FarmPlot's OnSerializationComplete turn the saved
            // seed ID back into the item.
            entMan.AddToSerializationFinishedCallback(this);
        }
        /// <summary>
        /// True only in automatic mode once the decay timer has gone below zero.
        /// </summary>
        public bool Decayed { get { return m_isAutomatic && m_decayTime < 0.0f; } }
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(m_isAutomatic);
            writer.Write(m_decayTime);
        }
        public override int TypeID()
        {
            return (int)GameEntityType.TilledSoil;
        }
        public override string Name()
        {
            return "Tilled Soil";
        }
        public override void OnSpawn()
        {
            // The soil is stored as the cell's embedded floor and is not added to its object list,
            // which is why OnDelete below removes nothing.
            this.Cell().EmbeddedFloor = this;
        }
        public override void OnDelete()
        {
        }
        public override void PrepareForDeletion(bool cleanUp = false)
        {
            MapCell cell = this.Cell();
            // The floor is cleared only while this soil still occupies it, so a different embedded
            // floor is left in place.
            if (cell.EmbeddedFloor == this)
                cell.SetInFloor(null);
            Map map = GnomanEmpire.Instance.Map;
            Vector3[] neighbours = 
                {
                    new Vector3((int)Position.X - 1, (int)Position.Y, (int)Position.Z),
                    new Vector3((int)Position.X, (int)Position.Y - 1, (int)Position.Z),
                    new Vector3((int)Position.X + 1, (int)Position.Y, (int)Position.Z),
                    new Vector3((int)Position.X, (int)Position.Y + 1, (int)Position.Z)
                };
            // Any Grass embedded in one of the four side-adjacent cells on the same level is put
            // on the update list.
            foreach (Vector3 pt in neighbours)
            {
                MapCell neighbourCell = map.GetCell(pt);
                if (neighbourCell != null)
                {
                    if (neighbourCell.HasEmbeddedFloor())
                    {
                        Grass plot = neighbourCell.EmbeddedFloor as Grass;
                        if (plot != null)
                            GnomanEmpire.Instance.EntityManager.AddToUpdateList(plot);
                    }
                }
            }
            base.PrepareForDeletion(cleanUp);
        }
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(position);
            Color color = defs.MaterialDef(mapCell.Floor).ConvertColor(mapCell.LightLevel);
            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            // Decayed soil no longer draws its own sprites, but a seed still growing on it is
            // drawn.
            if (!Decayed)
            {
                foreach (SpriteDesc desc in GnomanEmpire.Instance.GameDefs.DesignationSettings.TilledSoilSprite)
                {
                    entMan.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(desc.SpriteID), screenPos, color);
                }
            }
            if (mPlantedSeed != null)
            {
                Color tintColor = Darken(SpriteDef.NoTintColor, mapCell.LightLevel);
                foreach (SpriteDesc desc in mPlantedSeed.ItemDef.StateSprites["growing"])
                {
                    entMan.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(desc.GetSpriteID(mPlantedSeed.MaterialID)), screenPos, tintColor);
                }
            }
            base.Draw(spriteBatch, position);
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            // With no seed and not in automatic mode, the soil leaves the update list, though the
            // rest of this call still runs.
            if (mPlantedSeed == null)
            {
                if (!this.m_isAutomatic)
                    GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
            }
            if (Cell().Outside && GnomanEmpire.Instance.Region.OutsideLight > 0.0f && mPlantedSeed != null)
            {
                // Returning here also skips the decay countdown for this call.
                if (GnomanEmpire.Instance.Region.Season() == Season.Winter)
                    return;
                mTimeToGrow -= dt;
                if (mTimeToGrow < 0.0f)
                {
                    this.Grow();
                    GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                }
            }
            if (this.m_isAutomatic)
            {
                if (!Decayed)
                {
                    m_decayTime -= dt;
                    // If the timer expires while a seed is planted, the soil stays. Decayed
                    // becomes true, the countdown stops, and Grow deletes the soil after spawning
                    // the crop.
                    if (m_decayTime < 0.0f && mPlantedSeed == null)
                    {
                        GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                    }
                }
            }
        }
        public override void OnFloorRemoved(MapCell cell)
        {
            if (cell == Cell())
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            base.OnFloorRemoved(cell);
        }
        protected override void Grow()
        {
            if (mPlantedSeed != null)
            {
                GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
                MapCell mapCell = this.Cell();
                // A crop spawns only where the cell has no wall and no ramp, and the seed is
                // destroyed either way.
                if (!mapCell.HasWall() && mapCell.Ramp == null)
                    entMan.SpawnEntity(new Crop(Position, mPlantedSeed.MaterialID, m_isAutomatic));
                mPlantedSeed.Destroy();
                mPlantedSeed = null;
                if (Decayed)
                    GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }
        }
        public void Decay()
        {
            m_isAutomatic = true;
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
        }
        public void StopDecaying()
        {
            m_isAutomatic = false;
            // 180 plus NextDouble times 60 gives a value from 180 up to, but not including, 240.
            m_decayTime = 180.0f + ((float)GnomanEmpire.Instance.Rand.NextDouble()) * 60.0f;
        }
    }
}
