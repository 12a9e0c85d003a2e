/*
 * A power source driven by a TurnCrankJob. ToggleCrank either posts that job and joins the update
 * list, or removes the job and cuts power. While the job exists, each Update compares the job's
 * progression with the value seen on the previous frame. The crank counts as powered only when
 * progression has risen since then. With no job, Update pauses the sound, resets the stored
 * progression and leaves the update list. The crank sound follows the world's pause state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public sealed class Handcrank : Powersource
    {
        /// <summary>
        /// The job progression seen on the previous Update; it is saved with the entity.
        /// </summary>
        protected float mTurnCrankProgression;
        public Handcrank(Vector3 position, string mechanismID, List<Item> components)
            : base(position, mechanismID, components)
        {
            mTurnCrankProgression = 0.0f;
            mSFX = new SFXEvent("handcrank_fast", Position);
        }
        public Handcrank(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            mTurnCrankProgression = reader.ReadSingle();            
        }
        public float TurnCrankProgression
        {
            get
            {
                return mTurnCrankProgression;
            }
            set
            {
                mTurnCrankProgression = value;
            }
        }
        /// <summary>
        /// The sound event is not written by Serialize, so it is rebuilt after loading.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            mSFX = new SFXEvent("handcrank_fast", Position);
        }
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mTurnCrankProgression);
        }
        public override int TypeID()
        {
            return (int)GameEntityType.Handcrank;
        }

        public override void OnDelete()
        {
            base.OnDelete();
            mSFX.Stop();
        }

        public override void Update(float dt)
        { 
            // mMechanismJob is cleared by ToggleCrank, so on the next frame this branch resets the
            // crank and stops updates.
            TurnCrankJob job = mMechanismJob as TurnCrankJob;
            if (job == null)
            {
                mSFX.Paused = true;
                mTurnCrankProgression = 0.0f;
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                return;
            }            

            mSFX.Update();
            if (GnomanEmpire.Instance.World.Paused.Value)
            {
                mSFX.Paused = true;
            }
            else if (mSFX.Paused)
            {
                mSFX.Paused = false;
            }

            // For example, a previous 0.40 and a current 0.45 give power. An unchanged 0.45 drops
            // power, so power stops one frame after cranking stops.
            SetPowered(job.Progression > mTurnCrankProgression);                        
            mTurnCrankProgression = job.Progression;
        }

        public void ToggleCrank()
        {
            if (mMechanismJob == null)
            {
                // Reset so the first Update compares the new job's progression against zero.
                TurnCrankProgression = 0.0f;
                mMechanismJob = new TurnCrankJob(Position, new PowersourceJobData(this));
                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mMechanismJob);
                GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
            }
            else
            {                
                SetPowered(false);
                mMechanismJob.RemoveJob();
                mMechanismJob = null;                                
            }
        }
    }
}
