/*
 * Runs a smelting job at a Smelter and shares its save layout, time scaling and clutter suspension
 * with ProspectJob. ClaimAllComponents picks the first required component by quality and the rest
 * at Average quality, all or nothing. When the job completes, the claimed components are
 * destroyed, and the first one decides the output. Worn equipment with a smelt definition yields a
 * random number of SmeltIntoItemID items based on its SmeltAmount. Any other item is searched
 * recursively through its crafting history for nested smelt items, and only a random share of them
 * is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class SmeltItemJob : Job
    {
        protected Vector3 mComponentPosition;

        public SmeltItemJob(
            Vector3 position,
            Vector3 componentPosition,
            float difficulty,
            string skillID,
            int requiredSkill,
            SmeltItemJobData data) :
            base(
                JobType.SmeltItem,
                position,
                false,
                difficulty,
                requiredSkill,
                data,
                true)
        {
            mSkillUsed = skillID;
            mComponentPosition = componentPosition;
            mAttributeUsed = data.CraftableItem.AttributeUsed[0];
        }

        public SmeltItemJob(BinaryReader reader) :
            base(reader)
        {
            // Reads must match Serialize: base state, then the smelt data, then three int
            // coordinates.
            mData = new SmeltItemJobData(reader);
            mComponentPosition = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public override Vector3 ComponentPosition
        {
            get { return mComponentPosition; }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
            writer.Write((int)mComponentPosition.X);
            writer.Write((int)mComponentPosition.Y);
            writer.Write((int)mComponentPosition.Z);
        }

        public override bool Progress(Character character, float dt)
        {
            CraftItemJobData data = CraftData;

            if (data == null)
            {
                return true;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;

            if (workshop == null)
            {
                return base.Progress(character, dt);
            }

            // For example, an efficiency of 1.5 turns a dt of 0.2 into 0.3 of progress.
            return base.Progress(character, dt * workshop.Efficiency());
        }

        public override bool IsSuspended()
        {
            CraftItemJobData data = CraftData;

            if (data == null)
            {
                return false;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;

            if (workshop != null &&
                workshop.IsCluttered())
            {
                return true;
            }

            return base.IsSuspended();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
        }

        /// <summary>
        /// Nothing is claimed until a character has claimed the job, because items are searched
        /// near that character's position.
        /// </summary>
        protected override void ClaimAllComponents()
        {
            if (mClaimedBy == null)
            {
                return;
            }

            for (int i = 0; i < mRequiredComponents.Count; ++i)
            {
                JobComponent component = mRequiredComponents[i];
                Item item = null;

                if (i == 0)
                {
                    // Searches each quality from Poor up to the requested one and stops at the
                    // first quality with any match. The lowest acceptable quality is therefore
                    // used first, and the closest item within it. This relies on the ItemQuality
                    // values from Poor upward being in that order.
                    if (CraftData.AtMostQuality)
                    {
                        for (ItemQuality q = ItemQuality.Poor; q <= CraftData.Quality; ++q)
                        {
                            item = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(
                                mClaimedBy.Position,
                                component.ItemID,
                                component.MaterialID,
                                q,
                                true,
                                true,
                                true);

                            if (item != null)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        item = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(
                            mClaimedBy.Position,
                            component.ItemID,
                            component.MaterialID,
                            CraftData.Quality,
                            true,
                            true,
                            true);
                    }
                }
                else
                {
                    // Every component after the first is searched at Average quality, whatever
                    // quality the job asks for.
                    item = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(
                        mClaimedBy.Position,
                        component.ItemID,
                        component.MaterialID,
                        ItemQuality.Average,
                        true,
                        true,
                        true);
                }

                if (item != null)
                {
                    item.Claim(mClaimedBy);
                    mClaimedComponents.Add(item);
                }
                else
                {
                    // If any component cannot be found, all claims made so far are released and
                    // the search stops, so the job never holds a partial set.
                    ClearClaimedComponents();
                    break;
                }
            }
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            CraftItemJobData data = CraftData;

            if (data == null)
            {
                Console.WriteLine("Job has no crafting requirements");
                return;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(ComponentPosition);

            Smelter w = entityManager.Entity(data.WorkshopID) as Smelter;

            // Output is only made when the workshop is a Smelter and all components have been
            // gathered.
            if (w != null && AreComponentsGathered())
            {
                Fortress f = GnomanEmpire.Instance.Fortress;
                // Each claimed component is taken off the cell, out of the fortress stock, and
                // destroyed. It is still read from ClaimedComponents below.
                for (int i = 0; i < ClaimedComponents.Count; ++i)
                {
                    Item component = ClaimedComponents[i];
                    cell.RemoveObject(component);
                    f.RemoveItem(component);
                    component.Destroy();
                }

                GameDefs defs = GnomanEmpire.Instance.GameDefs;

                defs.ItemDef(data.CraftableItem.ItemID);

                // The first claimed component is the item being smelted and chooses which branch
                // runs.
                Item smelt = ClaimedComponents[0];
                WornEquipmentDef wep = GnomanEmpire.Instance.GameDefs.ItemSettings.GetWornEquipmentDef(smelt.ItemID);

                if (wep != null)
                {
                    uint smeltAmount = wep.SmeltAmount;
                    Vector3 position = w.NewItemPos();
                    string material = smelt.MaterialID;

                    Random rand = GnomanEmpire.Instance.Rand;
                    float mean = smeltAmount / 10.0f;
                    // With mean = SmeltAmount / 10 and an exclusive upper bound, a SmeltAmount of
                    // 50 gives Next(4, 7), so 4 to 6 items. A SmeltAmount of 35 gives Next(3, 5),
                    // and 0 gives Next(0, 1), which is always 0.
                    int rn = rand.Next((int)mean - (int)(mean * 0.2f), (int)(mean + 0.5f) + (int)(mean * 0.2f) + 1);
                    for (int i = 0; i < rn; ++i)
                    {
                        f.CreateItem(new Item(position, wep.SmeltIntoItemID, material));
                    }
                    smelt.Destroy();
                }
                else
                {
                    List<Item> components = new List<Item>();
                    // Fills components with every nested smelt item found in the item's history.
                    // The containers around them are destroyed along the way.
                    CollectWaterFromJars(smelt, ref components);

                    Vector3 position = w.NewItemPos();

                    Random rand = GnomanEmpire.Instance.Rand;
                    float mean = components.Count / 10.0f;
                    // The same formula is applied to the number of items found. With 20 items rn
                    // is always 2, and with 4 or fewer it is 0, so nothing is kept.
                    int rn = rand.Next((int)mean - (int)(mean * 0.2f), (int)(mean + 0.5f) + (int)(mean * 0.2f) + 1);

                    for (int i = 0; i < components.Count; ++i)
                    {
                        // The first rn items are moved to the output position and returned to the
                        // fortress stock. All the others are destroyed.
                        if (i < rn)
                        {
                            components[i].MoveTo(position, true);
                            f.AddItem(components[i]);
                        }
                        else
                        {
                            components[i].Destroy();
                        }
                    }
                }

                foreach (CharacterAttributeType ctype in data.CraftableItem.AttributeUsed)
                {
                    character.IncreaseAttribute(ctype, 10.0f * mDifficulty);
                }

                // Unlike ProspectJob, skill gains here go through the base IncreaseSkills and not
                // a fixed 10 × difficulty.
                IncreaseSkills(character);

                w.JobComplete(this);
            }
        }

        /// <summary>
        /// Depth-first search of the crafting history. It returns true as soon as the item itself
        /// or any descendant has the configured smelt item ID.
        /// </summary>
        private bool ContainsSmeltedItem(Item root)
        {
            String item_id = GnomanEmpire.Instance.GameDefs.WorkshopSettings.SmeltItemID;

            if(root.ItemID == item_id)
            {
                return true;
            }

            foreach(Item component in root.History.Components)
            {
                if(ContainsSmeltedItem(component))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only on subtrees that contain a smelt item. Matching direct children are collected,
        /// and every other child is searched in turn, which destroys that child if it holds a
        /// match. A child holding no match is left untouched. Matching children are unlinked only
        /// after the loop, because removing them while enumerating History.Components would break
        /// the foreach. The root is then destroyed. A root that itself matches is destroyed, not
        /// collected.
        /// </summary>
        private void CollectWaterFromJars(Item root, ref List<Item> components)
        {
            String item_id = GnomanEmpire.Instance.GameDefs.WorkshopSettings.SmeltItemID;

            if (ContainsSmeltedItem(root))
            {
                List<Item> matching_items = new List<Item>();

                foreach (Item component in root.History.Components)
                {
                    if (component.ItemID == item_id)
                    {
                        matching_items.Add(component);
                        components.Add(component);
                    }
                    else
                    {
                        CollectWaterFromJars(component, ref components);
                    }
                }

                foreach (Item component in matching_items)
                {
                    component.Parent = null;
                    root.History.Components.Remove(component);
                }

                root.Destroy();
            }
        }

        /// <summary>
        /// Accessor for the job specific data field, cast to the correct type.
        /// </summary>
        private SmeltItemJobData CraftData
        {
            // Null when the data is not a SmeltItemJobData. Progress, IsSuspended and Complete
            // check for that, but ClaimAllComponents does not.
            get { return Data as SmeltItemJobData; }
        }
    }
}
