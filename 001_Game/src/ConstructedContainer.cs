/*
 * Wraps a constructed storage container whose first component is the container item. It forwards
 * naming to that item and opens a container view for details. On deconstruction, it detaches the
 * container and its contents from any stockpile on its cell.
 */
using GameLibrary;
using System;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public sealed class ConstructedContainer : Construction
    {
        public ConstructedContainer( Microsoft.Xna.Framework.Vector3 position, string constructionID, List<Item> components ) : 
            base( position, constructionID, components )
        {
        }

        public ConstructedContainer( BinaryReader reader, GameEntityManager entMan )
            : base( reader, entMan )
        {
        }

        public StorageContainer Container { 
            get
            { 
                // The container is taken from the first component only. The result is null when
                // there are no components or when the first one is not a StorageContainer.
                if (mComponents.Count > 0) 
                { 
                    return mComponents[ 0 ] as StorageContainer; 
                } 
                return null; 
            } 
        }

        public override int TypeID()
        {
            return (int)GameEntityType.ConstructedContainer;
        }

        public override void Deconstruct()
        {
            base.Deconstruct();
            MapCell cell = GnomanEmpire.Instance.Map.GetCell( Position );
            // A stockpile is found only when the cell's designation is a Stockpile. Otherwise the
            // removal is skipped, but the jobs and contents are still reset below.
            Stockpile stock = cell.Designation as Stockpile;
            if (stock != null)
            {
                stock.RemoveItem( Container );
            }

            Container.ClearJobs();
            foreach (Item item in Container.ContainedResources)
            {
                // Contained items are flagged as no longer stockpiled once their container stops
                // being a construction.
                item.InStockpile = false;
            }
        }

        public override string Name()
        {
            if (Container != null)
            {
                return Container.Name();
            }
            // When there is no container, the name falls back to the construction's own ID and
            // material.
            return Construction.Name( mConstructionID, MaterialID, this );
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewContainerUI( GnomanEmpire.Instance.GuiManager.Manager, Container ), false);
        }
    }
}
