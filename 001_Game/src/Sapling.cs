using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// A planted clipping in a wall cell. Outside winter it counts down its plant's grow time and
    /// then turns into a Tree of the same material; taking it back deconstructs it into its clipping.
    /// </summary>
    public sealed class Sapling : GameEntity
    {
        public Sapling( Vector3 position, string materialID ) : base( position )
        {
            mMaterialID = materialID;
            PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );
            mGrowTimer = GnomanEmpire.Instance.RandomInRange( plant.GrowTimeMin, plant.GrowTimeMax ) * 30 * 12;
        }

        public Sapling( BinaryReader reader, GameEntityManager entMan )
            : base( reader, entMan )
        {
            mMaterialID = reader.ReadString();
            mGrowTimer = reader.ReadSingle();
        }

        public string MaterialID
        {
            get
            {
                return mMaterialID;
            }
        }

        public override void Serialize( BinaryWriter writer )
        {
            base.Serialize( writer );
            writer.Write( mMaterialID );
            writer.Write( mGrowTimer );
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Sapling;
        }

        public override string Name()
        {
            return GnomanEmpire.Instance.GameDefs.MaterialDef( mMaterialID ).Name + " Sapling";
        }

        public override void OnSpawn()
        {
            Cell().SetInWall( this );
            GnomanEmpire.Instance.EntityManager.AddToUpdateList( this );
        }

        public override void OnDelete()
        {
            MapCell cell = Cell();
            if( cell.EmbeddedWall == this ) cell.SetInWall( null );
        }

        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            float light = Cell().LightLevel;
            Color upgradeColor = gameDefs.MaterialDef( mMaterialID ).ConvertColor( light );
            Color defaultColor = GameEntity.Darken( SpriteDef.NoTintColor, light );
            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( Position );

            foreach( SpriteDesc spriteDesc in gameDefs.PlantDefFromMaterial( mMaterialID ).StateSprites[ "Sapling" ] )
            {
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( spriteDesc.SpriteID ), screenPos, spriteDesc.MaterialIndex == 0 ? defaultColor : upgradeColor );
            }

            base.Draw( spriteBatch, position );
        }

        /// <summary>
        /// Like a tree's regrowth, the sapling only grows outside winter; once its timer runs out it
        /// gives its cell to a grown tree.
        /// </summary>
        public override void Update( float dt )
        {
            base.Update( dt );

            if( GnomanEmpire.Instance.Region.Season() == Season.Winter )
            {
                return;
            }

            mGrowTimer -= dt;
            if( mGrowTimer < 0.0f )
            {
                GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
                entMan.DeleteEntityImmediate( this );
                entMan.SpawnEntityImmediate( new Tree( Position, mMaterialID ) );
            }
        }

        /// <summary>
        /// Removes the sapling and gives back the clipping it was planted from.
        /// </summary>
        public void Deconstruct()
        {
            PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );
            GnomanEmpire.Instance.Fortress.CreateItem( new Item( Position, plant.SeedItemID, mMaterialID ) );
            GnomanEmpire.Instance.EntityManager.DeleteEntity( this );
        }

        private string mMaterialID;
        private float mGrowTimer;
    }
}
