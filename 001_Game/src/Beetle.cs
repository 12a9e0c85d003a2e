using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Lays eggs on a gestation timer; the egg hatches as a cocoon.
    /// </summary>
    public sealed class Beetle : Character
    {
        private float mEggTimer;
        private Vector3 mHatchingLocation;

        /// <summary>
        /// For command-line creation.
        /// </summary>
        public Beetle(Vector3 position, string raceID, uint factionID) :
            base(position, raceID, factionID)
        {
            RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
            // Gestation is drawn uniformly between the race's minimum and maximum and scaled by 90
            // * 90 = 8100; a value of 2 gives 16200 before laying.
            mEggTimer = 90.0f * 90.0f * (float)(mRand.NextDouble() * (raceDef.GestationTimeMax - raceDef.GestationTimeMin) + raceDef.GestationTimeMin);

            mHatchingLocation = position;

        }
        public Beetle(Vector3 position, RaceClassDef raceClassDef, uint factionID) :
            base(position, raceClassDef, factionID)
        {
            RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
            mEggTimer = 90.0f * 90.0f * (float)(mRand.NextDouble() * (raceDef.GestationTimeMax - raceDef.GestationTimeMin) + raceDef.GestationTimeMin);

            mHatchingLocation = position;
        }
        /// <summary>
        /// Deserializing constructor.
        /// </summary>
        public Beetle(BinaryReader reader, GameEntityManager entMan) :
            base(reader, entMan)
        {
            mEggTimer = reader.ReadSingle();

            // The hatch position is saved as whole numbers, so any fractional part is lost on
            // reload.
            mHatchingLocation = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        /// <summary>
        /// returns true if this beetle would like to lay an egg
        /// </summary>
        public bool ShouldLayEgg
        {
            get
            {
                return mEggTimer < 0.0f;
            }
        }

        /// <summary>
        /// gets the hatching location for this beetle
        /// </summary>
        public Vector3 HatchPos
        {
            get
            {
                return mHatchingLocation;
            }
        }

        /// <summary>
        /// Called once the deserialization is complete
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
        }
        /// <summary>
        /// Serializes this beetle to the given BinaryWriter.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mEggTimer);
            writer.Write((int)mHatchingLocation.X);
            writer.Write((int)mHatchingLocation.Y);
            writer.Write((int)mHatchingLocation.Z);
        }
        public override int TypeID()
        {
            return (int)GameEntityType.Beetle;
        }
        /// <summary>
        /// Called once a frame.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            // The timer keeps falling below zero until LayEgg resets it.
            mEggTimer -= dt;
        }
        /// <summary>
        /// Lays an egg
        /// </summary>
        public void LayEgg()
        {
            //only lay an egg if the egg timer has elapsed
            if (ShouldLayEgg)
            {
                BeetleFaction bugFaction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID) as BeetleFaction;
                foreach (SquadDef squadDef in bugFaction.FactionDef.Squads)
                {
                    int index = squadDef.Classes.IndexOf(History.RaceClassDef);
                    // Only squads where this beetle's class sits past the first slot spawn a
                    // cocoon, and the cocoon takes the first class of that squad.
                    if (index > 0)
                    {
                        bugFaction.SpawnCocoon(Position, squadDef.Classes[0]);
                        // At most one cocoon per egg: the first matching squad wins.
                        break;
                    }
                }

                //reset egg timer
                RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
                // The timer is reset even if no squad matched, so no cocoon appears that cycle.
                mEggTimer = 90.0f * 90.0f * (float)(mRand.NextDouble() * (raceDef.GestationTimeMax - raceDef.GestationTimeMin) + raceDef.GestationTimeMin);
            }
        }
    }
}
