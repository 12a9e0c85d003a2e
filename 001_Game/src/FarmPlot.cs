/*
 * Holds the seed item planted in a plot and the time left before it grows, for subclasses that
 * supply Grow. The seed is saved as its entity ID, with zero meaning no seed. On load that ID is
 * held until OnSerializationComplete looks the entity up, by which point other entities have been
 * read. PlantSeed sets the timer from the plant definition for the seed's material and puts the
 * plot on the update list, where a subclass counts the timer down.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
namespace Game
{
    public abstract class FarmPlot : GameEntity
    {
        protected Item mPlantedSeed;
        private uint m_PlantedSeedGUID;
        protected float mTimeToGrow;
        protected abstract void Grow();

        protected FarmPlot(Vector3 position)
            : base(position)
        {
            mPlantedSeed = null;
            mTimeToGrow = 0.0f;
        }
        protected FarmPlot(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            mPlantedSeed = null;
            m_PlantedSeedGUID = reader.ReadUInt32();
            mTimeToGrow = reader.ReadSingle();
        }
        public Item PlantedSeed { get { return mPlantedSeed; } }
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            if (m_PlantedSeedGUID != 0)
            {
                GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
                mPlantedSeed = entMan.Entity(m_PlantedSeedGUID) as Item;
            }
        }
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            if (mPlantedSeed != null)
                writer.Write(mPlantedSeed.ID);
            else writer.Write((UInt32)0);
            writer.Write(mTimeToGrow);
        }
        public void PlantSeed(Item item)
        {
            mPlantedSeed = item;
            PlantDef def = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial(item.MaterialID);
            // The timer is a random value between the definition's minimum and maximum, halved: a
            // draw of 150 from a 100 to 200 range gives 75.
            mTimeToGrow = GnomanEmpire.Instance.RandomInRange(def.GrowTimeMin, def.GrowTimeMax) * 0.5f;
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
        }
    }
}
