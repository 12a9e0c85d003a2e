/*
 * Defines crafting jobs for workshops, their saved data, and an automaton-rebuild variant and a
 * smelting-data variant. CraftItemJobData names a workshop entity and a recipe, and saves the
 * recipe as its index in the workshop's recipe list, or as a sentinel followed by the full recipe
 * when it is not in that list. CraftItemJob reads that data when a character finishes the work. It
 * consumes the claimed components, rolls quality, and spawns the results as plain items, a
 * resource pile or an automaton. It then rewards the crafter and tells the workshop the job is
 * done. Loading reads fields back in the same order that Serialize writes them, and each subclass
 * appends its own fields after the base fields.
 */
namespace Game
{
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Job payload linking a workshop entity ID to the recipe being made there.
    /// </summary>
    public class CraftItemJobData : JobData
    {
        private uint mWorkshopID;
        private CraftableItem mCraftableItem;

        public CraftItemJobData(uint workshopID, CraftableItem craftableItem)
        {
            this.mWorkshopID = workshopID;
            this.mCraftableItem = craftableItem;
        }

        /// <summary>
        /// Reading needs the workshop entity to be loaded already, because the stored index is
        /// resolved against that workshop's definition.
        /// </summary>
        public CraftItemJobData(BinaryReader reader)
        {
            this.mWorkshopID = reader.ReadUInt32();
            int value = reader.ReadInt32();
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(this.mWorkshopID) as Workshop;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            WorkshopDef def = gameDefs.WorkshopDef(workshop.WorkshopID);
            // Saves older than version 75 stored Blacksmith indexes before two recipes were
            // inserted at position 4, so an old index of 4 becomes 6 before the general
            // conversion.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 75)
            {
                if (workshop.WorkshopID == "Blacksmith" && value >= 4)
                {
                    value += 2;
                }
            }
            value = WorkshopJob.ConvertRecipeIndex(workshop.WorkshopID, value);
            // An index inside the recipe list selects a defined recipe. The sentinel instead means
            // a full recipe follows in the stream. Any other value leaves mCraftableItem null.
            if (value >= 0 && value < def.CraftableItems.Length)
            {
                this.mCraftableItem = def.CraftableItems[value];
            }
            else if (value == 0x18)
            {
                // Each branch picks the reader matching the recipe layout of the save version
                // being loaded. Only the last branch handles the current layout.
                if (GnomanEmpire.Instance.LoadingSaveVersion < 0x49)
                {
                    this.mCraftableItem = CraftableItem.Construct_Pre74(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 0x4c)
                {
                    this.mCraftableItem = CraftableItem.Construct_Pre75(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 0x50)
                {
                    this.mCraftableItem = CraftableItem.Construct_Pre79(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 0x52)
                {
                    this.mCraftableItem = CraftableItem.Construct_Pre81(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 0x54)
                {
                    this.mCraftableItem = CraftableItem.Construct_Pre83(reader);
                }
                else
                {
                    this.mCraftableItem = CraftableItem.Construct(reader);
                }
            }
        }

        public uint WorkshopID =>
            this.mWorkshopID;

        public CraftableItem CraftableItem =>
            this.mCraftableItem;

        /// <summary>
        /// Mirrors the reader: first the workshop ID, then either the recipe's position in the
        /// workshop definition or the sentinel plus the serialized recipe.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(this.mWorkshopID);
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(this.mWorkshopID) as Workshop;
            bool recipeWritten = false;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            WorkshopDef def = gameDefs.WorkshopDef(workshop.WorkshopID);
            for (int i = 0; i < def.CraftableItems.Length; i++)
            {
                // Matching uses ==, so a recipe equal to a list entry under that operator is
                // stored by index and is not written out in full.
                if (def.CraftableItems[i] == this.CraftableItem)
                {
                    writer.Write(i);
                    recipeWritten = true;
                    break;
                }
            }
            if (!recipeWritten)
            {
                writer.Write(0x18);
                this.CraftableItem.Serialize(writer);
            }
        }
    }

    /// <summary>
    /// Crafting job whose components are gathered at mComponentPosition and whose output appears at
    /// the workshop.
    /// </summary>
    public class CraftItemJob : Job
    {
        protected Vector3 mComponentPosition;

        public CraftItemJob(Vector3 position, Vector3 componentPosition, float difficulty, string skillID, int requiredSkill, CraftItemJobData data) : base(JobType.CraftItem, position, true, difficulty, requiredSkill, data, false)
        {
            base.mSkillUsed = skillID;
            this.mComponentPosition = componentPosition;
            // Only the first attribute of the recipe is recorded as the job's attribute, so
            // AttributeUsed must have at least one entry.
            base.mAttributeUsed = data.CraftableItem.AttributeUsed[0];
        }

        public CraftItemJob(BinaryReader reader) : base(reader)
        {
            base.mData = new CraftItemJobData(reader);
            // The component position is stored as whole numbers, matching the int casts in
            // Serialize, so any fractional part is lost on save.
            float x = reader.ReadInt32();
            float y = reader.ReadInt32();
            float z = reader.ReadInt32();
            this.mComponentPosition = new Vector3((float) x, (float) y, (float) z);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            base.mData.Serialize(writer);
            writer.Write((int) this.mComponentPosition.X);
            writer.Write((int) this.mComponentPosition.Y);
            writer.Write((int) this.mComponentPosition.Z);
        }

        private CraftItemJobData CraftData()
        {
            return (base.Data as CraftItemJobData);
        }

        /// <summary>
        /// Does nothing beyond the base completion unless the workshop still exists and every
        /// component has been gathered.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);
            CraftItemJobData data = this.CraftData();
            if (data == null)
            {
                Console.WriteLine("ERROR: CraftItemJob ws NULL");
            }
            else
            {
                GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
                MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.ComponentPosition);
                Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;
                if ((workshop != null) && this.AreComponentsGathered())
                {
                    List<Item>.Enumerator enumerator;
                    // A recipe with a conversion material builds its output from that material, so
                    // the inputs are destroyed. Otherwise they are only taken off the map and out
                    // of the fortress, because they are passed into the new item.
                    bool hasConversionMaterial = data.CraftableItem.ConversionMaterial != "Any";
                    Fortress fortress = GnomanEmpire.Instance.Fortress;
                    using (enumerator = base.ClaimedComponents.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Item current = enumerator.Current;
                            cell.RemoveObject(current);
                            fortress.RemoveItem(current);
                            if (hasConversionMaterial)
                            {
                                current.Destroy();
                            }
                        }
                    }
                    GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                    ItemDef def = gameDefs.ItemDef(data.CraftableItem.ItemID);
                    // The claimed components are copied into a list, and each item or storage
                    // container built below receives that list.
                    List<Item> components = new List<Item>(base.ClaimedComponents);
                    bool convertsToPile = gameDefs.ItemSettings.ConvertsToResourcePile(data.CraftableItem.ItemID);
                    ResourcePile pile = null;
                    // One item is created per unit of recipe Quantity, and each gets its own
                    // quality roll.
                    for (int i = 0; i < data.CraftableItem.Quantity; i++)
                    {
                        Item craftedItem;
                        if (def.HasEffect(ItemEffectType.Storage))
                        {
                            craftedItem = new StorageContainer(workshop.NewItemPos(), data.CraftableItem.ItemID, components);
                            craftedItem.CrafterHistory = character.History;
                        }
                        else
                        {
                            if (data.CraftableItem.ConversionMaterial != "Any")
                            {
                                craftedItem = new Item(workshop.NewItemPos(), data.CraftableItem.ItemID, data.CraftableItem.ConversionMaterial);
                            }
                            else
                            {
                                craftedItem = new Item(workshop.NewItemPos(), data.CraftableItem.ItemID, components);
                                craftedItem.CrafterHistory = character.History;
                            }
                        }
                        if (def.HasQuality)
                        {
                            // Quality centres on 7 times the skill modifier divided by difficulty.
                            // For example, modifier 1 and difficulty 1 give mean 7 and spread
                            // max(6, 2) / 2.3265, about 2.58. The roll is then clamped to whole
                            // levels 1 to 9.
                            float mean = 7f * character.SkillModifier(base.mSkillUsed) / base.mDifficulty;
                            double roll = GnomanEmpire.MappedNormalDistribution(3.0, 10.0, mean, Math.Max(mean - 1f, 9f - mean) / 2.3265f);
                            int quality = (int) MathHelper.Clamp((float) roll, (float) 1f, (float) 9f);
                            craftedItem.Quality = (ItemQuality) quality;
                            if (craftedItem.Quality == ItemQuality.Superior)
                            {
                                GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format("{0} has crafted a {1} {2}!", character.Name(), ItemDef.CraftedText(craftedItem.Quality), craftedItem.GenericName()), true);
                            }
                            // The crafter's happiness changes by the value modifier of every
                            // quality result, not just the notified one.
                            character.Mind.AdjustHappiness(ItemDef.ValueModifier(craftedItem.Quality));
                        }
                        // Pile-bound items are registered and then lifted off their cell. The
                        // first one seeds a single ResourcePile, and each later one in this loop
                        // is added to that pile.
                        if (convertsToPile)
                        {
                            entityManager.SpawnEntityImmediate(craftedItem);
                            GnomanEmpire.Instance.Fortress.AddItem(craftedItem);
                            craftedItem.Cell().RemoveObject(craftedItem);
                            if (pile == null)
                            {
                                pile = new ResourcePile(craftedItem.Position, craftedItem);
                                entityManager.SpawnEntityImmediate(pile);
                                GnomanEmpire.Instance.Fortress.AddItem(pile);
                            }
                            else
                            {
                                pile.AddItem(craftedItem);
                            }
                        }
                        else if (data.CraftableItem.ItemID == GnomanEmpire.Instance.GameDefs.AutomatonSettings.AutomatonItemID)
                        {
                            entityManager.SpawnEntityImmediate(craftedItem);
                            GnomanEmpire.Instance.Fortress.AddItem(craftedItem);
                            craftedItem.Cell().RemoveObject(craftedItem);
                            GnomanEmpire.Instance.World.AIDirector.PlayerFaction.SpawnAutomaton(workshop.NewItemPos(), craftedItem);
                        }
                        else
                        {
                            GnomanEmpire.Instance.Fortress.CreateItem(craftedItem);
                        }
                    }
                    // Every listed attribute and the skill gain 0.7 times difficulty, for example
                    // 1.4 each at difficulty 2.
                    foreach (CharacterAttributeType type in data.CraftableItem.AttributeUsed)
                    {
                        character.IncreaseAttribute(type, 0.7f * base.mDifficulty);
                    }
                    character.IncreaseSkill(base.mSkillUsed, 0.7f * base.mDifficulty);
                    workshop.JobComplete(this);
                }
            }
        }

