/*
 * Tracks a group of members sent away from the settlement, moving it through Departing,
 * OnLocation, Returning and Lost by comparing the region's total time against one stored absolute
 * time. Members are held by id in a set. The envoy cannot start back until that set is empty and
 * it is OnLocation. Serialize writes fields in the same order the reader constructor reads them.
 * MantRaidingEnvoy appends a running total of gathered food and drink value, and reports the raid
 * finished once that total reaches a target derived from strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace Game
{
    public class Envoy
    {
        #region Data

        EnvoyType mType;
        EnvoyState mState;
        /// <summary>
        /// Absolute region time: arrival time while Departing, return time while Returning.
        /// </summary>
        float mReturnTime;
        protected float mStrength;
        HashSet<uint> mMemberIDs;
        Vector3 mExitPos;
        /// <summary>
        /// Starts at uint.MaxValue and MemberDied adds one, so in the default unchecked context the
        /// first death wraps it to 0.
        /// </summary>
        uint mDeathCount;

        #endregion

        #region Construction

        public Envoy(EnvoyType type, float time, float strength, EnvoyState state = EnvoyState.Departing)
        {
            mType = type;
            mState = state;
            mReturnTime = time;
            mStrength = strength;
            mMemberIDs = new HashSet<uint>();
            // The same -1 in every component that saves older than version 370 receive.
            mExitPos = new Vector3(-1.0f);
            mDeathCount = uint.MaxValue;
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them; a subclass reads its own extra
        /// fields afterwards.
        /// </summary>
        public Envoy(BinaryReader reader)
        {
            // Enums are stored as uint and cast back through int.
            mType = (EnvoyType)(int)reader.ReadUInt32();
            mState = (EnvoyState)(int)reader.ReadUInt32();
            mReturnTime = reader.ReadSingle();
            mStrength = reader.ReadSingle();

            int count = reader.ReadInt32();
            mMemberIDs = new HashSet<uint>();
            for (int i = 0; i < count; i++)
                mMemberIDs.Add(reader.ReadUInt32());

            // Saves older than version 370 end the base data after the member list, so nothing
            // more is read for them and the two later fields keep their defaults.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 370)
            {
                mExitPos = -Vector3.One;
                mDeathCount = uint.MaxValue;
                return;
            }

            mExitPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            mDeathCount = reader.ReadUInt32();
        }

        #endregion

        #region Properties

        public EnvoyType Type
        {
            get { return mType; }
        }

        public EnvoyState State
        {
            get { return mState; }
        }

        public float Strength
        {
            get { return mStrength; }
        }

        public int MemberCount
        {
            get { return mMemberIDs.Count; }
        }

        public Vector3 ExitPos
        {
            get { return mExitPos; }
            set { mExitPos = value; }
        }

        #endregion

        #region Serialize

        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write((uint)mType);
            writer.Write((uint)mState);
            writer.Write(mReturnTime);
            writer.Write(mStrength);

            // Count is an int, matching the ReadInt32 in the reader constructor.
            writer.Write(mMemberIDs.Count);
            foreach (uint i in mMemberIDs)
                writer.Write(i);
            writer.Write(mExitPos.X);
            writer.Write(mExitPos.Y);
            writer.Write(mExitPos.Z);
            writer.Write(mDeathCount);
        }

        #endregion
        #region Public
        /// <summary>
        /// Returns true only when this call changed the state; OnLocation and Lost envoys never
        /// change here.
        /// </summary>
        public bool Update(float dt)
        {
            switch (mState)
            {
                case EnvoyState.Departing:
                    // Strictly greater: at exactly mReturnTime the envoy stays Departing.
                    if (GnomanEmpire.Instance.Region.TotalTime() > mReturnTime)
                    {
                        mState = EnvoyState.OnLocation;
                        return true;
                    }
                    return false;
                case EnvoyState.Returning:
                    if (GnomanEmpire.Instance.Region.TotalTime() > mReturnTime)
                    {
                        mState = EnvoyState.Lost;
                        return true;
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Only an envoy that has just arrived can be stalled. It goes back to Departing with its
        /// arrival time pushed back, so Update moves it to OnLocation again once that time passes.
        /// </summary>
        public void StallArrival(float stallAmount)
        {
            if (mState != EnvoyState.OnLocation)
                return;
            mReturnTime += stallAmount;
            mState = EnvoyState.Departing;
        }

        /// <summary>
        /// Adding an id already present does nothing.
        /// </summary>
        public void AddMember(uint id)
        {
            if (!mMemberIDs.Contains(id))
                mMemberIDs.Add(id);
        }

        /// <summary>
        /// True only if the id was a member; unlike MemberDied, it leaves the death count alone.
        /// </summary>
        public virtual bool MemberReturning(uint id)
        {
            return mMemberIDs.Remove(id);
        }

        public virtual bool MemberDied(uint id)
        {
            // A death is counted only when the id was still a member, so reporting the same death
            // twice counts once.
            if (mMemberIDs.Remove(id))
            {
                mDeathCount += 1;
                return true;
            }
            return false;
        }

        public bool ContainsMember(uint id)
        {
            return mMemberIDs.Contains(id);
        }

        /// <summary>
        /// Ignored unless every member has left and the envoy is OnLocation. For example, with
        /// total time 100 and distance 30 it becomes Returning with mReturnTime 130, and Update
        /// marks it Lost once time passes 130.
        /// </summary>
        public void Return(float distance)
        {
            if (mMemberIDs.Count != 0 || mState != EnvoyState.OnLocation)
                return;
            mState = EnvoyState.Returning;
            mReturnTime = distance + GnomanEmpire.Instance.Region.TotalTime();
        }

        #endregion
    }

    public sealed class MantRaidingEnvoy : Envoy
    {
        #region Data

        float mItemValues;

        #endregion
        #region Construction

        public MantRaidingEnvoy(float time, float strength, EnvoyState state = EnvoyState.Departing)
            : base(EnvoyType.MantRaid, time, strength, state)
        {
            mItemValues = 0.0f;
        }

        /// <summary>
        /// Base fields come first, then the one float that Serialize appends.
        /// </summary>
        public MantRaidingEnvoy(BinaryReader reader)
            : base(reader)
        {
            mItemValues = reader.ReadSingle();
        }

        #endregion
        #region Properties

        public float GatheredValue
        {
            get { return mItemValues; }
        }
        
        #endregion
        #region Serialize

        /// <summary>
        /// The gathered value goes after all base fields, where the reader constructor expects it.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mItemValues);
        }

        #endregion
        #region Public

        public void Collected(Item item)
        {
            if (item == null)
                return;
            // Each item adds its food plus drink value; collecting the same item twice counts
            // it twice.
            mItemValues += item.EffectAmount(GameLibrary.ItemEffectType.Food) + 
                           item.EffectAmount(GameLibrary.ItemEffectType.Drink);
        }

        /// <summary>
        /// Inclusive: with a target of 50, a gathered value of exactly 50 counts as finished.
        /// </summary>
        public bool FinishedRaiding()
        {
            return mItemValues >= DesiredRaidValue();
        }

        public float DesiredRaidValue()
        {
            // Recomputed from strength on every call rather than stored.
            return MantFaction.DesiredRaidValue(Strength);
        }

        #endregion
    }
}
