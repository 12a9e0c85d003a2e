/*
 * Keeps one faction's state: its definition, name, relations with other factions, living and
 * deceased members, travelling envoys and trade goods. It decides when and where that faction's
 * characters enter the map. A faction is built either fresh, which subscribes it to the region's
 * day, season, day-start and night-start events at once, or from a save, where the reading
 * constructor only collects raw IDs and OnSerializationComplete then resolves them and subscribes.
 * Each Update call walks the envoy list and counts down mNextSpawnTime. Once the timer goes
 * negative and mReadyToSpawn is set, the faction's type picks the spawn routine. Serialize writes
 * fields in the order the reading constructor reads them back for the newest save version.
 */
#region Using Statements
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GameLibrary;
#endregion

namespace Game
{
    /// <summary>
    /// Members and envoys link the faction to entities owned by the entity manager. Dictionaries
    /// are keyed by entity ID, so an entity is looked up by ID, never by position in a list.
    /// </summary>
    public class Faction
    {
        #region Constructors
        /// <summary>
        /// Takes the next static faction ID, and picks a random name from the definition's language
        /// when none is given. For merchant definitions it arms mReadyToSpawn with a zero timer, so
        /// spawning can start right away. GenerateGoods runs here, so PlayerGoods and FactionGoods
        /// are set before the constructor returns.
        /// </summary>
        public Faction(FactionDef factionDef, string name = null, float distance = 6.0f)
        {
            mID = sFactionID++;
            mFactionDef = factionDef;
            if (name == null)
                mName = GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomFactionName(mFactionDef.LanguageID);
            else
                mName = name;
            mFactionRelations = new Dictionary<uint, float>();
            mMembers = new Dictionary<uint, Character>();
            mDeceasedMembers = new Dictionary<uint, CharacterHistory>();
            mNextSpawnTime = 0.0f;
            mReadyToSpawn = false;
            mHighestPopulation = 0;
            mPopulationCap = 0;
            mDistance = distance;
            if (mFactionDef.Type == FactionType.Merchant)
            {
                mNextSpawnTime = 0.0f;
                mReadyToSpawn = true;
            }
            mEnvoys = new List<Envoy>();
            GenerateGoods();
            mPlayerEnvoy = null;
            mAmbassador = null;

            // These subscriptions are the fresh-faction counterpart of the ones at the end of
            // OnSerializationComplete. The reading constructor doesn't subscribe, so each path
            // subscribes exactly once.
            GnomanEmpire.Instance.Region.OnDayChange += DayChangeHandler;
            GnomanEmpire.Instance.Region.OnSeasonChange += SeasonChangeHandler;
            GnomanEmpire.Instance.Region.OnDayStart += DayStartHandler;
            GnomanEmpire.Instance.Region.OnNightStart += NightStartHandler;
        }

        /// <summary>
        /// Reads fields in the exact order Serialize writes them, with branches on
        /// LoadingSaveVersion for older layouts. Members are resolved through the entity manager
        /// right away, so entities must already be loaded. Deceased members, the player envoy and
        /// the ambassador are only stored as IDs here and are resolved later by
        /// OnSerializationComplete, which has to be called afterwards. The aiDirector parameter is
        /// not read.
        /// </summary>
        public Faction(BinaryReader reader, AIDirector aiDirector)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            mID = reader.ReadUInt32();
            // Moves the static counter past every loaded ID, so factions created after loading
            // never reuse one. For example, loading ID 40 while the counter is 35 makes the next
            // new faction 41.
            if (mID >= sFactionID)
                sFactionID = mID + 1;
            // Saves before version 10 stored the definition as its position in the FactionDefs
            // enumeration. The loop walks that enumeration to the same position. If the index is
            // past the end, mFactionDef stays null.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 10)
            {
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                int ID = reader.ReadInt32();
                int count = 0;
                foreach (KeyValuePair<string, FactionDef> keyPair in gameDefs.FactionDefs)
                {
                    if (count == ID)
                    {
                        mFactionDef = keyPair.Value;
                        break;
                    }
                    count += 1;
                }
            }
            else
                mFactionDef = GnomanEmpire.Instance.GameDefs.FactionDef(reader.ReadString());
            mName = reader.ReadString();
            int factionSize = reader.ReadInt32();
            mFactionRelations = new Dictionary<uint, float>(factionSize);
            for (int i = 0; i < factionSize; i += 1)
                mFactionRelations.Add(reader.ReadUInt32(), reader.ReadSingle());
            int membersSize = reader.ReadInt32();
            mMembers = new Dictionary<uint, Character>(membersSize);
            for (int i = 0; i < membersSize; i += 1)
            {
                uint ID = reader.ReadUInt32();
                // A stored member ID whose entity is missing or isn't a Character is dropped
                // silently, so the loaded member count can be lower than the count that was saved.
                Character character = entityManager.Entity(ID) as Character;
                if (character != null)
                    mMembers.Add(ID, character);
            }
            int deceasedMemberSize = reader.ReadInt32();
            // Only the IDs are kept here; OnSerializationComplete turns them into CharacterHistory
            // entries through the history manager.
            mDeceasedMemberIDs = new List<uint>(deceasedMemberSize);
            mDeceasedMembers = new Dictionary<uint, CharacterHistory>(deceasedMemberSize);
            for (int i = 0; i < deceasedMemberSize; i += 1)
                mDeceasedMemberIDs.Add(reader.ReadUInt32());
            mNextSpawnTime = reader.ReadSingle();
            mReadyToSpawn = reader.ReadBoolean();
            mHighestPopulation = reader.ReadInt32();
            // The population cap exists only from version 61; older saves keep the field's default
            // of zero, which PlayerSpawnStrength treats as no cap.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 61)
            {
                mPopulationCap = reader.ReadUInt32();
            }
            // Merchant factions from saves before version 11 are forced ready to spawn.
            if (mFactionDef.Type == FactionType.Merchant)
            {
                if (GnomanEmpire.Instance.LoadingSaveVersion < 11)
                    mReadyToSpawn = true;
            }
            // Before version 35 merchants had no saved timer worth keeping, so they get a fresh
            // random delay of 3 to 12.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 35)
                if (mFactionDef.Type == FactionType.Merchant)
                    mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(3f, 12f);

            if (GnomanEmpire.Instance.LoadingSaveVersion >= 35)
            { // Added with save version 35
                mDistance = reader.ReadSingle();

                int envoySize = reader.ReadInt32();
                mEnvoys = new List<Envoy>(envoySize);
                // From version 39 each envoy is preceded by its EnvoyType, which selects the
                // subclass to build; raid and mant-raid envoys have their own readers, and every
                // other type uses the base Envoy reader. Versions 35 to 38 hold base envoys only.
                if (GnomanEmpire.Instance.LoadingSaveVersion >= 39)
                { // Added with save version 39
                    for (int i = 0; i < envoySize; i += 1)
                    {
                        EnvoyType type = (EnvoyType)reader.ReadUInt32();
                        switch (type)
                        {
                            case EnvoyType.Raid:
                                mEnvoys.Add(new RaidingEnvoy(reader));
                                break;
                            case EnvoyType.MantRaid:
                                mEnvoys.Add(new MantRaidingEnvoy(reader));
                                break;
                            default:
                                mEnvoys.Add(new Envoy(reader));
                                break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < envoySize; i += 1)
                        mEnvoys.Add(new Envoy(reader));
                }
                // Envoys that were dismissed and have no members left are dropped before the rest
                // of the record is read; this only changes the list, not the reader's position.
                RemoveArrivedDismissedEnvoys();
                mPlayerEnvoyID = reader.ReadUInt32();
                if (GnomanEmpire.Instance.LoadingSaveVersion >= 41)
                { // Added with save version 41
                    mAmbassadorID = reader.ReadUInt32();
                }
                else
                {
                    mAmbassador = null;
                    mAmbassadorID = GameEntity.INVALID;
                }
                // Each goods block is preceded by a presence flag, matching the true/false written
                // by Serialize. When a flag is false the goods stay null until
                // OnSerializationComplete regenerates them for older saves.
                if (reader.ReadBoolean())
                    mPlayerGoods = new MarketStallGoods(reader, entityManager);
                if (reader.ReadBoolean())
                    mFactionGoods = new MerchantGoods(reader, entityManager);
            }
            else
            {
                // Pre-35 saves had no distance, so merchants roll one between 6 and 24 and other
                // types keep the float default of zero, which makes their envoys arrive with no
                // travel delay.
                if (mFactionDef.Type == FactionType.Merchant)
                    mDistance = GnomanEmpire.Instance.RandomInRange(6.0f, 24.0f);
                mEnvoys = new List<Envoy>();
                mPlayerEnvoy = null;
                mPlayerEnvoyID = GameEntity.INVALID;
                mAmbassador = null;
                mAmbassadorID = GameEntity.INVALID;
            }
        }
        #endregion

        #region Public Static Properties
        public static uint PlayerFactionID = 0; // Must always be set prior to use.
        public static uint NeutralFactionID = 1; // Must always be set prior to use.
        #endregion

