/*
 * Runs an enemy faction that appears as cocoons and beetles near a random player character. Update
 * counts down a spawn timer. When the faction has no members and the timer falls below a
 * threshold, Update checks that the cheapest allowed cocoon squad fits the current SpawnStrength,
 * then calls SpawnAttack. SpawnAttack picks a spawn cell and places the squads chosen by
 * GetSquadByType. The shared timer mNextSpawnTime and the flag mReadyToSpawn are reset by
 * MemberDied when the faction empties, and by SpawnAttack when it fails. MaxPopulation caps the
 * beetle count checked by ShouldHatch and AttackIfAtPopulationCap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GameLibrary;

using Microsoft.Xna.Framework;



namespace Game
{
    public sealed class BeetleFaction : Faction
    {
        /// <summary>
        /// Arms spawning and sets the first countdown to StartingTime times a random factor from
        /// InitialSpawnTime. Past MinDayForRepeatSpawn, that value is replaced by
        /// SecondsBeforeStartAttacking times a factor from RepeatSpawnTime.
        /// </summary>
        public BeetleFaction(FactionDef factionDef, string name = null)
            : base(factionDef, name, 0f)
        {
            mReadyToSpawn = true;
            mNextSpawnTime = FactionDef.StartingTime
                           * GnomanEmpire.Instance.RandomInRange(
                                FactionDef.InitialSpawnTime.Min,
                               FactionDef.InitialSpawnTime.Max);

            if (GnomanEmpire.Instance.Region.Day > FactionDef.MinDayForRepeatSpawn)
                mNextSpawnTime = FactionDef.SecondsBeforeStartAttacking
                               * GnomanEmpire.Instance.RandomInRange(
                                FactionDef.RepeatSpawnTime.Min,
                                FactionDef.RepeatSpawnTime.Max);
        }

        /// <summary>
        /// Restores all state through the base reader; nothing faction-specific is read here.
        /// </summary>
        public BeetleFaction(BinaryReader reader, AIDirector aiDirector)
            : base(reader, aiDirector)
        {
        }

        public override void OnSerializationComplete()
        {
            // Base must finish first so FactionDef and the timer are loaded before they are
            // recomputed.
            base.OnSerializationComplete();

            // Saves older than format 14 get a fresh timer while the day is before
            // MinDayForRepeatSpawn. For example, StartingTime 5, a random factor 2 and day 3 give
            // 7 times SecondsBeforeStartAttacking.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 14 /* 0.9.14.3 */)
            {
                if (GnomanEmpire.Instance.Region.Day < (uint)FactionDef.MinDayForRepeatSpawn)
                    mNextSpawnTime =   FactionDef.SecondsBeforeStartAttacking
                                     * (   FactionDef.StartingTime
                                         * GnomanEmpire.Instance.RandomInRange(
                                             FactionDef.RepeatSpawnTime.Min,
                                             FactionDef.RepeatSpawnTime.Max)
                                         - GnomanEmpire.Instance.Region.Day);
            }
        }

        /// <summary>
        /// Writes nothing beyond what the base class writes.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Update(float dt)
        {
            // In peaceful mode the countdown is frozen, not reset, so it resumes where it stopped.
            if (GnomanEmpire.Instance.World.GameMode == GameMode.Peaceful)
                return;

            // The timer is never clamped and can go negative while the faction still has members.
            mNextSpawnTime -= dt;

            // Spawning only happens while the faction is empty and SpawnAttack has not disabled it
            // for lack of player characters.
            if (Members.Count == 0 && mReadyToSpawn)
            {
                // The attack window opens once the timer is below SecondsBeforeStartAttacking, not
                // when it reaches zero.
                if (mNextSpawnTime < FactionDef.SecondsBeforeStartAttacking)
                {
                    // always attack if alone

                    DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
                    float strength = SpawnStrength();

                    // Sorting by ascending combat value makes the first allowed squad the cheapest
                    // cocoon squad.
                    List<SquadDef> squadDefList = FactionDef.Squads
                                                    .Where((SquadDef s) => s.Type == SquadType.BeetleCocoon)
                                                    .OrderBy((SquadDef s) => s.BaseCombatValue)
                                                    .ToList();
                    // Only the first squad with an allowed race is tested. With strength 0.9 and a
                    // cheapest allowed value of 1.0 nothing spawns, and the check repeats on the
                    // next Update.
                    foreach (SquadDef squadDef in squadDefList)
                    {
                        bool foundAllowedSquad = false;
                        foreach (RaceClassDef raceClassDef in squadDef.Classes)
                        {
                            if (difficulty.IsRaceAllowed(raceClassDef.RaceID))
                            {
                                foundAllowedSquad = true;
                                break;
                            }
                        }

                        if (foundAllowedSquad)
                        {
                            if (strength > squadDef.BaseCombatValue)
                            {
                                SpawnAttack();
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void SpawnAttack()
        {
            AIDirector director = GnomanEmpire.Instance.World.AIDirector;
            Random random = GnomanEmpire.Instance.Rand;

            Dictionary<uint, Character> playerChars = director.PlayerFaction.Members;

            // With no player characters there is no target, so spawning is switched off by
            // clearing the flag.
            if (playerChars.Values.Count == 0)
            {
                mReadyToSpawn = false;
                return;
            }

            Character character = playerChars.Values.ToList()[random.Next(playerChars.Values.Count)];
            // Random.Next excludes its upper bound, so X and Y offsets are 10 to 29 and Z is 5 to
            // 19. Only X and Y get random signs, so the spawn is always above the target.
            Vector3 spawnMod = new Vector3(random.Next(10, 30), random.Next(10, 30), random.Next(5, 20));

            if (random.NextDouble() > 0.5)
                spawnMod.X = -spawnMod.X;
            if (random.NextDouble() > 0.5)
                spawnMod.Y = -spawnMod.Y;

            Map map = GnomanEmpire.Instance.Map;
            Vector3 spawnPos = spawnMod + character.Position;
            MapCell cell = map.GetCell(spawnPos);
            // Any failed condition abandons this attempt and retries in 10 seconds instead of
            // searching other cells.
            if (   cell == null
                || !director.CanSpawnUnderground(spawnPos)
                || spawnPos.Z < 1f
                || cell.Outside
                || cell.AreEnemiesVisible()
                || !map.IsWalkable(spawnPos)
                || cell.HasEmbeddedFloor()
                || cell.HasEmbeddedWall())
            {
                mNextSpawnTime = 10f;
                return;
            }

            // One strength value is used for both squads, so cocoons and beetles come from the
            // same band.
            float squadStrength = SpawnStrength();

            // Cocoons are placed first, then attack beetles, all at the same cell; either list may
            // be empty.
            List<RaceClassDef> raceClasses = GetSquadByType(squadStrength, SquadType.BeetleCocoon);
            foreach (RaceClassDef race in raceClasses)
            {
                SpawnCocoon(spawnPos, race);
            }

            raceClasses = GetSquadByType(squadStrength, SquadType.Attack);
            foreach (RaceClassDef race in raceClasses)
            {
                SpawnBeetle(spawnPos, race);
            }
        }

        /// <summary>
        /// Builds a squad for a spawn event
        /// </summary>
        /// <param name="squadStrength">Desired target strength for the squad</param>
        /// <param name="squadType">What type the squad should be</param>
        /// <returns>List of RaceClassDefs for fill the squad.</returns>
        private List<RaceClassDef> GetSquadByType(float squadStrength, SquadType squadType)
        {
            // Picks classes from the strongest squad of the given type whose combat value is below
            // squadStrength and which has an allowed race.
            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
            Random random = GnomanEmpire.Instance.Rand;

            List<RaceClassDef> raceClasses = new List<RaceClassDef>();
            var availableSquads = FactionDef.Squads.Where(s => s.Type == squadType);
            // Descending order makes the first qualifying squad the strongest one that fits. With
            // strength 2.5 and squads valued 4, 2 and 1, the 2 squad is used.
            var sortedSquads = availableSquads.OrderByDescending(s => s.BaseCombatValue).ToList();
            foreach (SquadDef squadDef in sortedSquads)
            {
                // We want to end up with a strength between 0.7 - 1
                if (squadStrength > squadDef.BaseCombatValue || squadStrength < 0.7f)
                {
                    // add race classes to a list of potential spawn races/types
                    foreach (RaceClassDef raceClass in squadDef.Classes)
                    {
                        // and also filter on the per-world+difficulty allowed enemy races set by the Race Selection Screen (new as of r2369)

                        if (difficulty.IsRaceAllowed(raceClass.RaceID))
                        {
                            // Only allowed races are collected, so a squad with none leaves the
                            // list empty and the loop moves on.
                            raceClasses.Add(raceClass);
                        }
                    }

                    // Once any class is collected the loop ends, through break or return. The
                    // result therefore holds classes from a single squad. Below 0.7, every squad
                    // qualifies, so the strongest one with an allowed race wins.
                    if (raceClasses.Count > 0)
                    {
                        // this squad type has all the races included - Orc squad, Waterfowl squad, Spider squad, etc
                        // for this we want to mix all of the squads (of the currently desired type) into one big list
                        // and let it pick randomly from the big list
                        if (squadDef.AllClasses)
                            break;

                        // we have only some of the races included - e.g. Gnome squad with: Gnome warrior, Gnome cook, Gnome tailor
                        // these kind of squads should not be mixed with the others - in this case return the list with only one
                        // element - pick on at random!
                        return new List<RaceClassDef> { raceClasses[random.Next(raceClasses.Count)] };
                    }
                }
            }

            // Empty when no squad of this type fits or has an allowed race.
            return raceClasses;
        }

        public override Character SpawnMember(Vector3 pos, RaceClassDef raceClassDef, BehaviorType behaviorType = BehaviorType.Default)
        {
            // A class listed in a BeetleCocoon squad spawns as a cocoon. The break on other squad
            // types leaves only the inner loop, so later squads are still searched.
            foreach (SquadDef squadDef in FactionDef.Squads)
            {
                foreach (RaceClassDef classDef in squadDef.Classes)
                {
                    if (classDef == raceClassDef)
                    {
                        if (squadDef.Type != SquadType.BeetleCocoon)
                            break;

                        // it's a cocoon that will hatch in a few days and come after us!
                        return SpawnCocoon(pos, raceClassDef);
                    }
                }
            }

            // Any class not found in a cocoon squad spawns as a beetle.
            return SpawnBeetle(pos, raceClassDef);
        }

        public Beetle SpawnBeetle(Vector3 pos, RaceClassDef raceClassDef)
        {
            Beetle beetle = new Beetle(pos, raceClassDef, ID);
            // New beetles start in the CreepyCrawlyNeutral behavior.
            beetle.SetBehavior(BehaviorType.CreepyCrawlyNeutral);

            // The profession is named after the class and permits only that class's starting
            // skills.
            Profession myProfession = new Profession(raceClassDef.Name);

            foreach (StartingSkillDef skill in raceClassDef.Skills)
                myProfession.AllowedSkills.AddSkill(skill.Skill);

            beetle.Mind.Profession = myProfession;

            // Spawning immediately means the returned entity is already in the world.
            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(beetle);

            return beetle;
        }

        public Cocoon SpawnCocoon(Vector3 pos, RaceClassDef raceClassDef)
        {
            // Cocoons get BehaviorType.None and the same profession setup as beetles.
            Cocoon cocoon = new Cocoon(pos, raceClassDef, ID);
            if (ID == Faction.PlayerFactionID)
            {
                cocoon.SetBehavior(BehaviorType.None);
            }
            else
            {
                cocoon.SetBehavior(BehaviorType.None);
            }

            Profession myProfession = new Profession(raceClassDef.Name);
            foreach (StartingSkillDef skill in raceClassDef.Skills)
            {
                myProfession.AllowedSkills.AddSkill(skill.Skill);
            }
            cocoon.Mind.Profession = myProfession;

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(cocoon);

            return cocoon;
        }

        public override void MemberDied(Character character)
        {
            // Base bookkeeping runs first, so the cocoon entry it records can be removed
            // afterwards.
            base.MemberDied(character);

            if (character is Cocoon)
                DeceasedMembers.Remove(character.ID);

            // When the last member dies, the next wait is 2 times a random repeat factor divided
            // by AttackRate. A factor of 300 with AttackRate 2 gives 300 seconds; higher rates
            // shorten it.
            if (Members.Count == 0)
                mNextSpawnTime = 2f
                               * GnomanEmpire.Instance.RandomInRange(
                                    FactionDef.RepeatSpawnTime.Min,
                                    FactionDef.RepeatSpawnTime.Max)
                               / GnomanEmpire.Instance.World.DifficultySettings.AttackRate;
        }

        public void Hatch(Vector3 pos)
        {
            Random random = GnomanEmpire.Instance.Rand;

            // The fixed strength 3 admits attack squads valued below 3. One class is then drawn at
            // random, and nothing spawns if the list is empty.
            List<RaceClassDef> raceList = GetSquadByType(3, SquadType.Attack);
            if (raceList.Count > 0)
            {
                SpawnBeetle(pos, raceList[random.Next(raceList.Count)]);
            }
        }

        /// <summary>
        /// MaxPopulation is random, so repeated calls at the same member count can answer
        /// differently.
        /// </summary>
        public bool ShouldHatch()
        {
            // don't let the beetle population exceed the cap
            if (Members.Count < MaxPopulation())
                return true;
            return false;
        }

        /// <summary>
        /// When a beetle would otherwise be idle because the fortress is at the beetle cap,
        /// let it try to find a path.
        /// It will probably be made un-idle by whatever causes the path to be affected.
        /// </summary>
        public void AttackIfAtPopulationCap(Character beetle)
        {
            // Does nothing unless the faction is at or above its cap.
            if (Members.Count < MaxPopulation())
                return;

            if (!(beetle is Beetle))
                return;

            Faction faction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            // Player members are tried in dictionary order, stopping at the first reachable one
            // whose path succeeds.
            foreach (var playerMember in faction.Members)
            {
                if (beetle.CanReach(playerMember.Value.Position, true))
                {
                    if (beetle.PathTo(playerMember.Value.Position, true))
                        return;
                }
            }

        }

        #region Spawn Strength

        /// <summary>
        /// Maps fortress wealth to a strength value. The raw value x sums a saturating wealth term,
        /// a linear term in wealth and a base, then runs through a piecewise linear curve.
        /// </summary>
        protected override float SpawnStrength()
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;

            float wealth = fortress.TotalWealth;

            float wealthMod = FactionDef.WealthModifier * wealth;
            float popMod = FactionDef.PopulationModifier * wealth;
            float baseMod = FactionDef.BaseStrength;

            float x = (  (wealthMod / (FactionDef.WealthModifierDivisor + wealth))
                       + popMod
                       + baseMod);

            // Worked values: x below 0.1 gives 0.5, x 1.0 gives 0.7, x 3 gives 3.0 and x 10 gives
            // 6.
            if (x < 0.1f)
                return 0.5f;
            else if (x < 0.7f)
                return (x - 0.3f) / 0.8f;
            else if (x < 2f)
                return (x - 1f) / 0.65f + 0.7f;
            else if (x < 4f)
                return (x - 2.4f) / 0.8f + 2.25f;
            else if (x < 6f)
                return (x - 4.4f) / 0.8f + 3.25f;
            else if (x < 10f)
                return (x - 6.6f) / 1.6f + 4.25f;

            return (x - 10f) / 2.4f + 6f;
        }

        #endregion

        private int MaxPopulation()
        {
            // Scales strength above PopulationSpawnBase, then by AttackSize and EnemyStrength,
            // then draws randomly between the Min and Max range multiples. Strength 3, base 1,
            // scale 2, both difficulty values 1 and a range of 0.5 to 1.5 give a value from 1 to
            // 3.
            float populationModifier = (SpawnStrength() - FactionDef.PopulationSpawnBase)
                                     * FactionDef.PopulationSpawnScale;

            DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;

            populationModifier *= difficulty.AttackSize * difficulty.EnemyStrength;
            populationModifier = GnomanEmpire.Instance.RandomInRange(  populationModifier
                                                                     * FactionDef.PopulationSpawnRange.Min,
                                                                       populationModifier
                                                                     * FactionDef.PopulationSpawnRange.Max);

            // The cast truncates toward zero, so 2.9 becomes a cap of 2.
            return (int)populationModifier;
        }

        #region Handle date/time change events

        /// <summary>
        /// The faction does nothing on date or time events; all of its timing runs through Update.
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
