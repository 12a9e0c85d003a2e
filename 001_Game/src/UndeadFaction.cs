/*
 * Runs the undead faction's timed raids. Update counts down a spawn timer, and once the faction is
 * marked ready and the timer drops below zero, Spawn picks a random player member, tries a random
 * point near them, and spawns squads sized by depth and difficulty settings. A rejected point
 * resets the timer to zero so the attempt repeats on the next update. SpawnZombie separately
 * raises a zombie of this faction from a corpse, and saving and loading add nothing beyond the
 * base Faction.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;

#pragma warning disable 1591

namespace Game
{
    public sealed class UndeadFaction : Faction
    {
        /// <summary>
        /// Passes 1 to the base constructor and starts not ready to spawn. Past day 360 the first
        /// spawn waits 86400 times a random value between 1 and 31.
        /// </summary>
        public UndeadFaction(FactionDef factionDef, string name = null)
            : base(factionDef, name, 1)
        {
            mReadyToSpawn = false;

            // If we are serializing this fort, nextspawntime will be read from the file.
            if (GnomanEmpire.Instance.Region.Day > 360)
            {
                mNextSpawnTime = 86400 * GnomanEmpire.Instance.RandomInRange(1, 31);
            }
        }

        public UndeadFaction(BinaryReader reader, AIDirector aiDirector)
            : base(reader, aiDirector)
        {
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
        }

        /// <summary>
        /// Delegates to the base class; this class writes no fields of its own.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
           base.Serialize(writer);
        }

        /// <summary>
        /// Peaceful mode returns before the timer is decremented, so the countdown pauses there
        /// rather than running down. Spawning also requires mReadyToSpawn.
        /// </summary>
        public override void Update(float dt)
        {
            if (GnomanEmpire.Instance.World.GameMode == GameMode.Peaceful)
                return;

            mNextSpawnTime -= dt;

            if (mReadyToSpawn)
            {
                if (mNextSpawnTime < 0)
                {
                    Spawn();
                }
            }
        }

        // This may be used to manually create zombies in the future
        public Zombie SpawnZombie(Character corpse)
        {
            // The new zombie belongs to this faction through ID, takes the zombie race from
            // character settings and starts at the corpse's position; it gets an empty profession
            // before SpawnedFromCorpse is called with the corpse.
            Zombie newZombie = new Zombie(
            corpse.Position, GnomanEmpire.Instance.GameDefs.CharacterSettings.ZombieRaceID, ID);

            // Go straight to attacking the player
            newZombie.SetBehavior(BehaviorType.Default);

            Profession profession = new Profession("");
            newZombie.Mind.Profession = profession;

            newZombie.SpawnedFromCorpse(corpse);

            return newZombie;
        }

        private void Spawn()
        {
            // Select a location

            var rand = GnomanEmpire.Instance.Rand;

            var chars = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;

            // With no player members there is no one to target, so spawning is switched off rather
            // than retried.
            if (chars.Values.Count == 0)
            {
                mReadyToSpawn = false;
                return;
            }

            var avatar = chars.Values.ToList()[rand.Next(chars.Values.Count)];

            // X and Y offsets fall between 10 and 19 because Next excludes its upper bound, and
            // Next(0, 1) always returns 0 for Z.
            Vector3 spawnPoint = new Vector3(rand.Next(10, 20), rand.Next(10, 20), rand.Next(0, 1));

            // Support spawning in all 4 quadrants of a circle around the character.
            if (rand.NextDouble() > 0.5)
                spawnPoint.X = -spawnPoint.X;

            if (rand.NextDouble() > 0.5)
                spawnPoint.Y = -spawnPoint.Y;

            if (spawnPoint.Z == avatar.Position.Z)
            {
                spawnPoint.Z = spawnPoint.Z + 1;
            }

            Map map = GnomanEmpire.Instance.Map;

            Vector3 spawnLocation = spawnPoint + avatar.Position;

            var spawnCell = map.GetCell(spawnLocation);

            // Any failed check sets the timer to 0, so the next Update takes it below zero and
            // retries with a fresh random point.
            if (spawnCell == null || spawnCell.Outside || spawnLocation.Z <= 0 ||
                !GnomanEmpire.Instance.World.AIDirector.CanSpawnUnderground(spawnLocation) ||
                spawnCell.AreEnemiesVisible() || !map.IsWalkable(spawnLocation) || !CanReachPlayer(spawnLocation))
            {
                mNextSpawnTime = 0;
                return;
            }

            DifficultySetting settings = GnomanEmpire.Instance.World.DifficultySettings;

            // Only a successful location schedules the next raid; dividing by AttackRate shortens
            // the wait as the rate rises.
            mNextSpawnTime = 86400 * GnomanEmpire.Instance.RandomInRange(1, 31) / settings.AttackRate;

            // Choose an enemy type

            var playerImber = CalculateImber(spawnLocation.Z);

            // Example: a spawn at z 30 gives (30 - 10) / 10 + 5 = 7; with EnemyStrength 1,
            // primaryValue is capped at 5 and secondaryValue becomes 3.
            playerImber *= settings.EnemyStrength;

            int primaryValue = (int)Math.Min(Math.Floor(playerImber), 5);

            // Never below 1; at primaryValue 1 or 2 it equals 1, and at primaryValue 1 no second group is
            // spawned.
            int secondaryValue = Math.Max(primaryValue - 2, 1);

            List<SquadDef> primarySquads = new List<SquadDef>();
            List<SquadDef> secondarySquads = new List<SquadDef>();

            // check if we have some squads with a combat value == our baseValue
            foreach (var squadDef in FactionDef.Squads)
            {
                // Each squad joins at most one list because of the else branch, and only when
                // every race in it is allowed; when both values are 1, every match lands in the
                // primary list.
                if (squadDef.BaseCombatValue == primaryValue)
                {
                    // Check if all of the races are allowed
                    bool allowed = true;
                    foreach (RaceClassDef raceClassDef in squadDef.Classes)
                    {
                        if (!settings.IsRaceAllowed(raceClassDef.RaceID))
                        {
                            allowed = false;
                            break;
                        }
                    }
                    if (allowed)
                    {
                        primarySquads.Add(squadDef);
                    }
                }
                else if (squadDef.BaseCombatValue == secondaryValue)
                {
                    // Check if all of the races are allowed
                    bool allowed = true;
                    foreach (RaceClassDef raceClassDef in squadDef.Classes)
                    {
                        if (!settings.IsRaceAllowed(raceClassDef.RaceID))
                        {
                            allowed = false;
                            break;
                        }
                    }
                    if (allowed)
                    {
                        secondarySquads.Add(squadDef);
                    }
                }
            }

            // diff is the strength left above primaryValue, growing past 1 once the cap at 5
            // applies, and it raises the secondary group size. Example: playerImber 2.5 gives
            // primary 2, secondary 1 and diff 0.5, so small is drawn between 2.5 and 17.5 before
            // scaling by AttackSize, while big is 10 to 20 times AttackSize, truncated.
            var diff = playerImber - primaryValue;

            int big = (int)(rand.Next(10, 21) * settings.AttackSize);
            int small = (int) Math.Round(GnomanEmpire.Instance.RandomInRange(diff * 5, 15 + diff*5) * settings.AttackSize);

            // Spawn the little guys and move them into position.
            SpawnFromList(spawnLocation, big, primarySquads, BehaviorType.Default);

            if(secondaryValue != primaryValue)
            {
                // Spawn the big guys and move them into position.
                SpawnFromList(spawnLocation, small, secondarySquads, BehaviorType.Default);
            }

            // Squads are spawned either way; the attack order is issued only when this faction is
            // hostile to the player.
            if (IsHostile(Faction.PlayerFactionID))
            {
                AttackPlayer();
            }
        }

        /// <summary>
        /// Maps depth to a strength estimate in bands that grow more slowly with height: z 5 gives
        /// 2.5, z 30 gives 7, z 100 gives 13.25, and from z 180 up it rises one point per 20 levels
        /// from about 20.
        /// </summary>
        private float CalculateImber(float playerZ)
        {
            if(playerZ < 10)
            {
                return playerZ/2;
            }

            if(playerZ < 60)
            {
                return (playerZ - 10)/10 + 5;
            }

            if (playerZ < 120)
            {
                return (playerZ - 61)/12 + 10;
            }

            if (playerZ < 180)
            {
                return (playerZ - 121)/15 + 15;
            }

            return (playerZ - 181)/20 + 20;
        }

        #region Handlers

        /// <summary>
        /// Day, season, day start and night start events have no effect on this faction.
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

        #endregion
    }
}
