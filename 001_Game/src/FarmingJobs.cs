/*
 * Farming jobs that a character carries out on one map cell: planting a tree from a gathered item,
 * tilling soil, sowing a seed in a farm plot, and foraging a crop or tree. Each class passes its
 * job type and tuning values to the Job base. Each overrides Complete to change the cell through
 * the global GnomanEmpire instance after the base call, and overrides Cancel to clear the cell's
 * ProposedJob. Items are consumed only when AreComponentsGathered reports true. Each successful
 * job raises one of the worker's attributes by a factor times mDifficulty before IncreaseSkills
 * runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class PlantTreeJob : Job
    {
        public PlantTreeJob( Vector3 position )
            : base( JobType.PlantTree, position, false, 0.25f, 0 )
        {
        }

        /// <summary>
        /// Rebuilds a saved job from the base reader alone, so nothing extra is read here.
        /// </summary>
        public PlantTreeJob( System.IO.BinaryReader reader )
            : base( reader )
        {
        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            // The proposed job is cleared only while the cell still carries a designation;
            // otherwise the cell is left untouched.
            if( cell.HasDesignation() )
            {
                cell.ProposedJob = null;
            }
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            // A wall or a missing floor stops the planting before any item is touched, so the
            // gathered components stay where they are and no sapling appears.
            if( cell.HasWall() == true || cell.HasFloor() == false )
            {
                // there's already something here
                return;
            }

            if( this.AreComponentsGathered() == true )
            {
                GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("PlantTree", mPosition);

                // The claimed components are copied into a list so the first one's material can be
                // read by index. That material is taken before the items are destroyed, and it
                // picks the sapling's species.
                List<Item> tempList = new List<Item>(this.ClaimedComponents);
                string materialID = tempList[0].MaterialID;

                // Every claimed item is removed from the cell and destroyed, not just the first
                // one.
                foreach( Item item in tempList)
                {
                    cell.RemoveObject( item );
                    item.Destroy();
                }

                // spawn the sapling and add it to the entity manager
                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate( new Sapling( this.Position, materialID ));
                // Charm grows with difficulty: with mDifficulty at 2 the gain is 0.25 × 2 = 0.5.
                character.IncreaseAttribute( CharacterAttributeType.Charm, 0.25f * mDifficulty );
                this.IncreaseSkills( character );
            }
        }

        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( position );

            // Alpha 127 makes the marker half transparent; green marks a claimed job, blue one
            // still waiting for a worker.
            Color color = ( this.Claimed == true ) ? new Color( 50, 200, 50, 127 ) : new Color( 50, 50, 200, 127 );
            SpriteDesc[] sprites = gameDefs.JobSettings.GetJobSetting( mType ).Sprites;

            // Once a component is claimed, the default job sprites are swapped for the Sapling
            // state sprites of the plant defined for the first component's material, so the marker
            // previews what will grow.
            if (ClaimedComponents.Count > 0)
            {

                List<Item> tempList = new List<Item>(this.ClaimedComponents);
                string materialID = tempList[0].MaterialID;
                PlantDef plantDef = gameDefs.PlantDefFromMaterial(materialID);
                sprites = plantDef.StateSprites["Sapling"];
            }

            foreach( SpriteDesc spriteDesc in sprites )
            {
                entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( spriteDesc.SpriteID ), screenPos, color );
            }
        }
    }

    public sealed class TillSoilJob : Job
    {
        public TillSoilJob( Vector3 position )
            : base( JobType.TillSoil, position, false, 0.1f, 0 )
        {
            mAttributeUsed = CharacterAttributeType.Focus;
            mSFX = new SFXEvent( "TillSoil", mPosition );
        }

        public TillSoilJob( System.IO.BinaryReader reader)
            : base(reader)
        {
            // The sound event is built again here because this constructor does not run the
            // position constructor; mPosition is set once the base reader has run.
            mSFX = new SFXEvent("TillSoil", mPosition);
        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );
            // Unlike tree planting, the proposed job is cleared without checking for a
            // designation.
            cell.ProposedJob = null;
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            // Grass or mud on the floor is deleted first; any other embedded floor is left in
            // place when the tilled soil is spawned.
            if (cell.EmbeddedFloor is Grass || cell.EmbeddedFloor is Mud)
            {
                entityManager.DeleteEntity(cell.EmbeddedFloor);
            }

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate( new TilledSoil( Position) );
            character.IncreaseAttribute( CharacterAttributeType.Focus, 0.1f * mDifficulty );
            this.IncreaseSkills( character );
        }
    }

    public sealed class PlantSeedJob : Job
    {
        public PlantSeedJob( Vector3 position )
            : base( JobType.PlantSeed, position, false, 0.10f, 0 )
        {
        }

        public PlantSeedJob( System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );
            cell.ProposedJob = null;
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            // Sowing happens only on a farm plot with gathered components; in every other case the
            // job completes without planting or rewarding the worker.
            if (cell.EmbeddedFloor is FarmPlot)
            {
                FarmPlot farmPlot = cell.EmbeddedFloor as FarmPlot;
                if (farmPlot != null)
                {
                    if (this.AreComponentsGathered() == true)
                    {
                        List<Item> tempList = new List<Item>(this.ClaimedComponents);
                        // Only the first claimed item is planted; it is handed to the plot before
                        // being taken off the cell and out of the fortress item list.
                        farmPlot.PlantSeed(tempList[0]);
                        character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 0.10f * mDifficulty);
                        this.IncreaseSkills(character);

                        Fortress fortress = GnomanEmpire.Instance.Fortress;

                        cell.RemoveObject(tempList[0]);
                        fortress.RemoveItem(tempList[0]);
                    }
                }
            }
        }
    }

    public sealed class ForageJob : Job
    {
        public ForageJob( Vector3 position )
            : base( JobType.Forage, position, false, 0.5f, 0 )
        {
            mSFX = new SFXEvent("ForageSFX", mPosition);
        }

        public ForageJob( System.IO.BinaryReader reader)
            : base(reader)
        {
            mSFX = new SFXEvent("ForageSFX", mPosition);

        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            Crop entityCrop = cell.EmbeddedWall as Crop;

            // A wild crop on a cell with no designation keeps its proposed job; it is cleared for
            // a cultivated crop or for any designated cell.
            if ((entityCrop != null && entityCrop.Wild == false) || cell.HasDesignation() == true)
            {
                cell.ProposedJob = null;

            }
            
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            // The crop and tree checks are separate casts of the same embedded wall, so whichever
            // of the two types is there gets foraged or drops fruit.
            Crop entityCrop = cell.EmbeddedWall as Crop;
            if (entityCrop != null)
            {
                entityCrop.Forage();
            }

            Tree entityTree = cell.EmbeddedWall as Tree;
            if (entityTree != null)
            {
                entityTree.SpawnFruit();
            }
            
            // The sound and the Charm gain happen even when the cell held neither a crop nor a
            // tree.
            GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("ForageSFX", mPosition);
            character.IncreaseAttribute( CharacterAttributeType.Charm, 0.50f * mDifficulty );
            this.IncreaseSkills( character );
        }
    }
}
