/*
 * Drives a wild animal faction that spawns neutral animals at region entry points on a countdown
 * timer. Update decrements mNextSpawnTime and, outside peaceful mode, spawns one allowed race
 * class at a time while membership stays below SpawnStrength. SpawnStrength grows with fortress
 * wealth. MemberDied lengthens the wait once every member is gone.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GameLibrary;

namespace Game
{
    public sealed class WildFaction : Faction
    {
        public WildFaction( FactionDef factionDef, string name = null )
            : base( factionDef, name )
        {
            mReadyToSpawn = true;
            // Timers are the base time scaled by a random factor between 0.5 and 1.5; for example,
            // 100 × 1.2 gives 120. After the first day, the minimum spawn time is used as the base
            // instead.
            mNextSpawnTime = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnTime * GnomanEmpire.Instance.RandomInRange( 0.5f, 1.5f );
            if (GnomanEmpire.Instance.Region.Day > 1)
            {
                mNextSpawnTime = GnomanEmpire.Instance.World.DifficultySettings.MinimumWildAnimalSpawnTime * GnomanEmpire.Instance.RandomInRange( 0.5f, 1.5f );
            }
        }

        public WildFaction( System.IO.BinaryReader reader, AIDirector aiDirector ) : base( reader, aiDirector )
        {
        }

        /// <summary>
        /// Adds no state of its own to saving or loading; both overrides only defer to the base
        /// class.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
        }

        public override void Serialize( System.IO.BinaryWriter writer )
        {
            base.Serialize( writer );
        }

        public override void Update( float dt )
        {
            // The countdown runs even in peaceful mode, so the timer may already be expired when
            // the mode changes.
            mNextSpawnTime -= dt;
            if (GnomanEmpire.Instance.World.GameMode == GameMode.Peaceful)
            {
                return;
            }
            if (mReadyToSpawn && mNextSpawnTime < 0.0f)
            {
                if (Members.Count < SpawnStrength())
                {
                    Vector3 position = FindRegionEntryPosition();
                    if (position == -Vector3.One)
                    {
                        // The timer is not reset when no entry point exists, so the next update
                        // tries again.
                        return;
                    }
                    // The next wait is reset before the race is chosen. For example, with a spawn
                    // time of 100, a random factor of 8 and an AttackRate of 2, it becomes 400.
                    mNextSpawnTime = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnTime * 
                        GnomanEmpire.Instance.RandomInRange(4.5f, 12.5f) / 
                        GnomanEmpire.Instance.World.DifficultySettings.AttackRate;
                    Random rand = GnomanEmpire.Instance.Rand;
                    DifficultySetting settings = GnomanEmpire.Instance.World.DifficultySettings;

                    // Every allowed race class from every squad is collected, so a class listed in
                    // several squads is proportionally more likely to be picked.
                    List<RaceClassDef> possibleAttackers = new List<RaceClassDef>();
                    foreach (SquadDef squad in FactionDef.Squads)
                    {
                        foreach (RaceClassDef raceClass in squad.Classes)
                        {
                            if (settings.IsRaceAllowed( raceClass.RaceID ))
                            {
                                possibleAttackers.Add( raceClass );
                            }
                        }
                    }
                    if (possibleAttackers.Count == 0)
                    {
                        // The timer has already been reset here, so an empty list delays the next
                        // attempt by a full interval.
                        return;
                    }
                    RaceClassDef attacker = possibleAttackers[rand.Next(possibleAttackers.Count)];
                    SpawnWildAnimal( position, attacker );
                }
            }
        }

        public Character SpawnWildAnimal( Vector3 pos, RaceClassDef raceClassDef )
        {
            Character spawned = new Character( pos, raceClassDef, ID );
            spawned.SetBehavior( BehaviorType.ComputerNeutralAnimal );
            Profession profession = new Profession( raceClassDef.Name );
            foreach (StartingSkillDef skillDef in raceClassDef.Skills)
            {
                profession.AllowedSkills.AddSkill( skillDef.Skill );
            }
            spawned.Mind.Profession = profession;
            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate( spawned );
            return spawned;
        }

        public override void MemberDied( Character character )
        {
            base.MemberDied( character );
            // Only the death of the last member sets the longer 8–12× wait.
            if (Members.Count == 0)
            {
                mNextSpawnTime = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnTime * 
                    GnomanEmpire.Instance.RandomInRange( 8.0f, 12.0f );
            }
        }

        protected override float SpawnStrength()
        {
            Fortress fort = GnomanEmpire.Instance.Fortress;
            float spawnStrengthMax = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnMax;
            float spawnStrengthScale = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnRatio * fort.TotalWealth;
            float spawnStrengthMin = GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnMin;
            // Strength saturates with wealth as max × s / (postScale + s) + min, where s = ratio ×
            // wealth. For example, with max 10, s = 100, postScale 100 and min 1, this gives 6. A
            // random factor, such as between 0.8 and 1.2, spreads it to 4.8–7.2, and the result is
            // then multiplied by AttackRate.
            float returnDamage = (spawnStrengthMax * spawnStrengthScale / (GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnDamagePostScale + spawnStrengthScale)) + spawnStrengthMin;
            returnDamage = GnomanEmpire.Instance.RandomInRange(returnDamage * GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnRandomMin,
                        returnDamage * GnomanEmpire.Instance.World.DifficultySettings.WildAnimalSpawnRandomMax);
            return returnDamage * GnomanEmpire.Instance.World.DifficultySettings.AttackRate;
        }

        /// <summary>
        /// These calendar hooks do nothing for this faction; spawning depends only on the timer in
        /// Update and on MemberDied.
        /// </summary>
        protected override void OnDayChanged()
        {
        }

        protected override void OnSeasonChanged()
        {
        }

        protected override void OnDayStart()
        {
        }

        protected override void OnNightStart()
        {
        }
    }
}