        #region Public Properties
        /// <summary>
        /// Members and DeceasedMembers hand out the live dictionaries, so callers that change them
        /// bypass AddMember and the highest-population tracking.
        /// </summary>
        public uint ID { get { return mID; } }
        public FactionDef FactionDef { get { return mFactionDef; } }
        public string Name { get { return mName; } }
        public Dictionary<uint, Character> Members { get { return mMembers; } }
        public Dictionary<uint, CharacterHistory> DeceasedMembers { get { return mDeceasedMembers; } }
        public int HighestPopulation { get { return mHighestPopulation; } }
        public uint PopulationCap { get { return mPopulationCap; } set { mPopulationCap = value; } }
        public float Distance { get { return mDistance; } }
        public Character PlayerEnvoy { get { return mPlayerEnvoy; } set { mPlayerEnvoy = value; } }
        public Ambassador Ambassador { get { return mAmbassador; } set { mAmbassador = value; } }
        public MarketStallGoods PlayerGoods { get { return mPlayerGoods; } }
        public MerchantGoods FactionGoods { get { return mFactionGoods; } }
        #endregion

        #region Serialization
        /// <summary>
        /// Second loading step, run after all entities and histories exist. It relies on
        /// mDeceasedMemberIDs, which only the reading constructor fills, so it only belongs to
        /// loaded factions. A deceased ID is stored with whatever History returns for it. Envoy and
        /// ambassador IDs equal to GameEntity.INVALID leave those references null.
        /// </summary>
        public virtual void OnSerializationComplete()
        {
            var historyManager = GnomanEmpire.Instance.Region.Fortress.HistoryManager;
            foreach (uint ID in mDeceasedMemberIDs)
                mDeceasedMembers.Add(ID, historyManager.History(ID));
            if (mPlayerEnvoyID != GameEntity.INVALID)
                mPlayerEnvoy = GnomanEmpire.Instance.EntityManager.Entity(mPlayerEnvoyID) as Character;
            if (mAmbassadorID != GameEntity.INVALID)
                mAmbassador = GnomanEmpire.Instance.EntityManager.Entity(mAmbassadorID) as Ambassador;

            // Friendly civilisations from saves before 46 and merchants from saves before 48 get
            // their goods rebuilt with GenerateGoods, replacing whatever was read.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 46 && mFactionDef.Type == FactionType.FriendlyCiv)
            {
                GenerateGoods();
            }
            if (GnomanEmpire.Instance.LoadingSaveVersion < 48 && mFactionDef.Type == FactionType.Merchant)
            {
                GenerateGoods();
            }

            GnomanEmpire.Instance.Region.OnDayChange += DayChangeHandler;
            GnomanEmpire.Instance.Region.OnSeasonChange += SeasonChangeHandler;
            GnomanEmpire.Instance.Region.OnDayStart += DayStartHandler;
            GnomanEmpire.Instance.Region.OnNightStart += NightStartHandler;
        }

