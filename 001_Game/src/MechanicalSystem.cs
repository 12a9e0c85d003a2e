/*
 * Groups mechanisms into one powered system and keeps running totals of the power supplied and the
 * power required. Adding or removing a mechanism adjusts one total or the other, depending on
 * whether it is a power source. The system is active while supply meets demand. Update notifies
 * every member, and is run after deserialization and after each power change. Only member IDs are
 * saved, so the totals must be rebuilt as mechanisms rejoin.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public sealed class MechanicalSystem
    {
        private List<Mechanism> mMechanisms;
        private float mPower;
        /// <summary>
        /// Starts at zero by field default. Neither constructor sets it, and Serialize does not
        /// save it.
        /// </summary>
        private float mPowerRequired;

        public MechanicalSystem()
        {
            mMechanisms = new List<Mechanism>();
            mPower = 0.0f;
        }
        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        public MechanicalSystem(BinaryReader reader)
        {
            mMechanisms = new List<Mechanism>();
            mPower = 0.0f;

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                uint mechanismID = reader.ReadUInt32();
                // The entity manager must already hold every saved mechanism, because each ID is
                // resolved here and handed this system.
                Mechanism mechanism = entityManager.Entity(mechanismID) as Mechanism;
                mechanism.SetSystem(this);
            }
        }

        public float Power
        {
            get { return mPower; }
        }
        public float PowerRequired
        {
            get { return mPowerRequired; }
        }
        /// <summary>
        /// Equal totals count as active: power 10 against a requirement of 10 is active.
        /// </summary>
        public bool IsActive
        {
            get { return mPower >= mPowerRequired; }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mMechanisms.Count);
            foreach (Mechanism m in mMechanisms)
            {
                writer.Write(m.ID);
            }
        }
        public void OnSerializationComplete()
        {
            Update();
        }
        public void AddMechanism(Mechanism mechanism)
        {
            // Adding the same mechanism twice is ignored, so its power is never counted twice.
            if (mMechanisms.Contains(mechanism))
            {
                return;
            }

            mMechanisms.Add(mechanism);

            if (mechanism.IsPowersource())
            {
                mPower += mechanism.Power();
            }
            else
            {
                // Consumers report negative power, which is negated here: a consumer reporting -5
                // raises the requirement by 5.
                mPowerRequired += -mechanism.Power();
            }
        }
        public void RemoveMechanism(Mechanism mechanism)
        {
            if (mMechanisms.Remove(mechanism))
            {
                if (mechanism.IsPowersource())
                {
                    mPower -= mechanism.Power();
                }
                else
                {
                    // This reverses the negation in AddMechanism, taking back exactly what that
                    // consumer added.
                    mPowerRequired -= -mechanism.Power();
                }
            }
            // Once no members remain, even after a remove that found nothing, the system removes
            // itself from the fortress.
            if (mMechanisms.Count == 0)
            {
                GnomanEmpire.Instance.Fortress.RemoveMechanicalSystem(this);
            }
        }
        public void PowerChanged(float deltaPower)
        {
            mPower += deltaPower;
            Update();
        }

        public void Update()
        {
            foreach (Mechanism m in mMechanisms)
            {
                m.OnSystemUpdate();
            }
        }
    }
}
