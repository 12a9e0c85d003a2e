/*
 * Runs an enemy faction that first sends scouts toward the fortress and then sends food raiders
 * after them. Update waits for mNextSpawnTime to run out and then queues scout envoys with
 * CreateScoutParty. When an envoy reaches the region, EnvoyIsOnLocation spawns its characters at a
 * region entry point. When a scout envoy comes back, EnvoyHasReturned queues a raiding envoy.
 * Envoy strength comes from the fortress's food and drink count, and StealingItem reports the food
 * and drink that raiders carry off. The shared state is mNextSpawnTime, mDistance and mEnvoys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class MantFaction : Faction
    {
        public MantFaction(FactionDef factionDef, string name = null, float distance = 6.0f) : base(factionDef, name, distance)
        {
            // First attack timer: 420 * (0.5 + 0.95..1.05) gives a value between 609 and 651.
            mNextSpawnTime = (420 * (0.5f + GnomanEmpire.Instance.RandomInRange(0.95f, 1.05f)));
            mReadyToSpawn = true;
            // A faction created after day 5 waits 20 to 28 times seven full days before its first
            // scout party.
            if (GnomanEmpire.Instance.Region.Day > 5.0f)
            {
                mNextSpawnTime = ((Region.FullDayLength * 7) * GnomanEmpire.Instance.RandomInRange(20.0f, 28.0f));
            }
            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            // mDistance is added to the arrival time of every envoy, so a higher AttackRate
            // shortens the trip. For example, a distance of 6 with an AttackRate of 2 becomes 3.
            mDistance /= difficulty.AttackRate;
        }

        public MantFaction(BinaryReader reader, AIDirector aiDirector) : base(reader, aiDirector)
        {
            // Saves older than 5800 stored an extra boolean here. It is read and thrown away so
            // that the reader stays aligned with the data that follows.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 5800u)
            {
                reader.ReadBoolean();
            }
            mReadyToSpawn = true;
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            // Saves older than 5700 loaded before day 5 get a new first-attack timer of 609..651,
            // reduced by the current day.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 5700u)
            {
                if (GnomanEmpire.Instance.Region.Day < 5)
                {
                    mNextSpawnTime = (420 * (0.5f + GnomanEmpire.Instance.RandomInRange(0.95f, 1.05f)) - GnomanEmpire.Instance.Region.Day);
                }
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            // No faction-specific fields are written, which matches the load constructor: it reads
            // nothing extra for current save versions.
            base.Serialize(writer);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (mReadyToSpawn)
            {
                // A scout party is created once the spawn time has run out. Creating the party
                // resets mNextSpawnTime to 3..4, and the base Update holds that countdown while
                // the party is away, so one party goes out at a time.
                if (mNextSpawnTime < 0.0f)
                {
                    // Passing 0 adds no delay beyond mDistance to the scout party's arrival time.
                    CreateScoutParty(0.0f);
                }
            }
        }

        private Character SpawnScout(Envoy envoy)
        {
            Vector3 spawnPosition = FindRegionEntryPosition();
            // -Vector3.One means no entry position was found. In that case, or when the envoy has
            // zero strength, the envoy is sent back without spawning anyone.
            if (spawnPosition == -Vector3.One || envoy.Strength == 0.0f)
            {
                envoy.Return(mDistance);
                return null;
            }
            // Squads are sorted by combat value, highest first, so the strongest scout squad with
            // an allowed race is used.
            var raceClassTypes = from squad in FactionDef.Squads where squad.Type == SquadType.MantScout orderby squad.BaseCombatValue descending select squad;
            List<SquadDef> validSquads = raceClassTypes.ToList();
            // If we couldn't find a scout group, we are done here
            if (validSquads.Count == 0)
            {
                return null;
            }

            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            System.Random random = GnomanEmpire.Instance.Rand;

            var possibleClasses = new List<RaceClassDef>();
            foreach (SquadDef squad in validSquads)
            {
                possibleClasses.Clear();
                foreach (RaceClassDef classDef in squad.Classes)
                {
                    if (!difficulty.IsRaceAllowed(classDef.RaceID))
                    {
                        continue;
                    }
                    possibleClasses.Add(classDef);
                }
                if (possibleClasses.Count > 0)
                {
                    break;
                }
            }
            // If all of the races are unavailable, we are done here
            if (possibleClasses.Count == 0)
            {
                return null;
            }
            // Each allowed class of the chosen squad has an equal chance of being picked.
            RaceClassDef raceClass = possibleClasses[random.Next(possibleClasses.Count)];

            Character c = new Character(spawnPosition, raceClass, ID);
            c.SetBehavior(BehaviorType.Mantscout);
            Profession profession = new Profession(raceClass.Name);
            foreach (StartingSkillDef skill in raceClass.Skills)
            {
                profession.AllowedSkills.AddSkill(skill.Skill);
            }
            c.Mind.Profession = profession;
            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(c);
            envoy.AddMember(c.ID);
            // The scout leaves the region at the same point where it entered.
            envoy.ExitPos = spawnPosition;
            return c;
        }

        private void SpawnRaiders(Envoy envoy)
        {
            Vector3 spawnPosition = FindRegionEntryPosition();
            if (spawnPosition == -Vector3.One)
            {
                envoy.Return(mDistance);
                return;
            }

            Single strength = envoy.Strength;
            // The raider count is strength * 0.2, varied by ±10%, then scaled by difficulty. For
            // example, strength 10 gives 2, then 1.8..2.2, which becomes 1 or 2 raiders when
            // truncated; strength 1.2 truncates to 0 unless the difficulty multipliers are large.
            Single count = strength * 0.2f;
            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            count = GnomanEmpire.Instance.RandomInRange(count * 0.9f, count * 1.1f) * difficulty.EnemyStrength * difficulty.AttackSize;
            // The next attack timer is six full days (±10%), divided by AttackRate.
            mNextSpawnTime = (Region.FullDayLength * 6 * GnomanEmpire.Instance.RandomInRange(0.9f, 1.1f) / difficulty.AttackRate);

            count = (int)count;
            // When truncation leaves zero raiders, the envoy is sent back.
            if (count <= 0)
            {
                envoy.Return(mDistance);
            }
            var raceClasseTypes = from squad in FactionDef.Squads where squad.Type == SquadType.Attack orderby squad.BaseCombatValue descending select squad;
            List<SquadDef> validSquads = raceClasseTypes.ToList();

            // If we couldn't find a raiding group, we are done here
            if (validSquads.Count == 0)
            {
                return;
            }

            System.Random random = GnomanEmpire.Instance.Rand;
            var possibleClasses = new List<RaceClassDef>();
            foreach (SquadDef squad in validSquads)
            {
                possibleClasses.Clear();
                foreach (RaceClassDef classDef in squad.Classes)
                {
                    if (!difficulty.IsRaceAllowed(classDef.RaceID))
                    {
                        continue;
                    }

                    possibleClasses.Add(classDef);
                }

                // If this squad has any allowed races, then stop looking
                if (possibleClasses.Count > 0)
                {
                    break;
                }
            }

            // If we found no good races, we are done here
            if (possibleClasses.Count == 0)
            {
                return;
            }

            // A non-integral bound would count up to the next whole number, but count was already
            // truncated above, so the loop runs exactly count times.
            for (int i = 0; i < count; i++)
            {
                Character c = SpawnRaiderHelper(spawnPosition, possibleClasses[random.Next(possibleClasses.Count)]);
                if (c != null)
                {
                    envoy.AddMember(c.ID);
                }
            }

            envoy.ExitPos = spawnPosition;
            // AttackPlayer runs only after all raiders have joined the envoy and its exit point
            // has been set.
            AttackPlayer();
        }

        /// <summary>
        /// Builds one raider with this faction's ID, the Termanoobtani behavior and a profession
        /// that allows the class's starting skills, then spawns it at once.
        /// </summary>
        private Character SpawnRaiderHelper(Vector3 spawnPosition, RaceClassDef classDef)
        {
            Character c = new Character(spawnPosition, classDef, ID);
            c.SetBehavior(BehaviorType.Termanoobtani);

            Profession profession = new Profession(classDef.Name);
            foreach (StartingSkillDef skill in classDef.Skills)
            {
                profession.AllowedSkills.AddSkill(skill.Skill);
            }
            c.Mind.Profession = profession;

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(c);
            return c;
        }

        public static float DesiredRaidValue(float strength)
        {
            // The result is 60% of the food and drink stock spread over seven full days of time.
            Int32 wealth = GnomanEmpire.Instance.Fortress.StockManager.FoodDrinkCount;
            return wealth * 0.6f / (Region.FullDayLength * 7);
        }

        /// <summary>
        /// Returns true only when the character belongs to a MantRaidingEnvoy and that envoy
        /// reports it has finished raiding. A member of any other envoy, or a character in no
        /// envoy, gives false.
        /// </summary>
        public override Boolean StealingItem(Character character)
        {
            foreach (Envoy envoy in mEnvoys)
            {
                if (envoy.ContainsMember(character.ID))
                {
                    MantRaidingEnvoy raidingEnvoy = envoy as MantRaidingEnvoy;
                    if (raidingEnvoy == null)
                    {
                        break;
                    }
                    // Only held items with a food or drink effect count toward the raid. Every
                    // item the character drops afterwards is destroyed, not left on the ground.
                    foreach (Item item in character.Body.HeldItems)
                    {
                        if (item.HasEffect(ItemEffectType.Food) || item.HasEffect(ItemEffectType.Drink))
                        {
                            raidingEnvoy.Collected(item);
                        }
                    }
                    List<Item> droppedItems = character.Body.DropItems();
                    foreach (Item item in droppedItems)
                    {
                        item.Destroy();
                    }
                    return raidingEnvoy.FinishedRaiding();
                }
            }
            return false;
        }

        // Adds a scouting party to the list of envoys.
        protected void CreateScoutParty(float additionalTime = 0.0f)
        {
            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            var raceClassTypes = from squad in FactionDef.Squads where squad.Type == SquadType.MantScout select squad;
            List<SquadDef> validSquads = raceClassTypes.ToList();
            foreach (SquadDef squad in validSquads)
            {
                foreach (RaceClassDef race in squad.Classes)
                {
                    if (!difficulty.IsRaceAllowed(race.RaceID))
                        continue;

                    mEnvoys.Add(
                        new Envoy(
                            EnvoyType.Scout, 
                            GnomanEmpire.Instance.Region.TotalTime() + mDistance + additionalTime, 
                            AdjustedMantStrength(), EnvoyState.Departing));
                    // This is overwritten for every envoy added, so the last one sets the short
                    // 3..4 timer.
                    mNextSpawnTime = (GnomanEmpire.Instance.RandomInRange(3.0f, 4.0f));
                }
            }
        }

        /// <summary>
        /// Called when a scout returns. It queues one MantRaidingEnvoy for each allowed race class
        /// in each attack squad, using the same arrival formula as the scout parties.
        /// </summary>
        public void CreateFoodRaidParty(float additionalTime = 0.0f)
        {
            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            var raceClassTypes = from squad in FactionDef.Squads where squad.Type == SquadType.Attack select squad;
            List<SquadDef> validSquads = raceClassTypes.ToList();
            foreach (SquadDef squad in validSquads)
            {
                foreach (RaceClassDef race in squad.Classes)
                {
                    if (!difficulty.IsRaceAllowed(race.RaceID))
                        continue;
                    mEnvoys.Add(new MantRaidingEnvoy(GnomanEmpire.Instance.Region.TotalTime() + mDistance + additionalTime,
                        AdjustedMantStrength(), EnvoyState.Departing));
                    mNextSpawnTime = (GnomanEmpire.Instance.RandomInRange(4.0f, 5.0f));
                }
            }
        }

        /// <summary>
        /// The term a / (1000 + val) stays below 0.0625, so d is about 0.25 * wealth + 100. For
        /// example, wealth 2000 gives d ≈ 600.04 and returns about 1.0001; wealth 4000 gives d ≈
        /// 1100.05 and returns about 1.687.
        /// </summary>
        protected override float SpawnStrength()
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            Single val = fortress.TotalWealth;
            Single a = 0.0625f * val;
            Single b = 0.25f * val;
            Single c = 100.0f;
            Single d = a / (1000.0f + val) + b + c;
            // A wealth below about 1200 gives a flat 0.5.
            if (d < 400.0f)
            {
                return 0.5f;
            }
            if (d < 600.0f)
            {
                return (d - 400.0f) / 200.0f;
            }
            if (d < 800.0f)
            {
                return (d - 600.0f) / 500.0f + 1.0f;
            }
            if (d < 1000.0f)
            {
                return (d - 800.0f) / 850.0f + 1.4f;
            }
            if (d < 1400.0f)
            {
                return (d - 1000.0f) / 1150.0f + 1.6f;
            }
            return (d - 1400.0f) / 1650.0f + 2.0f;
        }

        /// <summary>
        /// Strength grows piecewise with the food and drink count. For example, 8000 gives
        /// 3000/15000 + 0.5 = 0.7, and 30000 gives 5000/50000 + 1.2 = 1.3. Below 2000 the value is
        /// a flat 0.5.
        /// </summary>
        protected Single AdjustedMantStrength()
        {

            Single wealth = GnomanEmpire.Instance.Fortress.StockManager.FoodDrinkCount;
            if (wealth < 2000)
                return 0.5f;
            if (wealth < 5000)
                return (wealth - 2000) / 6000f;
            if (wealth < 12000)
                return (wealth - 5000) / 15000f + 0.5f;
            if (wealth < 25000)
                return (wealth - 12000) / 30000f + 0.7f;
            if (wealth < 50000)
                return (wealth - 25000) / 50000f + 1.2f;
            return (wealth - 50000) / 100000f + 1.8f;
        }

        /// <summary>
        /// Scout envoys spawn scouts and MantRaid envoys spawn raiders. Every type returns true,
        /// including types that spawn nothing.
        /// </summary>
        protected override Boolean EnvoyIsOnLocation(Envoy envoy)
        {
            EnvoyType type = envoy.Type;
            switch (type)
            {
                case EnvoyType.Scout:
                    {
                        SpawnScout(envoy);
                        return true;
                    }
                case EnvoyType.MantRaid:
                    {
                        SpawnRaiders(envoy);
                        return true;
                    }
            }
            return true;
        }

        /// <summary>
        /// A returning scout schedules a food raid with an extra delay of 420, on top of mDistance,
        /// before arrival. This method always returns true.
        /// </summary>
        protected override Boolean EnvoyHasReturned(Envoy envoy)
        {
            EnvoyType type = envoy.Type;
            if (type == EnvoyType.Scout)
            {
                if (envoy != null)
                {
                    CreateFoodRaidParty(420f);
                }
            }
            return true;
        }

        public override void MemberLeftRegion(Character character)
        {
            base.MemberLeftRegion(character);
        }

        /// <summary>
        /// Day changes do nothing for this faction, and the base implementation is not called.
        /// </summary>
        protected override void OnDayChanged()
        {
        }

        /// <summary>
        /// Season changes do nothing for this faction, and the base implementation is not called.
        /// </summary>
        protected override void OnSeasonChanged()
        {
        }
    }
}