        /// <summary>
        /// Always writes the newest layout, including the envoy type prefix, the ambassador ID and
        /// the goods presence flags, so a file written here is read through the version 61
        /// branches. The definition is written by its ID, which the reading constructor resolves by
        /// name from version 10 on.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(mID);
            writer.Write(mFactionDef.ID);
            writer.Write(mName);
            writer.Write(mFactionRelations.Count);
            foreach (KeyValuePair<uint, float> factionRelation in mFactionRelations)
            {
                writer.Write(factionRelation.Key);
                writer.Write(factionRelation.Value);
            }
            writer.Write(mMembers.Count);
            foreach (KeyValuePair<uint, Character> member in mMembers)
                writer.Write(member.Key);
            writer.Write(mDeceasedMembers.Count);
            // Only the keys are written; the histories themselves are found again through the
            // history manager on load.
            foreach (KeyValuePair<uint, CharacterHistory> member in mDeceasedMembers)
                writer.Write(member.Key);
            writer.Write(mNextSpawnTime);
            writer.Write(mReadyToSpawn);
            writer.Write(mHighestPopulation);
            writer.Write(mPopulationCap);
            writer.Write(mDistance);
            writer.Write(mEnvoys.Count);
            foreach (Envoy envoy in mEnvoys)
            {
                writer.Write((UInt32)envoy.Type);
                envoy.Serialize(writer);
            }
            // A missing reference is written as GameEntity.INVALID, so loading can tell the
            // envoy or ambassador was absent.
            if (mPlayerEnvoy == null)
                writer.Write(GameEntity.INVALID);
            else
                writer.Write(mPlayerEnvoy.ID);
            if (mAmbassador == null)
                writer.Write(GameEntity.INVALID);
            else
                writer.Write(mAmbassador.ID);
            if (mPlayerGoods == null)
                writer.Write(false);
            else
            {
                writer.Write(true);
                mPlayerGoods.Serialize(writer);
            }
            if (mFactionGoods == null)
                writer.Write(false);
            else
            {
                writer.Write(true);
                mFactionGoods.Serialize(writer);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Puts the counter back to the same starting value as its initializer, so IDs handed out
        /// after a reset begin at 35 again.
        /// </summary>
        public static void ResetFactionID()
        {
            sFactionID = 35;
        }

        /// <summary>
        /// Called every frame with elapsed time dt. Merchant factions return at once and do no
        /// envoy or spawn work here. The loop only advances i when no envoy was removed, because
        /// RemoveAt shifts the next envoy into slot i.
        /// </summary>
        public virtual void Update(float dt)
        {
            if (mFactionDef.Type == FactionType.Merchant)
                return;
            GnomanEmpire.Instance.Region.TotalTime();
            for (int i = 0; i < mEnvoys.Count; )
            {
                Envoy envoy = mEnvoys[i];
                // Envoy.Update returning true is what triggers the state handling. For OnLocation,
                // EnvoyIsOnLocation decides whether the envoy is removed; for Lost, the envoy is
                // removed only when EnvoyHasReturned agrees.
                if (envoy.Update(dt))
                {
                    switch (envoy.State)
                    {
                        case EnvoyState.OnLocation:
                            if (EnvoyIsOnLocation(envoy))
                            {
                                mEnvoys.RemoveAt(i);
                                continue;
                            }
                            break;
                        case EnvoyState.Lost:
                            if (!EnvoyHasReturned(envoy))
                                continue;
                            mEnvoys.RemoveAt(i);
                            continue;
                    }
                }
                ++i;
            }
            // The spawn timer only runs down while no envoys are out. For example, with
            // mNextSpawnTime at 5 and dt at 0.5, ten frames with an empty list take it to zero,
            // and the next one makes it negative.
            if (mEnvoys.Count == 0)
                mNextSpawnTime -= dt;
            if (mReadyToSpawn)
            {
                if (mNextSpawnTime < 0.0f)
                {
                    // Subterranean factions run the underground routine and player civilisations
                    // the neutral arrival routine; enemy factions have no branch here.
                    if (mFactionDef.Type == FactionType.Subteranean)
                        UndergroundSpawn();
                    else if (mFactionDef.Type == FactionType.PlayerCiv)
                        NeutralSpawn();
                    else if (mFactionDef.Type == FactionType.Merchant)
                    {
                        if (mAmbassador != null)
                        {
                            CreateMerchantEnvoy(0.0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only envoys that are both empty and in the Dismissed state. The index stays put
        /// after each removal, for the same shift reason as in Update.
        /// </summary>
        private void RemoveArrivedDismissedEnvoys()
        {
            for (int i = 0; i < mEnvoys.Count; )
            {
                if (mEnvoys[i].MemberCount == 0)
                {
                    if (mEnvoys[i].State == EnvoyState.Dismissed)
                    {
                        mEnvoys.RemoveAt(i);
                        continue;
                    }
                }
                ++i;
            }
        }

        /// <summary>
        /// Two uniform picks: first a squad from the definition, then a class within that squad.
        /// Either throws if the list it picks from is empty.
        /// </summary>
        public Character SpawnRandomMember(Vector3 pos, BehaviorType behaviorType = BehaviorType.Default)
        {
            Random rand = GnomanEmpire.Instance.Rand;
            SquadDef squadDef = mFactionDef.Squads[rand.Next(0, mFactionDef.Squads.Count)];
            return SpawnMember(pos, squadDef.Classes[rand.Next(0, squadDef.Classes.Count)], behaviorType);
        }

        /// <summary>
        /// Every member spawned into the player faction gets PlayerCharacter behaviour, whatever
        /// behaviorType says. The profession only allows the class's starting skills. Items are
        /// generated before SpawnEntityImmediate, so the character enters the world already
        /// carrying or wearing them.
        /// </summary>
        public virtual Character SpawnMember(Vector3 pos, RaceClassDef raceClassDef,
            BehaviorType behaviorType = BehaviorType.Default)
        {
            Character character = new Character(pos, raceClassDef, mID);
            if (mID == PlayerFactionID)
                character.SetBehavior(BehaviorType.PlayerCharacter);
            else
                character.SetBehavior(behaviorType);

            Profession profession = new Profession(raceClassDef.Name);
            // Add skills to profession that are starting skills that belong to you, not things you are bad at
            foreach (StartingSkillDef startingSkill in raceClassDef.Skills)
                profession.AllowedSkills.AddSkill(startingSkill.Skill);
            character.Mind.Profession = profession;

            GenerateStartingItems(character);

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(character);

            return character;
        }

        /// <summary>
        /// For each starting-item group one ID is chosen by weight. For example, with weights 1 and
        /// 3 the total is 4; a roll of 2.5 passes the first cumulative bound of 1 and stops at 4,
        /// giving the second item. If the group is empty or every weight is zero, nothing is chosen
        /// and no item is made.
        /// </summary>
        protected void GenerateStartingItems(Character character)
        {
            Random rand = GnomanEmpire.Instance.Rand;

            string itemID;
            foreach (StartingItemDef itemDef in character.RaceClassDef.StartingItems)
            {
                float totalWeight = 0.0f;
                foreach (StartingItem item in itemDef.IDs)
                    totalWeight += item.Weight;
                float randomValue = (float)rand.NextDouble() * totalWeight, currentWeight = 0.0f;
                itemID = "";
                foreach (StartingItem item in itemDef.IDs)
                {
                    currentWeight += item.Weight;
                    if (randomValue < currentWeight)
                    {
                        itemID = item.ItemID;
                        break;
                    }
                }
                if (itemID != "")
                {
                    // Items are made at Poor quality on the character's tile. Player-faction items
                    // are also registered with the fortress. Items whose definition has an equip
                    // slot are equipped, the rest are carried.
                    Item newItem = GnomanEmpire.Instance.World.AIDirector.GenerateItem
                        (character.Position, itemID, itemDef.MaterialID, ItemQuality.Poor);
                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(newItem);
                    if (mID == PlayerFactionID)
                    {
                        GnomanEmpire.Instance.Fortress.AddItem(newItem);
                    }
                    ItemDef newItemDef = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);
                    if (newItemDef.EquipSlot != EquipmentType.None)
                        character.EquipItem(newItem);
                    else
                        character.PickupItem(newItem);
                }
            }
        }

        /// <summary>
        /// Called when an arriving envoy's timer runs out. Returning true removes the envoy from
        /// the list. A merchant envoy stalled by MerchantSpawn stays in the list; otherwise it is
        /// removed, even if no merchant appeared.
        /// </summary>
        protected virtual bool EnvoyIsOnLocation(Envoy envoy)
        {
            switch (envoy.Type)
            {
                case EnvoyType.Merchant:
                    bool entryFound = EntryPositionFound();
                    MerchantSpawn(envoy);
                    return entryFound;
                case EnvoyType.Ambassador:
                    return AmbassadorSpawn(envoy);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The base class always agrees that a lost envoy has returned; overriding types can keep
        /// it in the list by returning false.
        /// </summary>
        protected virtual bool EnvoyHasReturned(Envoy envoy)
        {
            return true;
        }

        /// <summary>
        /// The arrival time is the region's total time plus mDistance plus additionalTime. The
        /// envoy's strength is PlayerSpawnStrength at the moment of creation. Each call also resets
        /// the spawn timer to a random 12 to 24.
        /// </summary>
        protected void CreateMerchantEnvoy(float additionalTime = 0.0f)
        {
            mEnvoys.Add(new Envoy(EnvoyType.Merchant,
                GnomanEmpire.Instance.Region.TotalTime() + mDistance + additionalTime,
                PlayerSpawnStrength(), EnvoyState.Departing));
            mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(12.0f, 24.0f);
        }

        /// <summary>
        /// Same arrival formula as CreateMerchantEnvoy, but it rolls a much longer follow-up timer
        /// of 120 to 240.
        /// </summary>
        protected void CreateAmbassadorEnvoy(float additionalTime = 0.0f)
        {
            mEnvoys.Add(new Envoy(EnvoyType.Ambassador,
                GnomanEmpire.Instance.Region.TotalTime() + mDistance + additionalTime,
                PlayerSpawnStrength(), EnvoyState.Departing));
            mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(120.0f, 240.0f);
        }

        public bool IsAmbassadorEnRoute()
        {
            foreach (Envoy envoy in mEnvoys)
                if (envoy.Type == EnvoyType.Ambassador)
                    return true;
            return false;
        }

        /// <summary>
        /// Only the first ambassador envoy in the list is checked; its state alone decides the
        /// answer.
        /// </summary>
        public bool IsAmbassadorDismissed()
        {
            foreach (Envoy envoy in mEnvoys)
                if (envoy.Type == EnvoyType.Ambassador)
                    if (envoy.State == EnvoyState.Dismissed)
                        return true;
                    else
                        return false;
            return false;
        }

        /// <summary>
        /// Does nothing while an ambassador is present. Otherwise the ambassador is scheduled 10
        /// after its travel time and a merchant 3 to 12 after its own. The merchant call runs
        /// second, so its 12 to 24 roll is the spawn timer that remains.
        /// </summary>
        public void HostAmbassador()
        {
            if (mAmbassador != null)
                return;
            CreateAmbassadorEnvoy(10.0f);
            CreateMerchantEnvoy(GnomanEmpire.Instance.RandomInRange(3.0f, 12.0f));
        }

        /// <summary>
        /// The player's offer has to reach at least the faction's offer amount before the player
        /// goods' own CanTrade check is asked. Both goods objects have to exist.
        /// </summary>
        public bool CanSendMerchant()
        {
            if (mPlayerGoods.YourOfferAmount < mFactionGoods.OfferAmount)
                return false;
            return mPlayerGoods.CanTrade();
        }

        /// <summary>
        /// Clears the chosen envoy and cancels both sides of the pending trade together, so the two
        /// goods objects stay in step.
        /// </summary>
        public void CancelSendingMerchant()
        {
            mPlayerEnvoy = null;
            mPlayerGoods.CancelTrade();
            mFactionGoods.CancelTrade();
        }

        /// <summary>
        /// Picks the goods from attack squads sorted strongest first. It takes the first squad
        /// whose BaseCombatValue is below the current PlayerSpawnStrength, or the weakest squad if
        /// none is. For example, with values 10, 5 and 2, a strength of 6 picks 5 and a strength of
        /// 1 picks 2. The goods come from one random class of that squad. With no attack squads
        /// both sides get empty goods.
        /// </summary>
        public void GenerateGoods()
        {
            mPlayerGoods = null;
            mFactionGoods = null;

            // Sort squads by their distance from the strength, set unit to first squad that has strength less
            // than the target
            SquadDef squadDef = null;
            // The variance inside PlayerSpawnStrength makes the chosen squad random near the squad
            // thresholds, even for the same fortress.
            float strength = PlayerSpawnStrength();
            var sortedSquads = mFactionDef.Squads;
            var eligibleSquads = sortedSquads.Where(squad => squad.Type == SquadType.Attack);
            List<SquadDef> potentialSquads = eligibleSquads.OrderByDescending(delegate(SquadDef squad)
                { return squad.BaseCombatValue; }).ToList();

            if (potentialSquads.Count == 0)
            {
                mPlayerGoods = new MarketStallGoods();
                mFactionGoods = new MerchantGoods(new TradeGood[0], new TradeModifier[0]);
                return;
            }

            foreach (SquadDef potentialSquad in potentialSquads)
            {
                if (potentialSquad.BaseCombatValue < strength)
                {
                    squadDef = potentialSquad;
                    break;
                }
            }

            if (squadDef == null)
                squadDef = potentialSquads[potentialSquads.Count - 1];

            Random rand = GnomanEmpire.Instance.Rand;

            RaceClassDef raceClassDef = squadDef.Classes[rand.Next(squadDef.Classes.Count)];
            mPlayerGoods = new MarketStallGoods();
            mFactionGoods = new MerchantGoods(raceClassDef.TradeGoods, raceClassDef.TradeModifiers);
        }

        /// <summary>
        /// GiveTribute, Threaten and StealingItem do nothing in the base class; derived faction
        /// types supply the behaviour.
        /// </summary>
        public virtual void GiveTribute(float amount)
        {
        }

        public virtual void Threaten(float amount)
        {
        }

        public virtual bool StealingItem(Character character)
        {
            return false;
        }

        /// <summary>
        /// Returns the exit position of the first envoy that lists the character. A vector of -1 on
        /// every axis means the character belongs to no envoy.
        /// </summary>
        public Vector3 EnvoyExitPos(Character character)
        {
            foreach (Envoy envoy in mEnvoys)
                if (envoy.ContainsMember(character.ID))
                    return envoy.ExitPos;
            return new Vector3(-1);
        }

        /// <summary>
        /// Maps an older goblin squad index onto the newer layout and sets the class index to 0.
        /// For example, squads 2, 3, 7 and 8 all become squad 2, and 14 becomes 8. Any index from
        /// 15 up falls to the default and both values stay as they were.
        /// </summary>
        public static void ConvertGoblinIndices(ref int squadIndex, ref int raceClassIndex)
        {
            switch (squadIndex)
            {
                default:
                    return;
                case 0:
                    squadIndex = 0;
                    raceClassIndex = 0;
                    return;
                case 1:
                    squadIndex = 1;
                    raceClassIndex = 0;
                    return;
                case 2:
                case 3:
                case 7:
                case 8:
                    squadIndex = 2;
                    raceClassIndex = 0;
                    return;
                case 4:
                    squadIndex = 3;
                    raceClassIndex = 0;
                    return;
                case 5:
                case 9:
                    squadIndex = 4;
                    raceClassIndex = 0;
                    return;
                case 6:
                case 10:
                    squadIndex = 5;
                    raceClassIndex = 0;
                    return;
                case 11:
                case 12:
                    squadIndex = 6;
                    raceClassIndex = 0;
                    return;
                case 13:
                    squadIndex = 7;
                    raceClassIndex = 0;
                    return;
                case 14:
                    squadIndex = 8;
                    raceClassIndex = 0;
                    return;
            }
        }

        /// <summary>
        /// Only class index 1 is remapped, to squad 1 with class 0; every other pair is left
        /// unchanged.
        /// </summary>
        public static void ConvertBeetleIndices(ref int squadIndex, ref int raceClassIndex)
        {
            if (raceClassIndex == 1)
            {
                squadIndex = 1;
                raceClassIndex = 0;
            }
        }

        /// <summary>
        /// Squads 0 and 1 are folded into squad 0 with class 0, and higher squads are left
        /// unchanged.
        /// </summary>
        public static void ConvertSubteraneanIndices(ref int squadIndex, ref int raceClassIndex)
        {
            if (squadIndex == 0 || squadIndex == 1)
            {
                squadIndex = 0;
                raceClassIndex = 0;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// While hostiles are on the map the envoy's arrival is stalled by 10 and it stays in the
        /// list. When SpawnAmbassador fails it has already sent the envoy home, so false here just
        /// keeps the envoy. On success the ambassador is stored, a notification is posted, and if
        /// the PauseOnMerchants setting is on the game pauses and the camera moves to the
        /// ambassador.
        /// </summary>
        private bool AmbassadorSpawn(Envoy envoy)
        {
            NotificationManager notificationManager = GnomanEmpire.Instance.World.NotificationManager;
            if (!EntryPositionFound())
            {
                envoy.StallArrival(10.0f);
                return false;
            }

            Ambassador ambassador = SpawnAmbassador(envoy);

            // If no high ranking member of the faction is in the game at the moment, don't spawn
            if (ambassador == null)
                return false;

            mAmbassador = ambassador;
            notificationManager.AddNotification(
                string.Format("{0} has arrived. You may establish trade.", Name),
                ambassador.Position, true);
            if (GnomanEmpire.Instance.Settings.PauseOnMerchants)
            {
                GnomanEmpire.Instance.World.Paused.Value = true;
                GnomanEmpire.Instance.Camera.MoveTo(ambassador.Position, true);
            }
            return true;
        }

        /// <summary>
        /// Factions of the player, neutral and merchant types are skipped. For every other faction
        /// the player treats as hostile, a single member that is not off the map is enough to block
        /// arrivals.
        /// </summary>
        private bool EntryPositionFound()
        {
            AIDirector aiDirector = GnomanEmpire.Instance.World.AIDirector;
            foreach (KeyValuePair<uint, Faction> factionNumber in aiDirector.Factions)
            {
                switch (factionNumber.Value.FactionDef.Type)
                {
                    case FactionType.PlayerCiv:
                    case FactionType.Neutral:
                    case FactionType.Merchant:
                        continue;
                }
                if (aiDirector.PlayerFaction.IsHostile(factionNumber.Key))
                    foreach (KeyValuePair<uint, Character> member in factionNumber.Value.Members)
                        if (!member.Value.IsOffMap)
                            return false;
            }
            return true;
        }

        /// <summary>
        /// While hostiles are present the arrival is stalled by 20. Otherwise a merchant is placed;
        /// the envoy records the merchant's ID so later death or departure can be traced back to
        /// it. When placement fails nothing is added here.
        /// </summary>
        private void MerchantSpawn(Envoy envoy)
        {
            NotificationManager notificationManager = GnomanEmpire.Instance.World.NotificationManager;
            if (!EntryPositionFound())
            {
                envoy.StallArrival(20.0f);
                return;
            }

            Character merchant = FindMarketStallForMerchant(envoy);
            if (merchant != null)
            {
                envoy.AddMember(merchant.ID);
                notificationManager.AddNotification(
                    string.Format("A {0} has arrived.", Name),
                    merchant.Position, true);
                if (GnomanEmpire.Instance.Settings.PauseOnMerchants)
                {
                    GnomanEmpire.Instance.World.Paused.Value = true;
                    GnomanEmpire.Instance.Camera.MoveTo(merchant.Position, true);
                }
            }
        }

        /// <summary>
        /// Only market stalls with no merchant count as vacant, and one of them is chosen at
        /// random. With none free, the merchant is spawned without a stall at the map edge.
        /// </summary>
        private Character FindMarketStallForMerchant(Envoy envoy)
        {
            List<MarketStall> vacantMarketStalls = new List<MarketStall>();
            List<Workshop> workshops = GnomanEmpire.Instance.Fortress.Workshops;
            foreach (Workshop workshop in workshops)
            {
                MarketStall stall = workshop as MarketStall;
                if (stall != null)
                {
                    if (stall.Merchant == null)
                        vacantMarketStalls.Add(stall);
                }
            }
            if (vacantMarketStalls.Count == 0)
                return SpawnMerchant(null, envoy); // Spawn Merchant at map edge
            Random rand = GnomanEmpire.Instance.Rand;
            return SpawnMerchant(vacantMarketStalls[rand.Next(vacantMarketStalls.Count)], envoy);
        }

        /// <summary>
        /// Sorts ambassador squads strongest first and then takes the last one, so the squad with
        /// the lowest combat value is always chosen. Without an ambassador squad, or without a
        /// reachable map edge, the envoy is sent back over mDistance and null is returned.
        /// Ambassadors get a random personal name from their race's language and are added with
        /// SpawnEntity, not the immediate variant.
        /// </summary>
        public Ambassador SpawnAmbassador(Envoy envoy)
        {
            SquadDef squadDef = null;
            var eligibleSquads = mFactionDef.Squads.Where(squad => squad.Type == SquadType.Ambassador);
            List<SquadDef> potentialSquads = eligibleSquads.OrderByDescending(delegate(SquadDef squad)
                { return squad.BaseCombatValue; }).ToList();

            if (potentialSquads.Count == 0)
            {
                envoy.Return(mDistance);
                return null;
            }

            squadDef = potentialSquads[potentialSquads.Count - 1];

            Random rand = GnomanEmpire.Instance.Rand;
            Vector3 pos = FindRegionEntryPosition();
            // -Vector3.One is the sentinel FindRegionEntryPosition returns when no edge tile
            // qualifies.
            if (pos == -Vector3.One)
            { // Can't find the edge of the map.
                envoy.Return(mDistance);
                NotificationManager notificationManager = GnomanEmpire.Instance.World.NotificationManager;
                notificationManager.AddNotification(string.Format("{0} arrived. {1} does not like you.", Name,
                    GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name), true);
                return null;
            }
            RaceClassDef raceClassDef = squadDef.Classes[rand.Next(squadDef.Classes.Count)];
            Ambassador ambassador = new Ambassador(pos, raceClassDef, mID);
            ambassador.SetBehavior(BehaviorType.Ambassador);
            ambassador.History.SetName(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomPersonName
                (ambassador.RaceDef.LanguageID, ambassador.History.Gender));

            Profession profession = new Profession(ambassador.RaceClassDef.Name);
            ambassador.Mind.Profession = profession;

            GnomanEmpire.Instance.EntityManager.SpawnEntity(ambassador);
            return ambassador;
        }

        /// <summary>
        /// Chooses the strongest merchant squad below the envoy's stored strength, and falls back
        /// to the weakest one when none is below it. The merchant is tied to the given stall, which
        /// may be null. As in SpawnAmbassador, a missing edge position sends the envoy back over
        /// mDistance.
        /// </summary>
        public Character SpawnMerchant(MarketStall marketStall, Envoy envoy)
        {
            SquadDef squadDef = null;
            var eligibleSquads = mFactionDef.Squads.Where(squad => squad.Type == SquadType.Merchant);
            List<SquadDef> potentialSquads = eligibleSquads.OrderByDescending(delegate(SquadDef squad)
                { return squad.BaseCombatValue; }).ToList();

            foreach (SquadDef potentialSquad in potentialSquads)
            {
                if (potentialSquad.BaseCombatValue < envoy.Strength)
                {
                    squadDef = potentialSquad;
                    break;
                }
            }

            if (squadDef == null)
                squadDef = potentialSquads[potentialSquads.Count - 1];

            Random rand = GnomanEmpire.Instance.Rand;
            Vector3 pos = FindRegionEntryPosition();
            if (pos == -Vector3.One)
            { // Can't find the edge of the map.
                envoy.Return(mDistance);
                NotificationManager notificationManager = GnomanEmpire.Instance.World.NotificationManager;
                notificationManager.AddNotification(string.Format("{0} arrived. {1} does not like you.", Name,
                    GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name), true);
                return null;
            }

            Merchant merchant = new Merchant(pos, squadDef.Classes[rand.Next(squadDef.Classes.Count)], mID);
            merchant.SetBehavior(BehaviorType.Default);
            merchant.SetMarketStall(marketStall);

            Profession profession = new Profession(merchant.RaceClassDef.Name);
            merchant.Mind.Profession = profession;

            GnomanEmpire.Instance.EntityManager.SpawnEntity(merchant);

            return merchant;
        }

        /// <summary>
        /// Follows the same steps as SpawnMember, but builds a Golem from the given parts list, so
        /// behaviour, profession and starting items are set the same way.
        /// </summary>
        protected virtual Golem SpawnGolem(Vector3 pos, RaceClassDef raceClassDef,
            List<Item> parts, BehaviorType behaviorType = BehaviorType.Default)
        {
            Golem character = new Golem(pos, parts, raceClassDef, mID);
            if (mID == PlayerFactionID)
                character.SetBehavior(BehaviorType.PlayerCharacter);
            else
                character.SetBehavior(behaviorType);

            Profession profession = new Profession(raceClassDef.Name);
            // Add skills to profession that are starting skills that belong to you, not things you are bad at
            foreach (StartingSkillDef startingSkill in raceClassDef.Skills)
                profession.AllowedSkills.AddSkill(startingSkill.Skill);
            character.Mind.Profession = profession;

            GenerateStartingItems(character);

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(character);

            return character;
        }

        /// <summary>
        /// Builds a golem from a character. Iron or steel characters get Automaton items as parts
        /// and every other material gets Bar items, each made in the character's first template
        /// material. One part is spawned for every body part of the Gnome body, counted
        /// recursively. The golem takes its class from the first class of this faction's first
        /// squad and inherits the character's history, and notification references are moved from
        /// the old history to the new one.
        /// </summary>
        public Golem ConvertCharacterToGolem(Character character)
        {
            string material = character.TemplateMaterialIDs[0];
            string itemID = "";
            if (material == Material.Iron.ToString() || material == Material.Steel.ToString())
            {
                itemID = ItemID.Automaton.ToString();
            }
            else
            {
                itemID = ItemID.Bar.ToString();
            }
            AIDirector aiDirector = GnomanEmpire.Instance.World.AIDirector;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            // Need to create enough items so there's a limb for every single piece of the body.
            BodyDef body = gameDefs.BodyDef(gameDefs.RaceDef(RaceID.Gnome.ToString()).BodyID);
            uint partsNeeded = body.MainBody.RecursivePartsQuantity();
            var golemParts = new List<Item>();
            for (uint i = 0; i < partsNeeded; ++i)
            {
                var item = aiDirector.GenerateItem(character.Position, itemID, material, ItemQuality.Poor);
                entityManager.SpawnEntityImmediate(item);
                golemParts.Add(item);
            }

            RaceClassDef raceClassDef = mFactionDef.Squads[0].Classes[0];
            raceClassDef.TemplateMaterialIDs = new String[] { golemParts[0].MaterialID };
            Golem golem = SpawnGolem(character.Position, raceClassDef, golemParts, BehaviorType.PlayerCharacter);
            var notificationManager = GnomanEmpire.Instance.World.NotificationManager;
            notificationManager.UpdateHistoryReferences(character.History, golem.History);
            golem.History.ConvertHistory(character.History);

            golem.History.SetRaceClassDef(mFactionDef.Squads[0].Classes[0]);

            return golem;
        }

        /// <summary>
        /// Uses the first class of the first Automaton squad; with no such squad the indexing
        /// throws. The template materials come from the item's history. If the item holds a core of
        /// the configured core type, the deceased history stored under the core's AutomatonID is
        /// brought back, the core's mind is attached to the new body, and that entry is removed
        /// from mDeceasedMembers.
        /// </summary>
        public Automaton SpawnAutomaton(Vector3 position, Item automatonItem)
        {
            var squads = mFactionDef.Squads.Where(s => s.Type == SquadType.Automaton).ToList();

            RaceClassDef raceClassDef = squads[0].Classes[0];
            string[] templateMaterialIDs;
            automatonItem.History.FillTemplateMaterials(out templateMaterialIDs);
            raceClassDef.TemplateMaterialIDs = templateMaterialIDs;
            var automaton = new Automaton(position, automatonItem, raceClassDef, mID);
            automaton.History.SetRaceClassDef(raceClassDef);

            automaton.SetBehavior(BehaviorType.Automaton);

            Profession profession = new Profession(raceClassDef.Name);
            // Add skills to profession that are starting skills that belong to you, not things you are bad at
            foreach (StartingSkillDef startingSkill in raceClassDef.Skills)
                profession.AllowedSkills.AddSkill(startingSkill.Skill);
            automaton.Mind.Profession = profession;

            // Setup history and personallity
            String coreType = GnomanEmpire.Instance.GameDefs.AutomatonSettings.CoreItemID;
            foreach (Item item in automatonItem.History.Components)
            {
                if (item.ItemID == coreType)
                {
                    var core = item as AutomatonCore;
                    if (core == null)
                        break;
                    // The dictionary indexer throws if the core's AutomatonID is not among this
                    // faction's deceased members.
                    automaton.History = mDeceasedMembers[core.AutomatonID];
                    automaton.History.Ressurrect();
                    automaton.Mind = core.AutomatonMind;
                    automaton.Mind.SetCharacter(automaton);

                    mDeceasedMembers.Remove(core.AutomatonID);
                    break;
                }
            }

            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(automaton);
            return automaton;
        }

        /// <summary>
        /// Player civilisations are set to 100 in both directions with the player faction, and
        /// subterranean and enemy civilisations to -100. Every other type keeps the default
        /// relation.
        /// </summary>
        private void SetupFactionRelations()
        {
            FactionType type = mFactionDef.Type;
            switch (type)
            {
                case FactionType.PlayerCiv:
                    GnomanEmpire.Instance.World.AIDirector.PlayerFaction.SetFactionRelation(mID, 100.0f);
                    SetFactionRelation(PlayerFactionID, 100.0f);
                    break;
                case FactionType.Subteranean:
                case FactionType.EnemyCiv:
                    GnomanEmpire.Instance.World.AIDirector.PlayerFaction.SetFactionRelation(mID, -100.0f);
                    SetFactionRelation(PlayerFactionID, -100.0f);
                    break;
            }
        }

        /// <summary>
        /// Player civilisations use the player formula. Neutral factions return 99 while they have
        /// fewer than 2 members, and 0 after that. Every other type starts from EnemySpawnStrength
        /// and subtracts the class combat value of each living member, so a faction already on the
        /// map sends less.
        /// </summary>
        protected virtual float SpawnStrength()
        {
            if (mFactionDef.Type == FactionType.PlayerCiv)
                return PlayerSpawnStrength();
            if (mFactionDef.Type == FactionType.Neutral)
            {
                if (mMembers.Count < 2)
                    return 99.0f;
                return 0.0f;
            }
            float strength = EnemySpawnStrength();
            foreach (KeyValuePair<uint, Character> member in mMembers)
                strength -= member.Value.RaceClassDef.BaseCombatValue;
            return strength;
        }

        /// <summary>
        /// Returns the current strength available for this spawn, taking
        /// into account the current wealth of the fortress.  The greater
        /// the current wealth, the higher the available strength.
        /// The worth of the great hall is added to the wealth, and when
        /// modified, the strength is reduced by the current population.
        /// </summary>
        public static float PlayerSpawnStrength(bool modified = true, bool applyVariance = true)
        {
            // Wealth plus the great hall's worth drives the strength. For example, at a combined
            // 10000, 10000 to the power 0.84 is about 2291, times 0.0028 is about 6.41, and 10000
            // divided by 86.41 is about 115.7, so the base strength is about 116.7. Variance then
            // multiplies that by a random factor between 0.9 and 1.1.
            GnomanEmpire instance = GnomanEmpire.Instance;
            Fortress fortress = instance.Fortress;
            float totalWealth = fortress.TotalWealth;
            float totalGreatHallWealth = null == fortress.RoomManager.GreatHall ? 
                0.0f : fortress.RoomManager.GreatHall.TotalWorth();
            float totalStrength = totalWealth + totalGreatHallWealth;
            float exponentialMultiplier = 0.0028f;
            float exponentialComponent = exponentialMultiplier * (float)Math.Pow(totalStrength, 0.84);
            float potentialPopulation = totalStrength / (80.0f + exponentialComponent);
            float strength = 1.0f + potentialPopulation;
            if (applyVariance)
                strength = instance.RandomInRange(strength * 0.9f, strength * 1.1f);
            // The modified value subtracts the current population and, when a cap is set, limits
            // growth to the free room under that cap. For example, with 20 members and a strength
            // of 96.7 the result is 76.7. With a cap of 50 the sum 20 + 76.7 is over 50, so the
            // result becomes 30.
            if (modified)
            {
                World world = instance.World;
                AIDirector aiDirector = world.AIDirector;
                strength -= aiDirector.PlayerFaction.Members.Count;
                if (aiDirector.PlayerFaction.PopulationCap != 0)
                {
                    if (aiDirector.PlayerFaction.Members.Count + Math.Max(strength, 1.0f)
                        > aiDirector.PlayerFaction.PopulationCap)
                        strength = aiDirector.PlayerFaction.PopulationCap -
                            aiDirector.PlayerFaction.Members.Count;
                }
            }
            return strength;
        }

        /// <summary>
        /// Almost linear in wealth: 50 plus an eighth of the wealth, plus a tiny fraction term. For
        /// example, at 8000 wealth the fraction is 0.08 / 9800, close to zero, so the result is
        /// about 1050. At zero wealth it is exactly 50.
        /// </summary>
        protected static float EnemySpawnStrength()
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            float totalWealth = fortress.TotalWealth;
            float exponentialMultiplier = 0.00001f * totalWealth;
            float untappedWealth = 0.125f * totalWealth;
            float strength = (exponentialMultiplier / (1800.0f + totalWealth)) +
                untappedWealth + 50.0f;
            return strength;
        }

        /// <summary>
        /// A neutral arrival. The strength is truncated to an integer count with a minimum of 1, a
        /// notification is posted at the entry point, and with the PauseOnGnomads setting a group
        /// over 50 pauses the game. mReadyToSpawn is cleared before the loop, so a single call
        /// spawns a single group.
        /// </summary>
        private void NeutralSpawn()
        {
            Vector3 pos = FindRegionEntryPosition();
            if (pos == -Vector3.One)
                return;
            float strength = SpawnStrength();
            int counter = Math.Max((int)strength, 1);
            StringBuilder details = new StringBuilder();
            if (counter == 1)
                details.AppendFormat("{0} of them", counter);
            else
                details.AppendFormat("{0} of them", counter);
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(details.ToString(), pos, true);
            if (counter > 50)
                if (GnomanEmpire.Instance.Settings.PauseOnGnomads)
                {
                    GnomanEmpire.Instance.World.Paused.Value = true;
                    GnomanEmpire.Instance.Camera.MoveTo(pos, true);
                }
            mReadyToSpawn = false;
            // Undesirable squads are walked strongest first and squadNum never goes back. Each
            // pass skips squads worth more than the remaining count, then spends the combat value
            // of one random class. For example, with a count of 5 and squads worth 3 and 1, class
            // values equal to their squads give 3, then 1, then 1. The loop also stops as soon as
            // no squad fits.
            List<SquadDef> squads = mFactionDef.Squads.Where(squad => squad.Type == SquadType.Undesirable)
                .OrderByDescending(squad => squad.BaseCombatValue).ToList();
            int squadNum = 0;
            while (counter > 0)
            {
                while (squadNum < squads.Count && counter < squads[squadNum].BaseCombatValue)
                    squadNum += 1;
                if (squadNum >= squads.Count)
                    return;
                SquadDef squadDef = squads[squadNum];
                RaceClassDef raceClassDef = squadDef.Classes[
                    GnomanEmpire.Instance.Rand.Next(squadDef.Classes.Count)];
                counter -= (int)raceClassDef.BaseCombatValue;
                Character character = SpawnMember(pos, raceClassDef, BehaviorType.Default);
            }
        }

        /// <summary>
        /// Runs count rounds, each picking a random squad. An AllClasses squad spawns one of every
        /// class, so the returned list can hold more than count characters. With an empty squad
        /// list the result is empty.
        /// </summary>
        protected List<Character> SpawnFromList(Vector3 pos, int count, List<SquadDef> squads,
            BehaviorType behaviorType = BehaviorType.Default)
        {
            if (squads.Count == 0)
                return new List<Character>();
            List<Character> characters = new List<Character>();
            for (int i = 0; i < count; i += 1)
            {
                SquadDef squadDef = squads[GnomanEmpire.Instance.Rand.Next(squads.Count)];
                if (squadDef.AllClasses)
                    foreach (RaceClassDef raceClassDef in squadDef.Classes)
                        characters.Add(SpawnMember(pos, raceClassDef, behaviorType));
                else
                {
                    RaceClassDef raceClassDef = squadDef.Classes[GnomanEmpire.Instance.Rand.Next(squadDef.Classes.Count)];
                    characters.Add(SpawnMember(pos, raceClassDef, behaviorType));
                }
            }
            return characters;
        }

        /// <summary>
        /// Uses the same strongest-first walk as the other spawn loops, but spends each squad's own
        /// BaseCombatValue. When a subterranean or enemy civilisation with no members gets strength
        /// over 100, the defense song starts. The next spawn is set 6 to 24 ahead and mReadyToSpawn
        /// is cleared. Non-enemy-civ factions hostile to the player then send their members at it.
        /// </summary>
        private void EnemySpawn()
        {
            Vector3 pos = FindRegionEntryPosition();
            if (pos == -Vector3.One)
                return;
            float strength = SpawnStrength();

            if (mFactionDef.Type == FactionType.Subteranean || mFactionDef.Type == FactionType.EnemyCiv)
            {
                if (mMembers.Count == 0)
                {
                    if (strength > 100)
                    {
                        GnomanEmpire.Instance.AudioManager.PlaySong("BGM_Defense.ogg", 0.9f);
                    }
                }
            }

            mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(6.0f, 24.0f);
            mReadyToSpawn = false;

            List<SquadDef> sortedSquads = mFactionDef.Squads
                .OrderByDescending(squad => squad.BaseCombatValue).ToList();
            int squadNum = 0;
            while (strength > 0.0f)
            {
                // The bound uses the definition's squad count, which equals the sorted list's
                // count because the list holds every squad.
                while (squadNum < mFactionDef.Squads.Count && strength < sortedSquads[squadNum].BaseCombatValue)
                    squadNum += 1;
                if (squadNum >= mFactionDef.Squads.Count)
                    break;
                SquadDef squadDef = sortedSquads[squadNum];

                strength -= squadDef.BaseCombatValue;
                if (squadDef.AllClasses)
                {
                    foreach (RaceClassDef raceClassDef in squadDef.Classes)
                        SpawnMember(pos, raceClassDef, BehaviorType.Default);
                }
                else
                    SpawnMember(pos, squadDef.Classes[GnomanEmpire.Instance.Rand.Next(
                        squadDef.Classes.Count)], BehaviorType.Default);
            }
            if (mFactionDef.Type != FactionType.EnemyCiv)
                if (IsHostile(PlayerFactionID))
                {
                    bool collectionsToMake = AttackPlayer();
                }
        }

        /// <summary>
        /// The first member in the dictionary tries to path to each player member in turn. At the
        /// first target it can reach, every other member paths to that same position. False means
        /// there were no members or no target could be reached.
        /// </summary>
        protected bool AttackPlayer()
        {
            if (mMembers.Count == 0)
                return false;
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            Character character = mMembers.First().Value;
            foreach (KeyValuePair<uint, Character> playerMember in playerFaction.Members)
            {
                if (character.PathTo(playerMember.Value.Position))
                {
                    foreach (KeyValuePair<uint, Character> member in mMembers)
                        if (member.Key != character.ID)
                            member.Value.PathTo(playerMember.Value.Position);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least one player member can reach pos; with an empty player faction it is
        /// false.
        /// </summary>
        protected bool CanReachPlayer(Vector3 pos)
        {
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            if (playerFaction.Members.Count == 0)
                return false;
            foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
                if (member.Value.CanReach(pos))
                    return true;
            return false;
        }

        /// <summary>
        /// Makes up to 10 attempts at a random tile on a random edge: column 1, the last column,
        /// row 1 or the last row. After that it scans rows 1 and height-1 across every column, then
        /// columns 1 and width-1 down rows 0 to height-2. A tile qualifies when its ground cell
        /// exists, won't suffocate and is walkable. If none does, the method returns -Vector3.One.
        /// </summary>
        public Vector3 FindRegionEntryPosition()
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = null;
            Vector2 outsideCoords = new Vector2(0);
            Vector3 groundPos = -Vector3.One;
            // Try random positions on the map edges first
            for (int i = 10; i > 0; --i)
            {
                switch (GnomanEmpire.Instance.Rand.Next(4))
                {
                    case 0:
                        outsideCoords.X = 1;
                        outsideCoords.Y = GnomanEmpire.Instance.Rand.Next(map.MapHeight);
                        break;
                    case 1:
                        outsideCoords.X = map.MapWidth - 1;
                        outsideCoords.Y = GnomanEmpire.Instance.Rand.Next(map.MapHeight);
                        break;
                    case 2:
                        outsideCoords.X = GnomanEmpire.Instance.Rand.Next(map.MapWidth);
                        outsideCoords.Y = 1;
                        break;
                    case 3:
                        outsideCoords.X = GnomanEmpire.Instance.Rand.Next(map.MapWidth);
                        outsideCoords.Y = map.MapHeight - 1;
                        break;
                }
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            return groundPos;
            }
            // Then scan the map edges
            for (int x = 0; x < map.MapWidth; x += 1)
            {
                outsideCoords.X = x;
                outsideCoords.Y = 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            return groundPos;
                outsideCoords.Y = map.MapHeight - 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            return groundPos;
            }
            for (int y = 0; y < map.MapHeight - 1; y += 1)
            {
                outsideCoords.X = 1;
                outsideCoords.Y = y;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            return groundPos;
                outsideCoords.X = map.MapWidth - 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            return groundPos;
            }
            return -Vector3.One;
        }

        /// <summary>
        /// Uses the same search order as FindRegionEntryPosition, with one extra rule: the
        /// character must be able to reach the tile. If no edge tile passes, the method returns
        /// -Vector3.One.
        /// </summary>
        public Vector3 FindRegionExitPosition(Character character)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = null;
            Vector2 outsideCoords = new Vector2(0);
            Vector3 groundPos = -Vector3.One;
            // Try random positions on the map edges first
            for (int i = 10; i > 0; --i)
            {
                switch (GnomanEmpire.Instance.Rand.Next(4))
                {
                    case 0:
                        outsideCoords.X = 1;
                        outsideCoords.Y = GnomanEmpire.Instance.Rand.Next(map.MapHeight);
                        break;
                    case 1:
                        outsideCoords.X = map.MapWidth - 1;
                        outsideCoords.Y = GnomanEmpire.Instance.Rand.Next(map.MapHeight);
                        break;
                    case 2:
                        outsideCoords.X = GnomanEmpire.Instance.Rand.Next(map.MapWidth);
                        outsideCoords.Y = 1;
                        break;
                    case 3:
                        outsideCoords.X = GnomanEmpire.Instance.Rand.Next(map.MapWidth);
                        outsideCoords.Y = map.MapHeight - 1;
                        break;
                }
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            if (character.CanReach(groundPos))
                                return groundPos;
            }
            // Then scan the map edges
            for (int x = 0; x < map.MapWidth; x += 1)
            {
                outsideCoords.X = x;
                outsideCoords.Y = 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            if (character.CanReach(groundPos))
                                return groundPos;
                outsideCoords.Y = map.MapHeight - 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            if (character.CanReach(groundPos))
                                return groundPos;
            }
            for (int y = 0; y < map.MapHeight - 1; y += 1)
            {
                outsideCoords.X = 1;
                outsideCoords.Y = y;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            if (character.CanReach(groundPos))
                                return groundPos;
                outsideCoords.X = map.MapWidth - 1;
                groundPos = FindGroundPos(outsideCoords);
                cell = map.GetCell(groundPos);
                if (cell != null)
                    if (!cell.WillSuffocate())
                        if (map.IsWalkable(groundPos))
                            if (character.CanReach(groundPos))
                                return groundPos;
            }
            return -Vector3.One;
        }

        /// <summary>
        /// Both steps run on every call. HowManySpawn overwrites the timer with 10 to 20 whenever
        /// the player has members, replacing the 20 or the AttackRate-based value set by the first
        /// step.
        /// </summary>
        private void UndergroundSpawn()
        {
            CanSpawnUnderground();
            HowManySpawn();
        }

        /// <summary>
        /// Aims at a random player member and offsets 10 to 24 tiles on X and Y, each sign picked
        /// at random, and 25 to 49 in Z. Z grows with depth, as in FindGroundPos. Any failed check
        /// delays the next attempt by 20 but leaves mReadyToSpawn set, so spawning is retried.
        /// </summary>
        private void CanSpawnUnderground()
        {
            Random rand = GnomanEmpire.Instance.Rand;
            Dictionary<uint, Character> members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
            if (members.Values.Count == 0)
            {
                mReadyToSpawn = false;
                return;
            }
            Character character = members.Values.ToList()[rand.Next(members.Values.Count)];
            Vector3 distance = new Vector3(rand.Next(10, 25), rand.Next(10, 25), rand.Next(25, 50));
            if (rand.NextDouble() > 0.5)
                distance.X *= -1;
            if (rand.NextDouble() > 0.5)
                distance.Y *= -1;
            Map map = GnomanEmpire.Instance.Map;
            Vector3 pos = distance + character.Position;
            MapCell cell = map.GetCell(pos);
            if ((cell == null) ||
                (pos.Z <= 0) ||
                (!GnomanEmpire.Instance.World.AIDirector.CanSpawnUnderground(pos)) ||
                (cell.Outside) ||
                (cell.AreEnemiesVisible()) ||
                (!map.IsWalkable(pos)) ||
                (!CanReachPlayer(pos)) ||
                (cell.HasEmbeddedFloor()) ||
                (cell.HasEmbeddedWall()))
            {
                mNextSpawnTime = 20.0f;
                return;
            }
            DifficultySetting difficultySetting = GnomanEmpire.Instance.World.DifficultySettings;
            // For example, an AttackRate of 1 sets the next attempt 5 ahead, and 2 sets it 2.5
            // ahead.
            mNextSpawnTime = 5.0f / difficultySetting.AttackRate;
            mReadyToSpawn = false;
            // The strength grows with depth. For example, with EnemyStrength 1 at Z 30: (30 - 1) /
            // 20 = 1.45, times 4 is 5.8, plus 1 is 6.8.
            float strength = ((difficultySetting.EnemyStrength * pos.Z - 1)
                / 20.0f) * 4 + 1;
            // This is an enemy faction, select a squad
            List<SquadDef> sortedSquads = mFactionDef.Squads.Where(s => s.Type == SquadType.Attack)
                .OrderByDescending(squad => squad.BaseCombatValue).ToList();
            int squadNum = 0;
            while (strength > 0.0f)
            {
                while (squadNum < sortedSquads.Count && strength < sortedSquads[squadNum].BaseCombatValue)
                    squadNum += 1;
                if (squadNum >= sortedSquads.Count)
                    break;
                // A squad containing any class of a race the difficulty settings disallow is
                // skipped entirely, before any of its strength is spent.
                bool fittingSquad = true;
                SquadDef squadDef = sortedSquads[squadNum];
                foreach (RaceClassDef raceClassDef in squadDef.Classes)
                {
                    if (!difficultySetting.IsRaceAllowed(raceClassDef.RaceID))
                    {
                        fittingSquad = false;
                        break;
                    }
                }
                if (!fittingSquad)
                {
                    squadNum += 1;
                    continue;
                }
                strength -= squadDef.BaseCombatValue;
                if (squadDef.AllClasses)
                {
                    foreach (RaceClassDef raceClassDef in squadDef.Classes)
                    {
                        if (difficultySetting.IsRaceAllowed(raceClassDef.RaceID))
                            SpawnMember(pos, raceClassDef, BehaviorType.Default);
                    }
                }
                else
                    SpawnMember(pos, squadDef.Classes[GnomanEmpire.Instance.Rand.Next(
                        squadDef.Classes.Count)], BehaviorType.Default);
            }
            if (IsHostile(PlayerFactionID))
            {
                bool potentialPlans = AttackPlayer();
            }
        }

        /// <summary>
        /// Golems form from loose, unstocked parts. Each golem spawn definition names a part item
        /// and an amount. Parts are grouped by material key, and only groups with at least that
        /// amount can animate. If no golem class is allowed by the difficulty settings, nothing
        /// happens.
        /// </summary>
        private void HowManySpawn()
        {
            Dictionary<uint, Character> members = GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Members;
            if (members.Values.Count == 0)
            {
                mReadyToSpawn = false;
                return;
            }
            mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(10.0f, 20.0f);
            Random rand = GnomanEmpire.Instance.Rand;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            StockManager stockManager = GnomanEmpire.Instance.Region.Fortress.StockManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            DifficultySetting difficultySetting = GnomanEmpire.Instance.World.DifficultySettings;
            var raceClasses = new List<RaceClassDef>();
            var squads = FactionDef.Squads.Where(s => s.Type == SquadType.Golem).ToList();
            foreach (var squadDef in squads)
            {
                foreach (RaceClassDef raceClassDef in squadDef.Classes)
                {
                    if (difficultySetting.IsRaceAllowed(raceClassDef.RaceID))
                        raceClasses.Add(raceClassDef);
                }
            }
            if (raceClasses.Count == 0)
                return;
            GolemSettings golemSettings = gameDefs.GolemSettings;
            List<GolemSpawnDef> golemSpawnDefs = golemSettings.GolemSpawnDefs;
            foreach (GolemSpawnDef golemSpawnDef in golemSpawnDefs)
            {
                Dictionary<string, List<Item>> unstockedPartsPair =
                    stockManager.UnstockedItemsByItemID(golemSpawnDef.ItemID);
                if (unstockedPartsPair != null)
                    foreach (KeyValuePair<string, List<Item>> unstockedParts in unstockedPartsPair)
                        if (unstockedParts.Value.Count >= golemSpawnDef.Amount)
                        {
                            // The argument is the group count relative to the required amount,
                            // scaled by 50. For example, 20 parts against an amount of 10 gives
                            // 100.
                            float distChance = GolemSpawnChance(
                                (int)(unstockedParts.Value.Count * 50 / (float)golemSpawnDef.Amount));
                            // Each round starts from a random part, picks a random allowed golem
                            // class, and asks the stock manager for that many of the nearest
                            // matching parts. If too few are found the loop stops. Otherwise the
                            // golem is built at the part's position in that group's material.
                            while (rand.NextDouble() < distChance
                                && unstockedParts.Value.Count > golemSpawnDef.Amount)
                            {
                                Item furthestPart = unstockedParts.Value[rand.Next(unstockedParts.Value.Count)];
                                RaceClassDef potentialGolem = raceClasses[rand.Next(raceClasses.Count)];

                                BodyDef body = gameDefs.BodyDef(gameDefs.RaceDef(potentialGolem.RaceID).BodyID);
                                uint partsNeeded = body.MainBody.RecursivePartsQuantity();
                                List<Item> golemParts = stockManager.FindClosestItems(furthestPart.Position,
                                    golemSpawnDef.ItemID, partsNeeded, unstockedParts.Key, ItemQuality.Poor,
                                    true, true, true, true);
                                if (golemParts.Count < partsNeeded)
                                    break;
                                RaceClassDef raceClassDef = potentialGolem;
                                raceClassDef.TemplateMaterialIDs = new[] { unstockedParts.Key };
                                Golem golem = SpawnGolem(furthestPart.Position, raceClassDef,
                                    golemParts, BehaviorType.Default);
                                golem.History.SetRaceClassDef(potentialGolem);

                                distChance = GolemSpawnChance((int)(unstockedParts.Value.Count * 50
                                    / (float)golemSpawnDef.Amount));
                            }
                        }
            }
        }

        /// <summary>
        /// Computes 0.000004 times itemCount to the power of -0.0004 times itemCount, plus 0.11029.
        /// For example, at 100 the power term is 100^-0.04, about 0.832, so the result is about
        /// 0.11029. The first term is tiny, so the chance stays near 0.11.
        /// </summary>
        protected float GolemSpawnChance(int itemCount)
        {
            float secondDegreeCoeff = 0.000004f;
            float firstDegreeCoeff = -0.0004f * itemCount;
            float absoluteCoeff = 0.11029f;
            return secondDegreeCoeff * (float)Math.Pow(itemCount, firstDegreeCoeff) + absoluteCoeff;
        }

        /// <summary>
        /// Starts at Z 0 and moves deeper until it finds a floor cell. If it reaches a missing
        /// cell, that off-map position is returned and callers reject it on the null cell.
        /// </summary>
        protected Vector3 FindGroundPos(Vector2 pos)
        {
            Map map = GnomanEmpire.Instance.Map;
            Vector3 groundPos = new Vector3(pos.X, pos.Y, 0.0f);
            MapCell cell = map.GetCell(groundPos);
            while (cell != null && !cell.HasFloor())
            {
                groundPos.Z += 1;
                cell = map.GetCell(groundPos);
            }
            return groundPos;
        }

        /// <summary>
        /// Adds through the dictionary's Add, which throws on a duplicate ID. The population peak
        /// only ever grows. For example, going from 12 to 13 members with a peak of 12 raises the
        /// peak to 13.
        /// </summary>
        public void AddMember(Character character)
        {
            mMembers.Add(character.ID, character);
            if (mMembers.Count > mHighestPopulation)
                mHighestPopulation = mMembers.Count;
        }

        public void RemoveMember(uint id)
        {
            mMembers.Remove(id);
        }

        /// <summary>
        /// The order matters. The character stops being an attack target, leaves the member list,
        /// and its history is kept under its ID. The first envoy that claims it is sent home. The
        /// member count is checked only after removal: an emptied enemy faction fades out the
        /// defense song, and a player faction with no members left on the map ends the game.
        /// </summary>
        public virtual void MemberDied(Character character)
        {
            Military military = GnomanEmpire.Instance.Fortress.Military;
            military.RemoveAttackTarget(character);
            RemoveMember(character.ID);
            // Dictionary.Add throws if this ID is already listed among the deceased.
            mDeceasedMembers.Add(character.ID, character.History);
            character.History.Died();
            if (mAmbassador == character)
            {
                mAmbassador = null;
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(
                    string.Format("The {0} Ambassador has died.", Name), true);
            }
            foreach (Envoy envoy in mEnvoys)
            {
                if (envoy.MemberDied(character.ID))
                {
                    envoy.Return(mDistance);
                    break;
                }
            }
            if (mFactionDef.Type == FactionType.Subteranean || FactionDef.Type == FactionType.EnemyCiv)
            {
                if (mMembers.Count == 0)
                {
                    GnomanEmpire.Instance.AudioManager.FadeOutSong("BGM_Defense.ogg", 5.0f);
                }
            }
            else
            {
                if (mID == PlayerFactionID)
                {
                    if (!MembersRemaining())
                        GnomanEmpire.Instance.GameOver();
                }
            }
        }

        /// <summary>
        /// Members that are off the map don't count, so a player faction whose members have all
        /// left is treated as gone.
        /// </summary>
        private bool MembersRemaining()
        {
            if (mMembers.Count == 0)
                return false;
            foreach(KeyValuePair<uint, Character> member in mMembers)
                if (!member.Value.IsOffMap)
                    return true;
            return false;
        }

        /// <summary>
        /// If the departing character is the ambassador, a Returning ambassador envoy with zero
        /// strength is added and arrives back after mDistance. The envoy search that follows also
        /// covers that new envoy, and only the first envoy that reports the member is sent back.
        /// </summary>
        public virtual void MemberLeftRegion(Character character)
        {
            Military military = GnomanEmpire.Instance.Fortress.Military;
            military.RemoveAttackTarget(character);
            RemoveMember(character.ID);
            if (mAmbassador == character)
            {
                mAmbassador = null;
                mEnvoys.Add(new Envoy(EnvoyType.Ambassador,
                    GnomanEmpire.Instance.Region.TotalTime() + mDistance,
                    0.0f, EnvoyState.Returning));
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(
                    string.Format("The {0} Ambassador has left.", Name), true);
            }
            foreach (Envoy envoy in mEnvoys)
            {
                if (envoy.MemberReturning(character.ID))
                {
                    envoy.Return(mDistance);
                    break;
                }
            }
        }

        /// <summary>
        /// A faction with no stored entry reads as 50, which is above the hostility threshold of 30
        /// used by IsHostile.
        /// </summary>
        public float FactionRelation(uint factionID)
        {
            float relation;
            if (mFactionRelations.TryGetValue(factionID, out relation))
                return relation;
            return 50.0f;
        }

        /// <summary>
        /// Above 70 reads as respect and below 40 as hatred. Without an entry the result is
        /// "Unknown", even though FactionRelation would report 50 for the same ID.
        /// </summary>
        public string FactionRelationString(uint factionID)
        {
            float relation;
            if (mFactionRelations.TryGetValue(factionID, out relation))
            {
                if (relation > 70.0f)
                    return "Respect";
                else if (relation < 40.0f)
                    return "Hatred";
                else
                    return "Indifference";
            }
            return "Unknown";
        }

        public void SetFactionRelation(uint factionID, float relation)
        {
            mFactionRelations[factionID] = relation;
        }

        /// <summary>
        /// Subterranean factions are hostile to every ID, their own included, because that check
        /// comes before the self check. Any other faction is hostile toward enemy civilisations, or
        /// when its stored relation is below 30. The other faction is looked up first, so an
        /// unknown ID fails there.
        /// </summary>
        public bool IsHostile(uint factionID)
        {
            if (mFactionDef.Type == FactionType.Subteranean)
                return true;
            if (mID == factionID)
                return false;
            Faction otherFaction = GnomanEmpire.Instance.World.AIDirector.Faction(factionID);
            if (otherFaction.mFactionDef.Type == FactionType.EnemyCiv)
                return true;
            return FactionRelation(factionID) < 30.0f;
        }

        public bool IsKingdom()
        {
            switch (mFactionDef.Type)
            {
                case FactionType.FriendlyCiv:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the definition's subtype when it is not empty, and the type's enum name
        /// otherwise.
        /// </summary>
        public string SubType()
        {
            if (mFactionDef.SubType != "")
                return mFactionDef.SubType;
            return mFactionDef.Type.ToString();
        }

        /// <summary>
        /// True when any class in any squad has a race the difficulty settings allow; a definition
        /// with no squads gives false.
        /// </summary>
        public bool IsAnyRaceAllowed()
        {
            DifficultySetting difficultySetting = GnomanEmpire.Instance.World.DifficultySettings;
            foreach (SquadDef squad in FactionDef.Squads)
                foreach (RaceClassDef raceClass in squad.Classes)
                    if (difficultySetting.IsRaceAllowed(raceClass.RaceID))
                        return true;
            return false;
        }

        public virtual void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(
                new Game.GUI.ViewFactionUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// These four handlers only forward the region events to the virtual hooks below, so
        /// derived factions react by overriding the hooks.
        /// </summary>
        private void DayChangeHandler(object sender, EventArgs e)
        {
            OnDayChanged();
        }

        private void SeasonChangeHandler(object sender, EventArgs e)
        {
            OnSeasonChanged();
        }

        private void DayStartHandler(object sender, EventArgs e)
        {
            OnDayStart();
        }

        private void NightStartHandler(object sender, EventArgs e)
        {
            OnNightStart();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Enemy civilisations stop spawning at each day change while the world is in peaceful
        /// mode.
        /// </summary>
        protected virtual void OnDayChanged()
        {
            if (mFactionDef.Type == FactionType.EnemyCiv)
            {
                if (GnomanEmpire.Instance.World.GameMode == GameMode.Peaceful)
                    mReadyToSpawn = false;
            }
        }

        protected virtual void OnSeasonChanged()
        {
        }

        /// <summary>
        /// Player civilisations become ready when the region reports day 1 of a season and its day
        /// counter is above 1, with a 10 to 20 delay. Day 1 of the game therefore arms nothing.
        /// </summary>
        protected virtual void OnDayStart()
        {
            if (mFactionDef.Type == FactionType.Merchant)
                return;
            if (mFactionDef.Type == FactionType.PlayerCiv)
                if (GnomanEmpire.Instance.Region.DayOfSeason() == 1)
                    if (GnomanEmpire.Instance.Region.Day > 1)
                    {
                        mReadyToSpawn = true;
                        mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(10.0f, 20.0f);
                    }
        }

        protected virtual void OnNightStart()
        {
        }
        #endregion
        #region Variables
        uint mID;
        FactionDef mFactionDef;
        string mName;

        /// <summary>
        /// Keys are faction IDs and values are relation scores. The constructors put no entries in,
        /// so every other faction starts at 50 until SetFactionRelation writes one.
        /// </summary>
        Dictionary<uint, float> mFactionRelations;
        Dictionary<uint, Character> mMembers;
        Dictionary<uint, CharacterHistory> mDeceasedMembers;
        /// <summary>
        /// Filled only by the reading constructor and consumed by OnSerializationComplete.
        /// </summary>
        List<uint> mDeceasedMemberIDs;

        /// <summary>
        /// Seconds until the next spawn attempt. It only runs down while mEnvoys is empty, and it
        /// fires once it goes below zero while mReadyToSpawn is set.
        /// </summary>
        protected float mNextSpawnTime;
        protected bool mReadyToSpawn;

        int mHighestPopulation;
        uint mPopulationCap;

        /// <summary>
        /// Travel time added to every envoy's arrival and return.
        /// </summary>
        protected float mDistance;
        protected List<Envoy> mEnvoys;
        Character mPlayerEnvoy;
        /// <summary>
        /// These two IDs carry the envoy and ambassador references from loading to
        /// OnSerializationComplete. GameEntity.INVALID means there was none.
        /// </summary>
        uint mPlayerEnvoyID;
        Ambassador mAmbassador;
        uint mAmbassadorID;

        MarketStallGoods mPlayerGoods;
        MerchantGoods mFactionGoods;

        /// <summary>
        /// Next ID for a newly built faction. ResetFactionID sets it back to 35, and the reading
        /// constructor moves it past each loaded ID.
        /// </summary>
        static uint sFactionID = 35;
        #endregion
    }
}
