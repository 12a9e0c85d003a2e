/*
 * Represents a built trough that holds food items up to the storage amount of its construction
 * definition. Accepted items are filtered by an item ID and a material, where the any-material
 * value accepts every material. It records one fill job at a time, accepted through SetCurrentJob
 * and released through JobCompleted. Saves hold only item IDs, which OnSerializationComplete turns
 * back into items once loading is done. Changing the filter ejects items that no longer match, and
 * deconstruction detaches the trough from its pasture, cancels its job and drops every held item
 * onto the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class Trough : Construction
    {
        /// <summary>
        /// The fill job currently working on this trough, or null; kept so that a filter change or
        /// deconstruction can cancel it.
        /// </summary>
        private FillTroughJob m_job;

        private List<Item> m_containedResources;
        /// <summary>
        /// Item IDs read by the load constructor, waiting for OnSerializationComplete to resolve
        /// them; null afterwards.
        /// </summary>
        private List<uint> m_loadedContainedResources;
        private string m_foodItemID;
        private string m_foodMaterialID;

        public Trough(Vector3 position, string constructionID, List<Item> components)
            : base(position, constructionID, components)
        {
            m_job = null;
            m_containedResources = new List<Item>();
            // New troughs start with blue fish in any material (Map.MatStone, the stock's wildcard), as
            // SetFoodSource and RefreshFoodSource read it.
            m_foodItemID = Tags.O_BlueFish;
            m_foodMaterialID = Map.MatStone;
        }

        public Trough(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Only IDs are read here, and m_containedResources stays empty until
            // OnSerializationComplete resolves them.
            int containedCount = reader.ReadInt32();
            m_loadedContainedResources = new List<uint>(containedCount);
            m_containedResources = new List<Item>(containedCount);
            for (int i = 0; i < containedCount; ++i)
            {
                m_loadedContainedResources.Add(reader.ReadUInt32());
            }

            // Saves older than version 5 stored the food item as an int, which is
            // converted to a string ID.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 5u)
                m_foodItemID = Item.ConvertItemID(reader.ReadInt32(), false);
            else
                m_foodItemID = reader.ReadString();

            // Each older save format stores the material differently and is converted through its
            // matching function to the current string ID.
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Numeric_Materials)
                m_foodMaterialID = Map.ConvertMaterialID(reader.ReadInt32());
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
                m_foodMaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
                m_foodMaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
            else
                m_foodMaterialID = reader.ReadString();
        }

        #region Accessors

        public bool HasJob { get { return m_job != null; } }
        public List<Item> ContainedResources { get { return m_containedResources; } }
        public string FoodItemID { get { return m_foodItemID; } }
        public string FoodMaterial { get { return m_foodMaterialID; } }

        #endregion

        #region Interface Implementations

        #region Entity

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            foreach (uint itemID in m_loadedContainedResources)
            {
                Item item = entityManager.Entity(itemID) as Item;
                // An ID is kept only if the item still names this trough as its parent, by
                // reference or by ID, so a reassigned or missing item is dropped.
                if (item != null && (item.Parent == this || item.ParentID == ID))
                    m_containedResources.Add(item);
            }
            m_loadedContainedResources = null;
        }

        #endregion

        #region ISerializable Implementation
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // Writes the count, each item ID, then the food item and material, which is the layout
            // the load constructor reads for current saves.
            writer.Write(m_containedResources.Count);
            foreach (Item item in m_containedResources)
            {
                writer.Write(item.ID);
            }

            writer.Write(m_foodItemID);
            writer.Write(m_foodMaterialID);
        }
        #endregion

        #region GameEntity Implementation
        public override int TypeID()
        {
            return (int)GameEntityType.Trough;
        }
        #endregion

        public override void Deconstruct()
        {
            base.Deconstruct();
            MapCell location = GnomanEmpire.Instance.Map.GetCell(Position);
            // A trough standing in a pasture designation is removed from that pasture before its
            // job is cancelled and its items are spilled.
            Pasture pasture = location.Designation as Pasture; ;
            if (pasture != null)
            {
                pasture.RemoveTrough(this);
            }
            CancelJob();
            SpillContainedResourcesToMap();
        }

        public override string Name()
        {
            ConstructionDef cDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionID);
            // Shows fill against capacity, as the base name followed by a count such as ": 3/10".
            return String.Format("{0}: {1}/{2}", base.Name(), m_containedResources.Count, cDef.EffectAmount(ItemEffectType.Storage));
        }
        #endregion

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.ViewTroughUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        /// <summary>
        /// Returns true if the trough has the maximum amount of food possible.
        /// </summary>
        /// <returns></returns>
        public bool IsFull()
        {
            ConstructionDef cDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionID);
            // Uses >= so a trough holding more than its capacity still counts as full.
            return m_containedResources.Count >= cDef.EffectAmount(ItemEffectType.Storage);
        }

        public void SetFoodSource(string itemID, string materialID)
        {
            bool refill = false;
            // A material change to any material widens what is accepted and rejects nothing held, so only
            // an item change or a new specific material cancels the job and refreshes.
            if(m_foodItemID != itemID || (m_foodMaterialID != materialID && materialID != Map.MatStone))
            {
                CancelJob();
                refill = true;
            }
            m_foodItemID = itemID;
            m_foodMaterialID = materialID;

            // The refresh runs after the new filter is stored, since RefreshFoodSource compares
            // held items against these fields.
            if (refill)
                RefreshFoodSource();
        }

        public void AddItem(Item item)
        {
            m_containedResources.Add(item);
            // Setting the parent is what lets OnSerializationComplete accept this item again after
            // a load.
            item.Parent = this;
        }

        public bool EatFromTrough()
        {
            if (m_containedResources.Count > 0)
            {
                // Consumes the most recently added item by destroying it; an empty trough returns
                // false.
                Item lastItem = m_containedResources[m_containedResources.Count - 1];
                m_containedResources.RemoveAt(m_containedResources.Count - 1);
                lastItem.Destroy();
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is only meant to be called from the Deconstruct function
        /// </summary>
        private void SpillContainedResourcesToMap()
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            foreach (Item item in m_containedResources)
            {
                // Each item is detached, placed at the trough's position and handed to the
                // fortress, and the list is cleared only after the loop so the iteration is not
                // disturbed.
                item.Parent = null;
                item.MoveTo(Position, true);
                fortress.AddItem(item);
            }
            m_containedResources.Clear();
        }

        private void RefreshFoodSource()
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // The index advances only when an item is kept, because RemoveAt shifts the next item
            // into the current slot.
            for (int i = 0; i < m_containedResources.Count; )
            {
                Item item = m_containedResources[i];
                // Any material (Map.MatStone) as the food material accepts every material, so only the
                // item ID is compared then.
                if (item.ItemID != m_foodItemID || (m_foodMaterialID != Map.MatStone && item.MaterialID != m_foodMaterialID))
                {
                    item.Parent = null;
                    item.MoveTo(Position, true);
                    fortress.AddItem(item);
                    m_containedResources.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

        public void SetCurrentJob(FillTroughJob job)
        {
            if (job != null)
            {
                // A second job is ignored while one is recorded, and null never replaces the
                // current job.
                if(m_job == null)
                {
                    m_job = job;
                }
            }
        }

        public void JobCompleted(FillTroughJob job)
        {
            // Only the recorded job can clear the slot, so a completion reported by any other job
            // leaves it untouched.
            if(m_job == job)
            {
                m_job = null;
            }
        }

        public void CancelJob()
        {
            // This only cancels the job; m_job is cleared by JobCompleted, not here.
            if (m_job != null)
            {
                m_job.Cancel();
            }
        }
    }
}
