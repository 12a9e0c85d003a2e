/*
 * Models a character built from fortress items. On creation the given items leave the fortress,
 * their cell and any storage container, and the golem holds them as its parts. Losing a limb or
 * dying releases parts: some are destroyed, the rest are dropped back into the fortress, and there
 * is a chance of a metal sliver or a core item. Saving writes part IDs, which the load constructor
 * reads and OnSerializationComplete turns back into items once entities exist; older saves get
 * freshly generated parts instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Game.Behaviors;
using GameLibrary;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.IO;

namespace Game
{
    public sealed class Golem : Character
    {
        protected List<Item> mGolemParts;
        /// <summary>
        /// Holds loaded part IDs only between the load constructor and OnSerializationComplete,
        /// which sets it back to null.
        /// </summary>
        private List<uint> mGolemPartsIDs;

        #region constructors

        public Golem(Vector3 position, List<Item> parts, RaceClassDef raceClass, uint factionID)
            : base(position, raceClass, factionID)
        {
            mGolemParts = new List<Item>();
            ConsolidateParts(parts);
        }

        //deserialization ctor
        public Golem(System.IO.BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Saves older than this version hold no part list, so nothing more is read.
            if(GnomanEmpire.Instance.LoadingSaveVersion < (uint)WorldSaveVersion.IrregularSizedItemsUpdate)
                return;
            
            int count = reader.ReadInt32();
            mGolemPartsIDs = new List<uint>(count);
            for (int i = 0; i < count; i++)
                mGolemPartsIDs.Add(reader.ReadUInt32());
        }

        #endregion //ctor

        #region serialization

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)WorldSaveVersion.GolemSerializationUpdate)
            {
                SerializationCompleteOld();
                return;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            mGolemParts = new List<Item>(mGolemPartsIDs.Count);
            foreach (uint id in mGolemPartsIDs)
            {
                // IDs that no longer resolve to an Item are skipped.
                Item item = entityManager.Entity(id) as Item;
                if (item != null)
                    mGolemParts.Add(item);
            }

            mGolemPartsIDs = null;
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mGolemParts.Count);
            foreach (Item item in mGolemParts)
                writer.Write(item.ID);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Golem;
        }

        #endregion //serialization

        public override void LostLimb(BodySection section)
        {
            // The same five-material test feeds both the parts count and coreSpawned, so for such
            // golems no sliver is prospected and the destroy cap is not cut to one.
            ReleaseParts((int)section.TemplatePartsQuantity(TemplateMaterialIDs.Length == 5), TemplateMaterialIDs.Length == 5);
        }

        public override BodyPartItem Killed()
        {
            Faction fact = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
            // The DeceasedMembers check keeps a second Killed call from releasing parts again;
            // returning null leaves no body part item.
            if (fact != null && !fact.DeceasedMembers.ContainsKey(ID))
            {
                if (fact != null)
                    fact.MemberDied(this);
                
                // An amount of 0 releases every part but the last, and a core spawned here means
                // no sliver is made.
                ReleaseParts(0, SpawnCore());
                
                LeaveCombat();
                
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }

            return null;
        }

        // takes the given parts out of the fortress and into the golem
        protected void ConsolidateParts(List<Item> parts)
        {
            Fortress fortress = GnomanEmpire.Instance.Region.Fortress;
            foreach (Item part in parts)
            {
                fortress.RemoveItem(part);
                part.Cell().RemoveObject(part);
                if (part.Parent != null)
                {
                    StorageContainer sc = part.Parent as StorageContainer;
                    if (sc != null)
                        sc.RemoveItem(part);
                }
                part.Parent = this;
                mGolemParts.Add(part);
            }
        }

        /// <summary>
        /// releases a given amount of golem parts, if no amount given releases all parts but one
        /// </summary>
        protected void ReleaseParts(int amount = 0, bool coreSpawned = false)
        {
            Fortress fortress = GnomanEmpire.Instance.Region.Fortress;
            GameDefs defs = GnomanEmpire.Instance.GameDefs;

            // The first part's material decides what is prospected, so the list must hold at least
            // one part.
            string materialID = mGolemParts[0].MaterialID;
            MaterialProperty material = defs.MaterialDef(materialID);

            float chance = 0.45f;
            int n;
            if (amount != 0)
                n = amount;
            else
                n = mGolemParts.Count;
            // Up to chanceMax parts are destroyed, taken from the end, before the rest are
            // dropped. With 10 parts, amount 0 and no reset below, chanceMax = (int)4.5 = 4, so 4
            // of the 9 removed parts are destroyed and 5 are dropped at the golem's position.
            int chanceMax = (int)(chance * n);

            string sliver = Prospector.Prospect(material.Type);

            // Without a core and without a sliver, only one part is destroyed.
            if (!coreSpawned)
                if (sliver == MaterialProperty.MATERIALID_NONE)
                    chanceMax = 1;

            int chanceTotal = 0;

            // With amount 3 and 10 parts, max is 7 and three parts are removed. An amount above
            // the count gives 0 and removes all parts. With amount 0, max equals the count, so
            // only the second loop test applies and the loop stops at one part.
            int max = Math.Max(0, mGolemParts.Count - amount);

            while (mGolemParts.Count > max || ((amount == 0) && (mGolemParts.Count > 1)))
            {
                int i = mGolemParts.Count - 1;
                Item item = mGolemParts[i];
                if (chanceTotal >= chanceMax)
                {
                    item.Parent = null;
                    item.MoveTo(Position, true);
                    fortress.AddItem(item);
                }
                else
                {
                    chanceTotal++;
                    item.Parent = null;
                    item.Destroy();
                }

                mGolemParts.RemoveAt(i);
            }

            if (!coreSpawned)
            {
                if (sliver != MaterialProperty.MATERIALID_NONE)
                {
                    ProspectorSettings ps = defs.ProspectorSettings;
                    fortress.CreateItem(new Item(Position, ps.MetalSliverItemID, sliver));
                }
            }
        }

        protected bool SpawnCore()
        {
            // A core appears only when NextDouble is at most 0.01, a 1% chance, and it is made of
            // the second template material.
            if (GnomanEmpire.Instance.Rand.NextDouble() > 0.01)
                return false;

            GolemSettings gs = GnomanEmpire.Instance.GameDefs.GolemSettings;

            Item item = new Item(Position, gs.CoreItemID, TemplateMaterialIDs[1]);
            GnomanEmpire.Instance.Fortress.CreateItem(item);

            return true;
        }

        #region old serialization

        private void SerializationCompleteOld()
        {
            string material = TemplateMaterialIDs[1];
            string golemPartID = "";

            // Old saves carry no parts, so the part item type follows the material: Bone for
            // BlackSteel or RoseGold, Bar otherwise.
            if (material == Material.BlackSteel.ToString() || material == Material.RoseGold.ToString())
                golemPartID = ItemID.Bone.ToString();
            else
                golemPartID = ItemID.Bar.ToString();

            AIDirector ai = GnomanEmpire.Instance.World.AIDirector;
            GameEntityManager em = GnomanEmpire.Instance.EntityManager;
            GameDefs Defs = GnomanEmpire.Instance.GameDefs;

            BodyDef d = Defs.BodyDef(Defs.RaceDef(RaceID).BodyID);
            uint limit = d.MainBody.RecursivePartsQuantity();

            mGolemParts = new List<Item>();

            // Makes one part per four body parts, rounded up: a limit of 10 gives items at i = 0,
            // 4 and 8, so three parts.
            for (uint i = 0; i < limit; i += 4)
            {
                Item item = ai.GenerateItem(Position, golemPartID, material, ItemQuality.Average);

                em.SpawnEntityImmediate(item);

                mGolemParts.Add(item);
            }
        }

        #endregion //old serialization
    }
}
