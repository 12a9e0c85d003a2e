/*
 * Represents a plant of one material standing on a map cell, which may be flagged as wild. It can
 * be built directly or read back from a save stream. The stream constructor converts older
 * material ID formats and registers for a post-load callback, which adds a navigation tile under
 * the crop if the position is walkable. While spawned, the crop occupies its cell's embedded-wall
 * slot. Foraging drops seeds and harvest items at its position and then deletes the crop.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class Crop : GameEntity
    {
        private string mMaterial;
        private bool mWild;

        /// <summary>
        /// Crops built without the wild flag start as non-wild.
        /// </summary>
        public Crop(Vector3 position, string materialID)
            : base(position)
        {
            mMaterial = materialID;
            mWild = false;
        }

        public Crop(Vector3 position, string materialID, bool wild)
            : base(position)
        {
            mMaterial = materialID;
            mWild = wild;
        }
        
        /// <summary>
        /// Reads the fields in the order Serialize writes them, after the base entity fields. The
        /// format of the material ID depends on the save version. The oldest saves hold an int, and
        /// the next two save ranges hold strings that each need their own converter. Current saves
        /// read the string unchanged. The wild flag follows in every version.
        /// </summary>
        public Crop(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Provide save game version compatibility
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Numeric_Materials)
            {
                mMaterial = Map.ConvertMaterialID(reader.ReadInt32());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
            {
                mMaterial = Map.ConvertMaterialID_Pre76(reader.ReadString());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
            {
                mMaterial = Map.ConvertMaterialID_Pre78(reader.ReadString());
            }
            else
            {
                mMaterial = reader.ReadString();
            }
            mWild = reader.ReadBoolean();

            // Registering here defers OnSerializationComplete until loading has finished, so the
            // map and navigation graph can be queried then.
            entMan.AddToSerializationFinishedCallback(this);
        }

        public string Material { get { return mMaterial; } }
        public bool Wild { get { return mWild; } set { mWild = value; } }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mMaterial);
            writer.Write(mWild);
        }

        /// <summary>
        /// Saves older than the WalkableCrops version skip the navigation fix-up entirely.
        /// Otherwise a tile is added only when the cell has no navigation node yet and the map
        /// reports the position as walkable. A cell that already has a node is left as it is.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            // Provide save game version compatibility
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.WalkableCrops)
                return;

            if (this.Cell().NavGraphNode == null)
            {
                if (GnomanEmpire.Instance.Map.IsWalkable(this.Position))
                {
                    GnomanEmpire.Instance.Map.NavGraph.AddTile(this.Position);
                }
            }
        }

        public override void OnSpawn()
        {
            // Spawning puts the crop into its cell's embedded-wall slot, which OnDelete later
            // releases.
            Cell().SetInWall(this);
        }

        public override void OnDelete()
        {
            MapCell cell = Cell();
            // The equality check means the slot is cleared only if it still holds this crop, so
            // another entity placed there since is kept.
            if (cell.EmbeddedWall == this) cell.SetInWall(null);
        }

        public override int TypeID() { return (int)GameEntityType.Crop; }

        public override string Name()
        {
            // For example, a wild crop gives "Wild " followed by the material's display name and "
            // crop". A non-wild crop gives just the name and " crop".
            return (mWild ? "Wild " : "") + GnomanEmpire.Instance.GameDefs.MaterialDef(mMaterial).Name + " crop";
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gdefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = this.Cell();
            float LightLevel = cell.LightLevel;
            Color color = gdefs.MaterialDef(mMaterial).ConvertColor(LightLevel);
            // Sprite layers whose MaterialIndex is 1 get the neutral tint darkened by the cell
            // light level. Every other layer gets the material colour converted for that same
            // light level.
            Color spriteTintColor = GameEntity.Darken(SpriteDef.NoTintColor, LightLevel);
            Vector2 spritePosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;

            PlantDef plantDef = gdefs.PlantDefFromMaterial(mMaterial);
            foreach (SpriteDesc desc in plantDef.SpriteIDs)
            {
                entMan.DrawObjectIsoTile(spriteBatch, gdefs.SpriteDef(desc.GetSpriteID(mMaterial)), spritePosition, desc.MaterialIndex == 1 ? spriteTintColor : color);
            }
            base.Draw(spriteBatch, position);
        }

        public void Forage()
        {
            GameDefs gdefs = GnomanEmpire.Instance.GameDefs;
            PlantDef plantDef = gdefs.PlantDefFromMaterial(mMaterial);

            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // One seed is always created, and a second one with a 0.5 chance, so a crop yields one
            // or two seeds. After that, each harvested-item entry in the plant definition produces
            // exactly one item with its own material.
            fortress.CreateItem(new Item(Position, plantDef.SeedItemID, mMaterial)); // always drop the seed
            if (GnomanEmpire.Instance.Rand.NextDouble() < 0.5) // also possibly drop another seed
                fortress.CreateItem(new Item(Position, plantDef.SeedItemID, mMaterial));
            foreach (PlantDef.HarvestedItem harm in plantDef.HarvestedItems) // and the rest of the harvested products
                fortress.CreateItem(new Item(Position, harm.ItemID, harm.MaterialID));

            // The crop is deleted only after every item has been created, so Position is still
            // valid for all of them.
            GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
        }
    }
}
