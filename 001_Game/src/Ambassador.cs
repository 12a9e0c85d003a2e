/*
 * Models a visiting ambassador whose loyalty grows while the fortress offers a private, bedded
 * personal quarters worth more than a difficulty-scaled threshold, and drains otherwise. Each
 * Update re-evaluates the requirements and then adjusts mLoyalty. Once loyalty falls below zero,
 * or Dismiss is called, mLeaving is set and stays set. Leaving then runs through PathToExit and
 * MoveTo, which calls LeftRegion when the character reaches mExitAt. RequiresString repeats the
 * requirement checks to explain the current status as text.
 */
using System;
using System.Linq;
using System.IO;

using GameLibrary;

using Microsoft.Xna.Framework;


namespace Game
{
    public sealed class Ambassador : Character
    {
        /// <summary>Seconds of met requirements that earn one unit of loyalty: one game day.</summary>
        const float AmbassadorTokenTimeNeeded = Region.FullDayLength;

        private Microsoft.Xna.Framework.Vector3 mExitAt;
        private bool mLeaving;
        private bool mRequirementsMet;
        private float mLoyalty;

        public Ambassador( Vector3 position, GameLibrary.RaceClassDef raceClass, uint factionID ) :
            base( position, raceClass, factionID )
        {
            // The exit starts as the spawn position, so the ambassador leaves where it entered
            // unless PathToExit has to pick another region entry point.
            mExitAt = position;
            mLeaving = false;
            mRequirementsMet = false;
            mLoyalty = 0.0f;
        }

        public Ambassador( BinaryReader reader, GameEntityManager entMan ) : base( reader, entMan )
        {
            // Fields are read in exactly the order Serialize writes them after the base data, so
            // changing one side without the other misaligns the stream.
            mExitAt = new Vector3( reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() );
            mLeaving = reader.ReadBoolean();
            mRequirementsMet = reader.ReadBoolean();
            mLoyalty = reader.ReadSingle();
        }

        public bool ReadyToLeave { get { return mLeaving; } }
        public bool AreRequirementsMet { get { return mRequirementsMet; } }        

        public override void Serialize( BinaryWriter writer )
        {
            base.Serialize( writer );
            writer.Write( mExitAt.X );
            writer.Write( mExitAt.Y );
            writer.Write( mExitAt.Z );
            writer.Write( mLeaving );
            writer.Write( mRequirementsMet );
            writer.Write( mLoyalty );
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Ambassador;
        }

        public override void Update( float dt )
        {
            base.Update( dt );
            // The requirement status is refreshed first, so the loyalty change below uses this
            // frame's result.
            UpdateRequirementsStatus();
            if (mRequirementsMet)
            {
                // Loyalty is counted in game days of met requirements: each update adds dt divided
                // by FullDayLength, so one full day adds 1.0.
                mLoyalty = Math.Min( mLoyalty + dt / AmbassadorTokenTimeNeeded, AmbassadorTokenTimeNeeded );
            }
            else
            {
                // Loyalty drains at the same rate. At 0.0, any unmet update with positive dt
                // pushes it below zero and marks the ambassador as leaving, and nothing here
                // clears that flag.
                mLoyalty -= dt / AmbassadorTokenTimeNeeded;
                if (mLoyalty < 0.0f)
                {
                    mLeaving = true;
                }
            }
        }

        public override void MoveTo( Vector3 position, bool stopPathing = false )
        {
            base.MoveTo( position, stopPathing );
            if (mLeaving)
            {
                Vector3 arrived = Position;
                // This uses exact vector equality with mExitAt, so LeftRegion fires only when the
                // move ends precisely on the exit position.
                if (arrived == mExitAt)
                {
                    LeftRegion();
                }
            }
        }