        /// <summary>
        /// A missing payload counts as suspended. A cluttered workshop also suspends the job, and
        /// otherwise the base rules decide.
        /// </summary>
        public override bool IsSuspended()
        {
            CraftItemJobData data = this.CraftData();
            if (data == null)
            {
                return true;
            }
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;
            return (((workshop == null) || !workshop.IsCluttered()) ? base.IsSuspended() : true);
        }

        /// <summary>
        /// Work time is scaled by the workshop's efficiency, so an efficiency of 1.5 turns a 0.1
        /// step into 0.15. With no workshop, the raw time is used. With no payload, it returns true
        /// without calling the base.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            CraftItemJobData data = this.CraftData();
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
            return base.Progress(character, dt * workshop.Efficiency());
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
        }

        public override Vector3 ComponentPosition =>
            this.mComponentPosition;
    }

    /// <summary>
    /// Variant of the crafting job that reuses an existing automaton core instead of a newly
    /// gathered one.
    /// </summary>
    public sealed class RebuildAutomatonJob : CraftItemJob
    {
        private AutomatonCore mAutomatonCore;

        public RebuildAutomatonJob(Vector3 position, Vector3 componentPosition, AutomatonCore core, float difficulty, string skillID, int requiredSkill, CraftItemJobData data) : base(position, componentPosition, difficulty, skillID, requiredSkill, data)
        {
            this.mAutomatonCore = core;
            // The base constructor always tags the job as CraftItem, so the type is overwritten
            // here afterwards.
            this.mType = JobType.RebuildAutomaton;
        }

        public RebuildAutomatonJob(BinaryReader reader) : base(reader)
        {
            // The core ID follows all the base fields, matching the order in Serialize. The cast
            // yields null if that entity is not an AutomatonCore.
            this.mAutomatonCore = GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as AutomatonCore;
        }

        /// <summary>
        /// After the base claim, the core is claimed for the same character and inserted into the
        /// claimed list at the position where the automaton recipe expects its core.
        /// </summary>
        protected override void ClaimAllComponents()
        {
            base.ClaimAllComponents();
            this.mAutomatonCore.Claim(base.ClaimedBy);
            AutomatonSettings automatonSettings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;
            GolemSettings golemSettings = GnomanEmpire.Instance.GameDefs.GolemSettings;
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.mPosition);
            Workshop embeddedWall = cell.EmbeddedWall as Workshop;
            if (embeddedWall != null)
            {
                WorkshopDef def = GnomanEmpire.Instance.GameDefs.WorkshopDef(embeddedWall.WorkshopID);
                foreach (CraftableItem item in def.CraftableItems)
                {
                    if (item.ItemID == automatonSettings.AutomatonItemID)
                    {
                        uint index = 0;
                        // The insertion index counts each earlier component once per unit of
                        // quantity. With components [part x2, core x1], the core goes in at index
                        // 2.
                        foreach (ItemComponent component in item.Components)
                        {
                            if (component.ItemID == golemSettings.CoreItemID)
                            {
                                this.mClaimedComponents.Insert((int) index, this.mAutomatonCore);
                                return;
                            }
                            index += component.Quantity;
                        }
                        // Only the first recipe producing the automaton item is examined. If it
                        // lists no core component, nothing is inserted.
                        return;
                    }
                }
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(this.mAutomatonCore.ID);
        }
    }

    /// <summary>
    /// Crafting payload for smelting that also holds a quality level and a flag named
    /// AtMostQuality.
    /// </summary>
    public sealed class SmeltItemJobData : CraftItemJobData
    {
        private ItemQuality mQuality;
        private bool mAtMostQuality;

        public SmeltItemJobData(uint workshopID, CraftableItem craftableItem, ItemQuality quality, bool atMostQuality) : base(workshopID, craftableItem)
        {
            this.mQuality = quality;
            this.mAtMostQuality = atMostQuality;
        }

        /// <summary>
        /// Quality is stored as a uint and the flag as a bool, both after the base crafting data,
        /// so reading and writing must keep that order.
        /// </summary>
        public SmeltItemJobData(BinaryReader reader) : base(reader)
        {
            this.mQuality = (ItemQuality) reader.ReadUInt32();
            this.mAtMostQuality = reader.ReadBoolean();
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write((uint) this.mQuality);
            writer.Write(this.mAtMostQuality);
        }

        public ItemQuality Quality =>
            this.mQuality;

        public bool AtMostQuality =>
            this.mAtMostQuality;
    }
}
