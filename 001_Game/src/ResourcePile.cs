/*
 * A storage container for loose items gathered on one cell. It is built from a first item, which
 * it takes off its cell, and it shows the name, sprites and details of its first contained item.
 * After a load, after an item is removed and after a stock job completes, it checks whether it is
 * empty with no stock jobs pending. If so, it leaves any stockpile on its cell and is deleted from
 * the entity manager and the fortress. A pile that spawns empty is removed at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class ResourcePile : StorageContainer
    {
        /// <summary>
        /// The pile's item ID comes from the first item's ID through ItemIDToPileID, and its
        /// material is the item's material.
        /// </summary>
        public ResourcePile(Vector3 position, Item item) : base(position, GnomanEmpire.Instance.GameDefs.ItemSettings.ItemIDToPileID(item.ItemID), item.MaterialID)
        {
            // The item is taken off its cell before being added, so the cell no longer lists it
            // beside the pile that now holds it.
            item.Cell().RemoveObject(item);
            AddItem(item);
        }

        public ResourcePile(System.IO.BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
        {
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            // Runs after loading, so a pile saved empty and with no pending stock jobs is removed.
            TryDeletingPile();
        }

        public override int TypeID()
        {
            return (int)GameEntityType.ResourcePile;
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            // Spawned with nothing in it: removed from the fortress and deleted straight away.
            if (mContainedResources.Count == 0)
            {
                GnomanEmpire.Instance.Fortress.RemoveItem(this);
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void PrepareForDeletion(bool cleanUp = false)
        {
            base.PrepareForDeletion(cleanUp);
        }

        public override string Name()
        {
            // An empty pile has no first item to take a name from, so its name is empty.
            if (mContainedResources.Count == 0)
            {
                return "";
            }

            var defs = GnomanEmpire.Instance.GameDefs;
            var baseItemDef = defs.ItemDef(mContainedResources[0].ItemID);
            var pileItemDef = defs.ItemDef(ItemID);
            var mat = defs.MaterialDef(MaterialID);
            var result = new System.Text.StringBuilder();

            if (baseItemDef.Prefix != null)
            {
                result.AppendFormat("{0} ", baseItemDef.Prefix);
            }

            result.Append(mat.Name);

            // A single item reads like that item's own name: prefix, material, name and suffix.
            // Several items give the material, the pile item's name and the count, so three items
            // end in " (3)".
            if (mContainedResources.Count == 1)
            {
                if (baseItemDef.Name != null)
                {
                    result.AppendFormat(" {0}", baseItemDef.Name);
                }

                if (baseItemDef.Suffix != null)
                {
                    result.AppendFormat(" {0}", baseItemDef.Suffix);
                }
            }
            else
            {
                result.AppendFormat(" {0} ({1})", pileItemDef.Name, mContainedResources.Count, (int)pileItemDef.EffectAmount(ItemEffectType.Storage));
            }

            return result.ToString();
        }

        public override void ShowDetailsUI()
        {
            // With one item, the details shown are that item's own.
            if (mContainedResources.Count == 1)
            {
                mContainedResources[0].ShowDetailsUI();
            }
            else
            {
                base.ShowDetailsUI();
            }
        }

        public override bool AddItem(Item item)
        {
            return base.AddItem(item);
        }

        public override void RemoveItem(Item item)
        {
            base.RemoveItem(item);
            // Each removal and each finished stock job checks whether the now-empty pile can go.
            TryDeletingPile();
        }

        public override void CompleteStockJob(Job job)
        {
            base.CompleteStockJob(job);
            TryDeletingPile();
        }

        private void TryDeletingPile()
        {
            // Both conditions must hold, so an empty pile with stock jobs still open stays on the
            // map.
            if (mContainedResources.Count == 0)
            {
                if (mStockJobs.Count == 0) // waiting for item we sent out to find us
                {
                    // When the cell's designation is a Stockpile, the pile is taken off it and
                    // marked as out of a stockpile before deletion.
                    var stockpile = Cell().Designation as Stockpile;
                    if (stockpile != null)
                    {
                        stockpile.RemoveItem(this);
                        InStockpile = false;
                    }
                    GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                    GnomanEmpire.Instance.Fortress.RemoveItem(this);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position, SpriteEffects spriteEffect)
        {
            // An empty pile draws nothing.
            if (mContainedResources.Count == 0)
            {
                return;
            }

            var defs = GnomanEmpire.Instance.GameDefs;
            var map = GnomanEmpire.Instance.Map;

            var lightLevel = Cell().LightLevel;
            var color = defs.MaterialDef(MaterialID).ConvertColor(lightLevel);
            var altColor = Darken(GameLibrary.SpriteDef.NoTintColor, lightLevel);
            var screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

            var entityManager = GnomanEmpire.Instance.EntityManager;
            
            // The sprites come from the first contained item's definition, not from the pile's own
            // item ID.
            var sprites = defs.ItemDef(mContainedResources[0].ItemID).SpriteIDs;

            foreach (GameLibrary.SpriteDesc spriteDesc in sprites)
            {
                // Parts with material index 0 take the material's colour at the cell's light
                // level; other parts take the untinted colour darkened by that light.
                entityManager.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(spriteDesc.SpriteID), screenPos, spriteDesc.MaterialIndex == 0 ? color : altColor);
            }
            
        }
    }
}