        private void UpdateRequirementsStatus()
        {
            bool isMet = CheckRequirements();
            // Only a change of status is acted on, so the notification is raised once, when
            // requirements go from met to unmet. Since the field starts false, an ambassador that
            // was never satisfied raises none.
            if (isMet != mRequirementsMet)
            {
                mRequirementsMet = isMet;
                if (!mRequirementsMet)
                {
                    Faction ambassadorFaction = GnomanEmpire.Instance.World.AIDirector.Faction( FactionID );
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(
                        String.Format("The ambassador from {0} has become unhappy with the fortress and they have threatened", ambassadorFaction.Name),
                        false);
                }
            }
        }

        private bool CheckRequirements()
        {
            // If we have no 'Bedroom'
            // ie a bed in a personal quarters, we leave
            if(Bedrooms.Count == 0)
            {
                return false;
            }
            float scaledWeatlh = ScaledMinFortressWealth();
            // If we have a PersonalQuarters with all bedding requirements (ie, it's ready for use)
            // And that room is worth enough;
            foreach(PersonalQuarters quarters in Bedrooms)
            {
                // One quarters with a bed, privacy and worth strictly above the threshold is
                // enough.
                if (quarters.HasBed())
                    if (quarters.HasPrivacy )
                        if (quarters.TotalWorth() > scaledWeatlh)
                            return true;
            }
            return false;
        }

        private float ScaledMinFortressWealth()
        {
            // By spawn strength, the thresholds are: below 5 gives 320, below 10 gives 512, below
            // 50 gives 1352, and otherwise 2592. For example, a strength of 7 requires worth above
            // 512.
            float wealthDifficulty = Faction.PlayerSpawnStrength( false );
            if (wealthDifficulty < 5.0f)
            {
                return 5 * 8 * 8;
            }
            if (wealthDifficulty < 10.0f)
            {
                return 8 * 8 * 8;
            }
            if (wealthDifficulty < 50.0f)
            {
                return 8 * 13 * 13;
            }
            return 8 * 18 * 18;
        }

        public String RequiresString()
        {
            if(mRequirementsMet)
            {
                return "Happy";
            }
            // If we have no 'Bedroom'
            // ie a bed in a personal quarters, we leave
            if(Bedrooms.Count == 0)
            {
                return "Requires a personal quarters zone with a bed inside.";
            }
            float scaledWeatlh = ScaledMinFortressWealth();
            // If we have a PersonalQuarters with all bedding requirements (ie, it's ready for use)
            // And that room is worth enough;
            foreach(PersonalQuarters quarters in Bedrooms)
            {

                // Unlike CheckRequirements, this returns on the first entry in Bedrooms, so the
                // message describes only that quarters.
                if (!quarters.HasBed())
                    return String.Format("Area requires a bed.");
                if (!quarters.HasPrivacy)
                    return String.Format("All tiles in the area must be fully enclosed.");
                if (quarters.TotalWorth() > scaledWeatlh)
                    return "Happy";
                else
                    return String.Format("Area worth must be at least {0}(this is scaled by difficulty).", scaledWeatlh);
            }
            return "";
        }

        public void Dismiss()
        {
            mLeaving = true;
        }

        public bool IsLeaving()
        {
            if(!mLeaving)
                return false;
            
            // This is true only when the ambassador is leaving and its DesiredPosition already
            // equals the exit.
            return DesiredPosition == mExitAt;
        }

        public bool PathToExit()
        {
            // If the stored exit cannot be reached, the faction supplies a region entry position,
            // where -Vector3.One means none was found. Storing it in mExitAt keeps MoveTo and
            // IsLeaving comparing against the point actually pathed to.
            if(!PathTo(mExitAt, true))
            {
                Vector3 pos = GnomanEmpire.Instance.World.AIDirector.Faction( FactionID ).FindRegionEntryPosition();
                if(pos != -Vector3.One)
                {
                    mExitAt = pos;
                    return PathTo( mExitAt, true );
                }
                return false;
            }
            return true;
        }
    }
}
