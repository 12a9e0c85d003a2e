/*
 * A map entity that occupies its cell's wall slot and tracks whether a clipping and a fruit are
 * available, regrowing each over a countdown. Update counts mPlantTimer down only while the cell
 * is outside, the season is not winter and outside light is above 0.7, growing the clipping first
 * and then the fruit, and drops the tree from the update list once nothing is left to grow.
 * SpawnClipping and SpawnFruit harvest an item, clear its flag, reset the timer and re-add the
 * tree to the update list. Serialize and the loading constructor share a fixed field order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    public sealed class Tree : GameEntity
    {
        public Tree( Vector3 position, string materialID ) : base( position )
        {
            mMaterialID = materialID;
            mHasClipping = true;

            // A fruiting plant starts with its fruit already grown and its clipping present, so no
            // countdown is needed at first.
            PlantDef plantDef = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );

            mHasFruit = plantDef.HasFruit();

            mPlantTimer = 0.0f;
        }

        public Tree( BinaryReader reader, GameEntityManager entMan )
            : base( reader, entMan )
        {
            // Older saves store the material ID in earlier forms that are converted on load: an
            // integer before version 50, then strings run through the Pre76 or Pre78 converters by
            // version; Serialize writes only the current string form.
            if( GnomanEmpire.Instance.LoadingSaveVersion < 50 )
            {
                mMaterialID = Map.ConvertMaterialID( reader.ReadInt32() );
            }
            else if( GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID )
            {
                mMaterialID = Map.ConvertMaterialID_Pre76( reader.ReadString() );
            }
            else if( GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs )
            {
                mMaterialID = Map.ConvertMaterialID_Pre78( reader.ReadString() );
            }
            else
            {
                mMaterialID = reader.ReadString();
            }
            // These reads must stay in the order Serialize writes them.
            mHasClipping = reader.ReadBoolean();

            mHasFruit = reader.ReadBoolean();

            mPlantTimer = reader.ReadSingle();
        }

        public string MaterialID
        {
            get
            {
                return mMaterialID;
            }
        }

        public bool HasClipping
        {
            get
            {
                return mHasClipping;
            }
        }

        public bool HasFruit
        {
            get
            {
                return mHasFruit;
            }
        }

        public override void Serialize( BinaryWriter writer )
        {
            base.Serialize( writer );
            writer.Write( mMaterialID );

            writer.Write( mHasClipping );

            writer.Write( mHasFruit );

            writer.Write( mPlantTimer );
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Tree;
        }

        public override string Name()
        {
            // The display name is the material's name with " Tree" appended.
            return GnomanEmpire.Instance.GameDefs.MaterialDef( mMaterialID ).Name + " Tree";
        }

        public override void OnSpawn()
        {
            // Registers the tree in its cell's wall slot; OnDelete clears the same slot.
            Cell().SetInWall( this );
        }

        public override void OnDelete()
        {
            Cell().SetInWall( null );
        }

        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            // Light comes from the cell at the position passed in, while the screen position comes
            // from the tree's own Position.
            float light = map.GetCell( position ).LightLevel;

            Color upgradeColor = gameDefs.MaterialDef( mMaterialID ).ConvertColor( light );
            Color defaultColor = GameEntity.Darken( SpriteDef.NoTintColor, light );

            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( Position );

            PlantDef plant = gameDefs.PlantDefFromMaterial( mMaterialID );

            SpriteDesc[] sprites = plant.SpriteIDs;

            // Without a clipping, the state "1" sprite set replaces the plant's default sprites.
            if( !mHasClipping )
            {
                sprites = plant.StateSprites[ "1" ];
            }

            GameEntityManager ge = GnomanEmpire.Instance.EntityManager;

            foreach( SpriteDesc spriteDesc in sprites )
            {
                // Layers with material index 0 get the untinted color darkened by light; other
                // layers use the material's color converted for that light.
                ge.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( spriteDesc.SpriteID ), screenPos, spriteDesc.MaterialIndex == 0 ? defaultColor : upgradeColor );
            }

            if( mHasFruit )
            {
                // Fruit is drawn as extra layers over the tree.
                sprites = plant.StateSprites[ "2" ];

                foreach( SpriteDesc spriteDesc in sprites )
                {
                    ge.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( spriteDesc.SpriteID ), screenPos, spriteDesc.MaterialIndex == 0 ? defaultColor : upgradeColor );
                }
            }

            base.Draw( spriteBatch, position );
        }

        public override void Update( float dt )
        {
            base.Update( dt );

            // A tree that is not outside is dropped from the update list, so growth does not run
            // indoors.
            if( !Cell().Outside )
            {
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList( this );
            }
            else
            {
                // In winter, or at light 0.7 or below, nothing changes, not even the timer, and
                // the tree stays in the update list.
                if( GnomanEmpire.Instance.Region.Season() != Season.Winter )
                {
                    if( GnomanEmpire.Instance.Region.OutsideLight > 0.7f )
                    {
                        GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                        // A new countdown is picked only when none is running: the clipping first,
                        // where a roll of 2 gives 2 * 30 * 12 = 720, otherwise the fruit, where a
                        // roll of 2 gives 60. With both grown, or with a fruitless plant holding
                        // its clipping, the timer stays 0.
                        if( mPlantTimer == 0.0f )
                        {
                            PlantDef plant = gameDefs.PlantDefFromMaterial( mMaterialID );

                            if( !mHasClipping )
                            {
                                mPlantTimer = GnomanEmpire.Instance.RandomInRange( plant.GrowTimeMin, plant.GrowTimeMax ) * 30 * 12;
                            }
                            else if( !mHasFruit )
                            {
                                if( plant.HasFruit() )
                                {
                                    mPlantTimer = GnomanEmpire.Instance.RandomInRange( plant.FruitGrowTimeMin, plant.FruitGrowTimeMax ) * 30;
                                }
                            }
                        }

                        // From 0 this goes negative on the first tick, so a tree with nothing to
                        // grow falls straight into the branch below and is removed from the update
                        // list.
                        mPlantTimer -= dt;

                        // Only one stage grows per countdown; the timer returns to 0 so the next
                        // tick schedules the fruit if it is still needed.
                        if( mPlantTimer < 0.0f )
                        {
                            if( !mHasClipping )
                            {
                                GrowClipping();
                            }
                            else if( !mHasFruit )
                            {
                                GrowFruit();
                            }
                            mPlantTimer = 0.0f;
                            PlantDef plant = gameDefs.PlantDefFromMaterial( mMaterialID );
                            // The tree stays in the update list only while a fruiting plant still
                            // lacks its fruit.
                            if( mHasFruit || !plant.HasFruit() )
                            {
                                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList( this );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is no clipping. Otherwise, resetting the timer discards any
        /// fruit countdown, since the missing clipping is scheduled first on the next update.
        /// </summary>
        public Item SpawnClipping()
        {
            if( !mHasClipping )
            {
                return null;
            }
            mPlantTimer = 0.0f;
            GnomanEmpire.Instance.EntityManager.AddToUpdateList( this );
            mHasClipping = false;
            PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );
            // The seed item appears at the tree's position in the tree's material.
            Item newItem = new Item( Position, plant.SeedItemID, mMaterialID );
            GnomanEmpire.Instance.Fortress.CreateItem( newItem );
            return newItem;
        }

        private void GrowClipping()
        {
            mHasClipping = true;
        }

        /// <summary>
        /// Follows the same flow as SpawnClipping but creates the plant's fruit item; returns null
        /// when no fruit is grown.
        /// </summary>
        public Item SpawnFruit()
        {
            if( !mHasFruit )
            {
                return null;
            }
            mPlantTimer = 0.0f;
            GnomanEmpire.Instance.EntityManager.AddToUpdateList( this );
            mHasFruit = false;
            PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );
            Item newItem = new Item( Position, plant.FruitID, mMaterialID );
            GnomanEmpire.Instance.Fortress.CreateItem( newItem );
            return newItem;
        }

        private void GrowFruit()
        {
            PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial( mMaterialID );
            // Takes the plant's HasFruit result, so a plant without fruit never gains any.
            mHasFruit = plant.HasFruit();
        }

        private string mMaterialID;
        private bool mHasClipping;
        private bool mHasFruit;
        /// <summary>
        /// Remaining countdown in dt units; 0 means no countdown is scheduled.
        /// </summary>
        private float mPlantTimer;
    }
}
