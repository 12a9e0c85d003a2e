/*
 * Represents a cocoon character that counts down a random gestation time and then asks its
 * BeetleFaction whether to hatch. If the faction agrees, it hatches at the cocoon's position and
 * the cocoon kills itself. The cocoon never defends against attacks, and its Killed override
 * removes it without producing a body part.
 */
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Game
{
    public sealed class Cocoon : Character
    {
        private float mGestationTimeRemaining;

        public Cocoon(Vector3 position, string raceID, uint factionID) : base(position, raceID, factionID)
        {
            RaceDef def = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
            // Gestation is uniform between the race's minimum and maximum. With a minimum of 100,
            // a maximum of 200 and NextDouble returning 0.25, it is 0.25 * 100 + 100 = 125.
            mGestationTimeRemaining = (float)(mRand.NextDouble() * (def.GestationTimeMax - def.GestationTimeMin) + def.GestationTimeMin);
        }

        public Cocoon(Vector3 position, RaceClassDef raceClassDef, uint factionID) : base(position, raceClassDef, factionID)
        {
            RaceDef def = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
            mGestationTimeRemaining = (float)(mRand.NextDouble() * (def.GestationTimeMax - def.GestationTimeMin) + def.GestationTimeMin);
        }

        public Cocoon(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
        {
            mGestationTimeRemaining = reader.ReadSingle();
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Written after the base data, matching the reader constructor, which reads this value
            // after the base.
            writer.Write(mGestationTimeRemaining);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Cocoon;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            mGestationTimeRemaining -= dt;
            // If the faction declines, the timer stays negative and the check repeats on every
            // later update.
            if (mGestationTimeRemaining < 0)
            {
                BeetleFaction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID) as BeetleFaction;

                if (faction.ShouldHatch())
                {
                    faction.Hatch(Position);

                    Killed();
                }
            }
        }

        protected override bool DefendAttack(float attackerWeaponSkill, Attack attack, BodySection sectionHit, ref List<string> attackString)
        {
            return false;
        }

        public override BodyPartItem Killed()
        {
            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
            if (faction != null)
            {
                // The deceased check stops a second Killed call from reporting the death or
                // deleting again. If no faction is found, nothing is removed.
                if (!faction.DeceasedMembers.ContainsKey(ID))
                {
                    if (faction != null)
                        faction.MemberDied(this);

                    LeaveCombat();

                    GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                }
            }

            return null;
        }
    }
}
