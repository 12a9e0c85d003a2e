/*
 * A container entity for a corpse or a severed limb. A live character supplies its history,
 * drawing tiles, worn equipment, harvestable items and an optional zombie; a save stream supplies
 * the same data. After loading, OnSerializationComplete turns the stored IDs into the butcher
 * shop, the character history and the equipment tiles. Each Update re-registers the entity and
 * runs a countdown while it is unclaimed and has no butcher shop. When the countdown expires, any
 * zombie rises wearing the contents, and the item is then dropped and deleted. Draw merges the
 * stored section tiles with the equipment tiles before painting them.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLibrary;

namespace Game
{
    public sealed class BodyPartItem : StorageContainer
    {
        /// <summary>
        /// Reads fields in the exact order Serialize writes them; the version checks skip or
        /// default fields that older saves never wrote.
        /// </summary>
        public BodyPartItem(BinaryReader reader, GameEntityManager entMan) 
            : base(reader, entMan)
        {
            mCharacterHistoryID = reader.ReadUInt32();
            mTerrainName = reader.ReadString();

            int count = reader.ReadInt32();
            mHarvestedItems = new List<Item>(count);
            for (int i = 0; i < count; i += 1)
            {
                Item item = new Item(reader, entMan);
                mHarvestedItems.Add(item);

                // From FINAL5 each item is followed by its history; older saves hold only the
                // item.
                if (GnomanEmpire.Instance.LoadingSaveVersion >= (int)WorldSaveVersion.FINAL5)
                    item.History = new ItemHistory(reader);
            }

            // Items from saves older than FINAL6 are still read, which advances the stream past
            // them, then discarded, so such bodies yield no harvest.
            if (GnomanEmpire.Instance.LoadingSaveVersion < (int)WorldSaveVersion.FINAL6)
                mHarvestedItems.Clear();

            // Only the ID is read here; the shop is resolved in OnSerializationComplete.
            mButcherShopID = reader.ReadUInt32();
            mButcherShop = null;

            mCountdown = reader.ReadSingle();

            count = reader.ReadInt32();
            mCharacterSections = new List<BodySectionTiles>(count);
            for (int i = 0; i < count; i += 1)
                mCharacterSections.Add(new BodySectionTiles(reader));

            mAlphaLevelOccluded = reader.ReadSingle();
            // Saves before FINAL7 stored no facing, so the body draws unflipped.
            if (GnomanEmpire.Instance.LoadingSaveVersion < (int)WorldSaveVersion.FINAL7)
                mSpriteEffects = SpriteEffects.None;
            else
                mSpriteEffects = (SpriteEffects)reader.ReadInt32();
            mBloodOffset = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            
            mItemOrSectionTiles = new List<BodyPartEquipmentTile>();
            
            if (GnomanEmpire.Instance.LoadingSaveVersion >= (int)WorldSaveVersion.FINAL8)
            {
                count = reader.ReadInt32();
                for (int i = 0; i < count; i += 1)
                    mItemOrSectionTiles.Add(new BodyPartEquipmentTile(reader, mCharacterSections));
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion < (int)WorldSaveVersion.FINAL9)
                mZombie = null;
            else
            {
                // A boolean flag comes before the optional zombie and its history; Serialize
                // writes false when there is none.
                if (reader.ReadBoolean())
                {
                    mZombie = new Zombie(reader, entMan);
                    mZombie.History = new CharacterHistory(reader);
                }
            }

        }

        /// <summary>
        /// The corpse of a character (no section) or a limb it lost (the section and everything
        /// hanging from it). It keeps the character's history, the tiles it was drawn with and the
        /// items it wore; a corpse carrying the zombie virus rises as a zombie when its countdown
        /// runs out.
        /// </summary>
        public BodyPartItem(Vector3 position, Character character, BodySection section, string itemID)
            : base(position, itemID, (section ?? character.Body.BodySections[0]).MaterialID)
        {
            mCharacterHistory = character.History;
            mCharacterHistoryID = mCharacterHistory.CharacterID;
            // A whole corpse takes its name from the item definition; a limb takes the name of its
            // section.
            mTerrainName = section == null ? GnomanEmpire.Instance.GameDefs.ItemDef(itemID).Name : section.Name;
            mHarvestedItems = GenerateItemList(character, section);
            mButcherShop = null;
            mCountdown = kCountdown;

            // Tiles are taken before the items are unequipped, while the sections still hold them.
            mCharacterSections = new List<BodySectionTiles>();
            mItemOrSectionTiles = new List<BodyPartEquipmentTile>();
            if (section == null)
            {
                // For a whole corpse, every section's tiles are copied and the root section adds
                // its equipment tiles. For a limb, the section appends its own tiles.
                mCharacterSections = character.Body.GetTiles();
                character.Body.BodySections[0].GetCorpseTiles(ref mItemOrSectionTiles);
            }
            else
                section.GetTiles(ref mCharacterSections, true);
            mAlphaLevelOccluded = 0f;
            mSpriteEffects = character.Facing;
            mBloodOffset = Vector2.Zero;

            // Unequipped items become contents; RemoveItem and DropAllItems later match them
            // against mItemOrSectionTiles.
            foreach (Item item in section == null ? character.Body.UnequipAllAttached() : section.UnequipAllAttached())
                AddItem(item);

            // Only whole corpses can carry a zombie. It is created now but spawned only when the
            // countdown runs out.
            if (section == null && character.Body.StatusEffects.ContainsKey(HealthStatusAilment.ZombieVirus))
                mZombie = GnomanEmpire.Instance.World.AIDirector.SpawnZombie(character);
        }

        public CharacterHistory CharacterHistory { get { return mCharacterHistory; } }
        public List<Item> HarvestedItems { get { return mHarvestedItems; } }

        public ButcherShop ButcherShop { get { return mButcherShop; } set { mButcherShop = value; } }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            var hm = GnomanEmpire.Instance.Fortress.HistoryManager;
            // The as-cast leaves null for an ID that is not a butcher shop, which keeps the
            // countdown running.
            mButcherShop = entMan.Entity(mButcherShopID) as ButcherShop;

            mCharacterHistory = hm.History(mCharacterHistoryID);

            foreach (BodyPartEquipmentTile tile in mItemOrSectionTiles)
                tile.OnSerializationComplete();

            // Drops tiles whose item did not resolve after loading. The index advances only when
            // nothing was removed, so no entry is skipped.
            for (int i = 0; i < mItemOrSectionTiles.Count; )
            {
                if (mItemOrSectionTiles[i].EquippedItem == null)
                    mItemOrSectionTiles.RemoveAt(i);
                else
                    i += 1;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Writes the resolved history's ID, which the reading constructor loads into
            // mCharacterHistoryID.
            writer.Write(mCharacterHistory.CharacterID);

            writer.Write(mTerrainName);
            writer.Write(mHarvestedItems.Count);
            foreach (Item item in mHarvestedItems)
            {
                item.Serialize(writer);
                // Every item's history is written, matching what a FINAL5-or-later reader expects.
                item.History.Serialize(writer);
            }
            if (mButcherShop == null)
                writer.Write(GameEntity.INVALID);
            else
                writer.Write(mButcherShop.ID);
            writer.Write(mCountdown);
            writer.Write(mCharacterSections.Count);
            foreach (BodySectionTiles bst in mCharacterSections)
                bst.Serialize(writer);
            writer.Write(mAlphaLevelOccluded);
            writer.Write((int)mSpriteEffects);
            writer.Write(mBloodOffset.X);
            writer.Write(mBloodOffset.Y);
            writer.Write(mItemOrSectionTiles.Count);
            foreach (BodyPartEquipmentTile tile in mItemOrSectionTiles)
                tile.Serialize(writer, mCharacterSections);
            if (mZombie == null)
                writer.Write(false);
            else
            {
                writer.Write(true);
                mZombie.Serialize(writer);
                mZombie.History.Serialize(writer);
            }
        }

        public override int TypeID()
        {
            return (int)GameEntityType.BodyPartItem;
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            // Registers the entity for updates; Update re-adds it every tick after that.
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
        }

        public override string Name()
        {
            StringBuilder sb = new StringBuilder(mCharacterHistory.Name());
            // A unique name is separated from the formatted suffix by a space; otherwise the two
            // are joined directly.
            if (mCharacterHistory.HasUniqueName())
                sb.Append(' ');
            sb.AppendFormat(Localization.Get("BodyPartItemName"), mTerrainName);
            return sb.ToString();
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewBodyPartUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        public override bool CanContain(Item item)
        {
            // Accepts any item, so equipment from every section can be stored.
            return true;
        }

        public override void RemoveItem(Item item)
        {
            base.RemoveItem(item);
            // With no tile list there is nothing to unlink.
            if (mItemOrSectionTiles == null)
                return;
            foreach (BodyPartEquipmentTile bpet in mItemOrSectionTiles)
            {
                // The matching tile is removed and its section stops drawing decorations, so the
                // item vanishes from the body. The break ends the foreach right after the list
                // changes.
                if (bpet.EquippedItem == item)
                {
                    if (bpet.SectionTile != null)
                        bpet.SectionTile.DrawDecorations = false;
                    mItemOrSectionTiles.Remove(bpet);
                    break;
                }
            }
        }

        public override void DropAllItems()
        {
            if (mItemOrSectionTiles != null)
            {
                // Unlinks the tile of every contained item, as RemoveItem does, before the base
                // class drops them.
                foreach (Item item in mContainedResources)
                {
                    foreach (BodyPartEquipmentTile bpet in mItemOrSectionTiles)
                    {
                        if (bpet.EquippedItem == item)
                        {
                            if (bpet.SectionTile != null)
                                bpet.SectionTile.DrawDecorations = false;
                            mItemOrSectionTiles.Remove(bpet);
                            break;
                        }
                    }
                }
            }
            base.DropAllItems();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position, SpriteEffects spriteEffect)
        {
            Vector2 screenPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position) + mBloodOffset;
            float lightLevel = Cell().LightLevel;

            // Works on a copy, so the equipment tiles that GetTile adds do not change the stored
            // sections.
            List<BodySectionTiles> sectionTiles = new List<BodySectionTiles>();
            foreach (BodySectionTiles bodySection in mCharacterSections)
                sectionTiles.Add(bodySection);

            if (mItemOrSectionTiles != null)
            {
                foreach (BodyPartEquipmentTile itemOrSectionTiles in mItemOrSectionTiles)
                {
                    itemOrSectionTiles.GetTile(ref sectionTiles);
                }
            }

            // Draws in descending DrawOrder, so tiles with lower values are painted last and end
            // on top.
            foreach (BodySectionTiles bodyPiece in sectionTiles.OrderByDescending(tile => tile.DrawOrder))
                bodyPiece.Draw(spriteBatch, screenPosition, lightLevel, mSpriteEffects, mAlphaLevelOccluded);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Re-adds itself each tick to stay in the update list.
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);

            // The countdown pauses while the body is claimed or assigned to a butcher shop.
            // Starting from kCountdown, an untouched body expires after one full day.
            if (!Claimed && mButcherShop == null)
                mCountdown -= dt;

            if (mCountdown < 0f)
            {
                if (mZombie != null)
                {
                    // The body and mind are bound to the zombie before it is spawned.
                    mZombie.Body.SetCharacter(mZombie);
                    mZombie.Mind.SetCharacter(mZombie);

                    // Iterates a copy so changes to ContainedResources made while equipping cannot
                    // break the loop.
                    List<Item> petEquipment = new List<Item>(ContainedResources);
                    foreach (Item item in petEquipment)
                        mZombie.EquipItem(item);

                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(mZombie);
                    mZombie.MoveTo(this.Position, true);

                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(String.Format(Localization.Get("ItSHunger"), mCharacterHistory.Name()), this.Position, true);
                }
                // Drops whatever is still contained, then removes the body from the fortress and
                // deletes the entity.
                DropAllItems();
                GnomanEmpire.Instance.Fortress.RemoveItem(this);
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }
        }

        /// <summary>
        /// For a limb, harvests the section's own part plus each unsevered section it connects to.
        /// For a corpse, harvests every unsevered section. For example, a corpse missing one arm
        /// yields items from all sections except that arm.
        /// </summary>
        private List<Item> GenerateItemList(Character charObject, BodySection section)
        {
            List<Item> itemList = new List<Item>();
            List<BodySection> sectionList = null;
            
            if (section != null)
            {
                section.BodyPart.HarvestItems(ref itemList);
                sectionList = section.ConnectsTo;
            }
            else
                sectionList = charObject.Body.BodySections;

            foreach (BodySection bodySection in sectionList)
            {
                if (!bodySection.Status.HasFlag(BodySectionStatus.Severed))
                    bodySection.BodyPart.HarvestItems(ref itemList);
            }
            return itemList;
        }

        public int HarvestableItemsCount()
        {
            return mHarvestedItems.Count;
        }

        private uint mCharacterHistoryID;
        private CharacterHistory mCharacterHistory;
        
        private string mTerrainName;
        private List<Item> mHarvestedItems;
        private ButcherShop mButcherShop;
        private uint mButcherShopID;
        
        /// <summary>
        /// Time left before the body expires, reduced by dt in Update.
        /// </summary>
        private float mCountdown;
        /// <summary>A body lies one full day before it is removed (or rises).</summary>
        private const float kCountdown = Region.FullDayLength;

        private List<BodySectionTiles> mCharacterSections;
        private float mAlphaLevelOccluded;
        private SpriteEffects mSpriteEffects;
        private Vector2 mBloodOffset;
        
        private List<BodyPartEquipmentTile> mItemOrSectionTiles;
        private Zombie mZombie;
    }
}
