/*
 * Ties an equipped item to an optional body-section tile and a left/right flag, saves that link,
 * and turns the item into sprite tiles for drawing. When loading, the constructor reads only the
 * item's ID and a section index into the caller's list. OnSerializationComplete then looks the
 * item up in the entity manager, so EquippedItem stays null until that call.
 */
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using System;

namespace Game
{
    public sealed class BodyPartEquipmentTile
    {
        private Item mItem;
        private BodySectionTiles mSectionTile;
        private bool mLeft;

        private uint mItemID;

        public BodyPartEquipmentTile(Item item, BodySectionTiles sectionTile = null, bool left = false)
        {
            mItem = item;
            mSectionTile = sectionTile;
            mLeft = left;
        }

        public BodyPartEquipmentTile(BinaryReader reader, List<BodySectionTiles> sectionTiles)
        {
            mItemID = reader.ReadUInt32();

            // A value of -1 marks no section; any other value indexes the same list order that
            // Serialize used. A section used for equipment stops drawing its decorations.
            int sectionIndex = reader.ReadInt32();
            if (sectionIndex == -1)
            {
                mSectionTile = null;
            }
            else
            {
                mSectionTile = sectionTiles[sectionIndex];
                mSectionTile.DrawDecorations = false;
            }

            mLeft = reader.ReadBoolean();
        }

        public Item EquippedItem
        {
            get { return mItem; }
        }

        public BodySectionTiles SectionTile
        {
            get { return mSectionTile; }
        }

        public void Serialize(BinaryWriter writer, List<BodySectionTiles> sectionTiles)
        {
            // Writes in the order the reader constructor reads: item ID, section index, then side
            // flag.
            writer.Write(mItem.ID);

            if (mSectionTile == null)
            {
                writer.Write(-1);
            }
            else
            {
                writer.Write(sectionTiles.IndexOf(mSectionTile));
            }

            writer.Write(mLeft);
        }

        public void OnSerializationComplete()
        {
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            mItem = entMan.Entity(mItemID) as Item;
        }

        public void GetTile(ref List<BodySectionTiles> tiles)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;

            ItemDef itemDef = defs.ItemDef(mItem.ItemID);
            // Items without an equipped sprite add no tiles.
            if (itemDef.EquippedSpriteID != "")
            {
                MaterialProperty matProp = defs.MaterialDef(mItem.MaterialID);
                // The material colour's components are truncated to integers for the tile tint.
                Color tileColor = new Color((int)matProp.Color.X, (int)matProp.Color.Y, (int)matProp.Color.Z, (int)matProp.Color.W);

                BodySectionTiles tile = new BodySectionTiles(itemDef.EquippedSpriteID, tileColor, mLeft);
                // Without a section, the main tile gets draw order 0 and its detail tile gets 1;
                // with a section, both copy the section's draw order and offset.
                if (mSectionTile == null)
                {
                    tile.DrawOrder = 0;
                }
                else
                {
                    tile.DrawOrder = mSectionTile.DrawOrder;
                    tile.Offset = mSectionTile.Offset;
                }

                tiles.Add(tile);

                if (itemDef.EquippedDetailSpriteID != "")
                {
                    // The detail layer is drawn untinted.
                    BodySectionTiles detailTile = new BodySectionTiles(itemDef.EquippedDetailSpriteID, SpriteDef.NoTintColor, mLeft);
                    if (mSectionTile == null)
                    {
                        detailTile.DrawOrder = 1;
                    }
                    else
                    {
                        detailTile.DrawOrder = mSectionTile.DrawOrder;
                        detailTile.Offset = mSectionTile.Offset;
                    }

                    tiles.Add(detailTile);
                }
            }
        }
    }
}
