/*
 * Holds the colony's shared managers, its profession list, workshop and mechanical-system lists,
 * an index of entities by item effect, and running wealth totals. The parameterless constructor
 * builds a fresh state with default professions. The reader constructor rebuilds the state in the
 * exact order Serialize writes it, and OnSerializationComplete must run afterwards so sub-managers
 * can resolve their links and both wealth totals are recomputed from the entity manager. Item,
 * construction and workshop tracking calls keep the effect index and the wealth totals in step as
 * entities appear and disappear. Workshop queries rank workshops by priority, then by biased
 * squared distance, and act on the first usable one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Common;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class Fortress
	{
		/// <summary>
		/// Day and week lengths in ticks; the day comes from Region.FullDayLength and a week is
		/// seven of them.
		/// </summary>
		public const float kTicksPerDay = Region.FullDayLength;
		public const float kTicksPerWeek = kTicksPerDay * 7;
		public const string BuildWallName = "Build Wall";
		/// <summary>
		/// The Formatted variants take one string.Format argument, so Build {0} with "Door" gives
		/// "Build Door".
		/// </summary>
		public const string BuildWallFormattedName = "Build {0}";
		public const string BuildWallActionName = "Build a Wall";
		public const string BuildWallFormattedActionName = "Build a {0}";
		public const string FillHoleName = "Fill Hole";
		public const string FillHoleFormattedName = "Fill Hole with {0}";

		private JobBoard jobBoard;

		private List<Profession> professions;

		private StockManager stockManager;

		private FarmManager farmManager;

		private GroveManager groveManager;

		private PastureManager pastureManager;

		private RoomManager roomManager;

		private BlueprintManager blueprintManager;

		private Military military;

		private HistoryManager historyManager;

		private List<Workshop> workshops;

		private List<MechanicalSystem> mechanicalSystems;

		/// <summary>
		/// Maps an item effect to the entities carrying it. TrackEntity fills it and GetEntities
		/// and UpdateLightSources read it. TrackEntity adds without checking, so an entity tracked
		/// twice appears twice.
		/// </summary>
		private Dictionary<ItemEffectType, List<GameEntity>> entitiesByEffect;

		/// <summary>
		/// Unsigned running totals. OnSerializationComplete rebuilds them and the tracking methods
		/// adjust them step by step.
		/// </summary>
		private uint stockWealth;

		private uint constructionWealth;

		/// <summary>
		/// Written as a single boolean at the very end of the save stream.
		/// </summary>
		private GameProperty<bool> lockDown;

		public JobBoard JobBoard
		{
			get
			{
				return this.jobBoard;
			}
			set
			{
				this.jobBoard = value;
			}
		}

		public List<Profession> Professions
		{
			get
			{
				return this.professions;
			}
		}

		public StockManager StockManager
		{
			get
			{
				return this.stockManager;
			}
			set
			{
				this.stockManager = value;
			}
		}

		public FarmManager FarmManager
		{
			get
			{
				return this.farmManager;
			}
			set
			{
				this.farmManager = value;
			}
		}

		public GroveManager GroveManager
		{
			get
			{
				return this.groveManager;
			}
			set
			{
				this.groveManager = value;
			}
		}

		public PastureManager PastureManager
		{
			get
			{
				return this.pastureManager;
			}
			set
			{
				this.pastureManager = value;
			}
		}

		public RoomManager RoomManager
		{
			get
			{
				return this.roomManager;
			}
			set
			{
				this.roomManager = value;
			}
		}

		public BlueprintManager BlueprintManager
		{
			get
			{
				return this.blueprintManager;
			}
			set
			{
				this.blueprintManager = value;
			}
		}

		public Military Military
		{
			get
			{
				return this.military;
			}
			set
			{
				this.military = value;
			}
		}

		public HistoryManager HistoryManager
		{
			get
			{
				return this.historyManager;
			}
			set
			{
				this.historyManager = value;
			}
		}

		public List<Workshop> Workshops
		{
			get
			{
				return this.workshops;
			}
		}

		/// <summary>
		/// Computed on every read rather than stored.
		/// </summary>
		public uint TotalWealth
		{
			get
			{
				return this.StockWealth + this.ConstructionWealth;
			}
		}

		public uint StockWealth
		{
			get
			{
				return this.stockWealth;
			}
		}

		public uint ConstructionWealth
		{
			get
			{
				return this.constructionWealth;
			}
		}

		public GameProperty<bool> LockDown
		{
			get
			{
				return this.lockDown;
			}
			set
			{
				this.lockDown = value;
			}
		}

		/// <summary>
		/// InitializeDefaultProfessions runs last and reads GameDefs, so the game definitions must
		/// be loaded before a new colony is built.
		/// </summary>
		public Fortress()
		{
			this.jobBoard = new JobBoard();
			this.professions = new List<Profession>();
			this.stockManager = new StockManager();
			this.farmManager = new FarmManager();
			this.groveManager = new GroveManager();
			this.pastureManager = new PastureManager();
			this.roomManager = new RoomManager();
			this.blueprintManager = new BlueprintManager();
			this.military = new Military();
			this.historyManager = new HistoryManager();
			this.workshops = new List<Workshop>();
			this.mechanicalSystems = new List<MechanicalSystem>();
			this.entitiesByEffect = new Dictionary<ItemEffectType, List<GameEntity>>();
			this.stockWealth = 0;
			this.constructionWealth = 0;
			this.lockDown = new GameProperty<bool>(false);
			this.InitializeDefaultProfessions();
		}

		/// <summary>
		/// Reads fields in the same order Serialize writes them, so a change to one must be
		/// mirrored in the other. Workshops and effect-indexed entities are stored as entity IDs,
		/// so the entity manager must already hold those entities when this runs.
		/// </summary>
		public Fortress(BinaryReader reader)
		{
			this.jobBoard = new JobBoard(reader);
			int count = reader.ReadInt32();
			this.professions = new List<Profession>(count);
			for (int i = 0; i < count; i++)
			{
				this.professions.Add(new Profession(reader));
			}
			this.stockManager = new StockManager(reader);
			this.farmManager = new FarmManager(reader);
			// Saves older than version 13 carry no grove data, so a fresh manager is made and the
			// reader is not advanced.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 13)
			{
				this.groveManager = new GroveManager(reader);
			}
			else
			{
				this.groveManager = new GroveManager();
			}
			this.pastureManager = new PastureManager(reader);
			this.roomManager = new RoomManager(reader);
			this.blueprintManager = new BlueprintManager(reader);
			this.military = new Military(reader);
			this.historyManager = new HistoryManager(reader);
			this.workshops = new List<Workshop>();
			this.mechanicalSystems = new List<MechanicalSystem>();
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			count = reader.ReadInt32();
			for (int j = 0; j < count; j++)
			{
				this.workshops.Add(entityManager.Entity(reader.ReadUInt32()) as Workshop);
			}
			count = reader.ReadInt32();
			for (int k = 0; k < count; k++)
			{
				this.mechanicalSystems.Add(new MechanicalSystem(reader));
			}
			// Effect index layout: a count of effect keys, then for each key an int effect code,
			// an entity count and that many entity IDs.
			count = reader.ReadInt32();
			this.entitiesByEffect = new Dictionary<ItemEffectType, List<GameEntity>>();
			if (count > 0)
			{
				this.entitiesByEffect = new Dictionary<ItemEffectType, List<GameEntity>>(count);
				for (int l = 0; l < count; l++)
				{
					ItemEffectType itemEffectType = (ItemEffectType)reader.ReadInt32();
					int entityCount = reader.ReadInt32();
					List<GameEntity> gameEntities = new List<GameEntity>(entityCount);
					for (int m = 0; m < entityCount; m++)
					{
						GameEntity gameEntity = entityManager.Entity(reader.ReadUInt32());
						// IDs with no live entity are dropped, so a loaded list can be shorter
						// than its saved count.
						if (gameEntity != null)
						{
							gameEntities.Add(gameEntity);
						}
					}
					this.entitiesByEffect.Add(itemEffectType, gameEntities);
				}
			}
			this.stockWealth = reader.ReadUInt32();
			this.constructionWealth = reader.ReadUInt32();
			// Only version 42 saves and later contain the lock-down flag; older saves default it
			// to false. The early return keeps that default from replacing the value just read.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 42)
			{
				this.lockDown = new GameProperty<bool>(reader.ReadBoolean());
				return;
			}
			this.lockDown = new GameProperty<bool>(false);
		}

		/// <summary>
		/// Second load phase, run once every entity exists: sub-managers resolve their references,
		/// then wealth is rebuilt from scratch instead of kept from the saved totals. An item
		/// counts toward stock wealth only when the stock manager reports it in stocks, and every
		/// Construction in the entity manager adds to construction wealth. For example, stocked
		/// items worth 10 and 5 plus a construction worth 20 give stock 15 and construction 20.
		/// </summary>
		public void OnSerializationComplete()
		{
			this.jobBoard.OnSerializationComplete();
			foreach (Profession profession in this.professions)
			{
				profession.OnSerializationComplete();
			}
			this.stockManager.OnSerializationComplete();
			this.pastureManager.OnSerializationComplete();
			this.military.OnSerializationComplete();
			this.historyManager.OnSerializationComplete();
			using (List<MechanicalSystem>.Enumerator enumerator = this.mechanicalSystems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.OnSerializationComplete();
				}
			}
			this.stockWealth = 0;
			this.constructionWealth = 0;
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			foreach (KeyValuePair<uint, GameEntity> entity in entityManager.Entities)
			{
				Item value = entity.Value as Item;
				if (value != null)
				{
					if (!this.stockManager.IsItemInStocks(value))
					{
						continue;
					}
					this.stockWealth = this.stockWealth + value.Value();
				}
				else
				{
					Construction construction = entity.Value as Construction;
					if (construction == null)
					{
						continue;
					}
					this.constructionWealth = this.constructionWealth + construction.Value();
				}
			}
		}

		/// <summary>
		/// Layout: job board, profession count and entries, the eight managers in fixed order,
		/// workshop IDs, mechanical systems, the effect index, both wealth totals, then the
		/// lock-down flag. Grove data is always written, which matches the reader for version 13
		/// and later.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			this.jobBoard.Serialize(writer);
			writer.Write(this.professions.Count);
			foreach (Profession profession in this.professions)
			{
				profession.Serialize(writer);
			}
			this.stockManager.Serialize(writer);
			this.farmManager.Serialize(writer);
			this.groveManager.Serialize(writer);
			this.pastureManager.Serialize(writer);
			this.roomManager.Serialize(writer);
			this.blueprintManager.Serialize(writer);
			this.military.Serialize(writer);
			this.historyManager.Serialize(writer);
			writer.Write(this.workshops.Count);
			foreach (Workshop workshop in this.workshops)
			{
				writer.Write(workshop.ID);
			}
			writer.Write(this.mechanicalSystems.Count);
			foreach (MechanicalSystem mechanicalSystem in this.mechanicalSystems)
			{
				mechanicalSystem.Serialize(writer);
			}
			writer.Write(this.entitiesByEffect.Count);
			foreach (KeyValuePair<ItemEffectType, List<GameEntity>> itemEffectType in this.entitiesByEffect)
			{
				writer.Write((int)itemEffectType.Key);
				writer.Write(itemEffectType.Value.Count);
				foreach (GameEntity gameEntity in itemEffectType.Value)
				{
					writer.Write(gameEntity.ID);
				}
			}
			writer.Write(this.stockWealth);
			writer.Write(this.constructionWealth);
			writer.Write(this.lockDown.Value);
		}

		/// <summary>
		/// Both methods pass the file name straight to Military.
		/// </summary>
		public void ExportMilitary(string fileName)
		{
			this.Military.Export(fileName);
		}

		public void ImportMilitary(string fileName)
		{
			this.Military.Import(fileName);
		}

		/// <summary>
		/// Writes every profession into an .ini file in the profession list save folder. The name
		/// is trimmed and the extension appended, so "Miners " becomes Miners.ini in that folder.
		/// </summary>
		public void ExportProfessions(string fileName)
		{
			using (StreamWriter streamWriter = new StreamWriter(string.Concat(GnomanEmpire.SaveFolderPath("profession list"), fileName.Trim(), ".ini")))
			{
				foreach (Profession profession in this.professions)
				{
					profession.Export(streamWriter);
				}
			}
		}

		/// <summary>
		/// Parses the format ExportProfessions writes, one line at a time, splitting each line on
		/// '#'. A &lt;Title&gt; line starts a new profession, an @ line sets the job group order,
		/// and any other line is matched by its first field against labor skill titles. The parsed
		/// list replaces the current professions only after the whole file is read.
		/// </summary>
		public void ImportProfessions(string fileName)
		{
			using (StreamReader streamReader = new StreamReader(string.Concat(GnomanEmpire.SaveFolderPath("profession list"), fileName.Trim(), ".ini")))
			{
				List<Profession> newProfessions = new List<Profession>();
				Profession current = null;
				while (streamReader.Peek() != -1)
				{
					string line = streamReader.ReadLine();
					// RemoveEmptyEntries drops empty fields, so "Mining##1" yields two parts, not
					// three.
					string[] parts = line.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length != 0 && parts[0].Length != 0)
					{
						if (parts[0][0] == '<')
						{
							int start = parts[0].IndexOf('<');
							int end = parts[0].IndexOf('>');
							// A title needs both brackets with '>' after '<'. A malformed title
							// line is ignored and the previous profession keeps collecting
							// entries.
							if (!(start == -1 || end == -1 || end <= start))
							{
								string title = parts[0].Substring(start + 1, end - start - 1);
								if (current != null)
								{
									newProfessions.Add(current);
								}
								current = new Profession(title);
							}
						}
						else if (parts[0].Trim() == "@")
						{
							// Listed names are parsed in order, skipping unknown names and
							// repeats, then every JobGroup not listed is appended in enum order,
							// so each group ends up exactly once. A list naming B, A and B again
							// gives B, A, then the other groups.
							string[] groupNames = parts[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
							current.JobGroupOrder.Clear();
							foreach (string groupName in groupNames)
							{
								JobGroup result;
								if (!Enum.TryParse<JobGroup>(groupName, out result))
								{
									continue;
								}
								if (current.JobGroupOrder.Contains(result))
								{
									continue;
								}
								current.JobGroupOrder.Add(result);
							}
							foreach (object value in Enum.GetValues(typeof(JobGroup)))
							{
								if (current.JobGroupOrder.Contains((JobGroup)value))
								{
									continue;
								}
								current.JobGroupOrder.Add((JobGroup)value);
							}
						}
						else
						{
							// Only the first labor skill whose title matches the trimmed first
							// field is considered; the loop breaks after it whether or not the
							// skill is added.
							GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
							List<string> laborSkills = gameDefs.CharacterSettings.LaborSkills;
							foreach (string skillID in laborSkills)
							{
								SkillDef skillDef = gameDefs.SkillDef(skillID);
								if (skillDef.Title != parts[0].Trim())
								{
									continue;
								}
								uint allowed = 0;
								if (!uint.TryParse(parts[1], out allowed) || allowed != 0 || current == null)
								{
									break;
								}
								current.AllowedSkills.AddSkill(skillID);
								break;
							}
						}
					}
				}
				// The last profession has no following title line to push it into the list, so it
				// is added here.
				if (current != null)
				{
					newProfessions.Add(current);
				}
				this.AssignProfessionToAll(newProfessions);
			}
		}

		/// <summary>
		/// Members whose current profession title matches an imported title are switched to the new
		/// object, and if titles repeat the first match wins. Members with no match keep their
		/// existing Profession object.
		/// </summary>
		private void AssignProfessionToAll(List<Profession> newProfessions)
		{
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
			{
				foreach (Profession newProfession in newProfessions)
				{
					if (member.Value.Mind.Profession.Title != newProfession.Title)
					{
						continue;
					}
					member.Value.Mind.Profession = newProfession;
					break;
				}
			}
			this.professions = newProfessions;
		}

		/// <summary>
		/// Effect tracking and the wealth update run before the stock manager call, so the stocks
		/// check in MulticastItemCreated sees the state from before that call.
		/// </summary>
		public void CreateItem(Item item)
		{
			this.MulticastItemCreated(item);
			this.stockManager.CreateItem(item);
		}

		public void AddItem(Item item)
		{
			this.MulticastItemCreated(item);
			this.stockManager.AddItem(item);
		}

		/// <summary>
		/// Here too the wealth step runs first, so the stocks check happens before the stock
		/// manager removes the item.
		/// </summary>
		public void RemoveItem(Item item)
		{
			this.MulticastItemDestroyed(item);
			this.stockManager.RemoveItem(item);
		}

		/// <summary>
		/// Returns the stored list itself, not a copy. It returns null when no entity with this
		/// effect was ever tracked, and an empty list when all such entities were removed.
		/// </summary>
		public List<GameEntity> GetEntities(ItemEffectType type)
		{
			List<GameEntity> gameEntities;
			if (this.entitiesByEffect.TryGetValue(type, out gameEntities))
			{
				return gameEntities;
			}
			return null;
		}

		private void InitializeDefaultProfessions()
		{
			NewGameSettings newGameSetting = GnomanEmpire.Instance.GameDefs.NewGameSettings;
			foreach (NewGameSettings.DefaultProfession defaultProfession in newGameSetting.DefaultProfessions)
			{
				Profession profession = new Profession(defaultProfession.Name);
				foreach (string skillID in defaultProfession.SkillIDs)
				{
					profession.AllowedSkills.AddSkill(skillID);
				}
				this.professions.Add(profession);
			}
		}

		/// <summary>
		/// Registers the item under each effect in its definition. Stock wealth rises by
		/// item.Value() only when the stock manager does not report the item in stocks.
		/// </summary>
		private void MulticastItemCreated(Item item)
		{
			ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
			this.TrackEntity(item, itemDef.Effects);
			if (!this.stockManager.IsItemInStocks(item))
			{
				this.stockWealth = this.stockWealth + item.Value();
			}
		}

		private void MulticastItemDestroyed(Item item)
		{
			ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
			this.StopTrackingEntity(item, itemDef.Effects);
			if (this.stockManager.IsItemInStocks(item))
			{
				// Math.Min caps the subtraction so the unsigned total stops at zero instead of
				// wrapping: a total of 8 and a value of 12 gives 0.
				this.stockWealth = this.stockWealth - Math.Min(item.Value(), this.stockWealth);
			}
		}

		/// <summary>
		/// The Contains guard keeps a workshop from being listed or valued twice.
		/// </summary>
		public void TrackWorkshop(Workshop workshop)
		{
			if (!this.workshops.Contains(workshop))
			{
				this.workshops.Add(workshop);
				this.constructionWealth = this.constructionWealth + workshop.Value();
			}
		}

		public void StopTrackingWorkshop(Workshop workshop)
		{
			// The value is subtracted only when the workshop was actually in the list.
			if (this.workshops.Remove(workshop))
			{
				this.constructionWealth = this.constructionWealth - workshop.Value();
			}
		}

		/// <summary>
		/// Walks workshops by ascending priority, then biased squared distance, skipping any
		/// assigned to another worker and every TinkerBench. A job is returned only if the
		/// character's mind allows its skill, its components exist for the character and a path is
		/// found. Otherwise the next workshop is tried, and null means none qualified.
		/// </summary>
		public Job FindWorkshopJob(Character character)
		{
			foreach (Workshop workshop in 
				from c in this.workshops
				orderby c.Priority, Map.DistanceSquaredWithBias(c.Position, character.Position)
				select c)
			{
				if ((!workshop.HasAssignedWorker || workshop.Worker == character) && !(workshop is TinkerBench))
				{
					Job job = workshop.GetJob(character);
					if (job != null && character.Mind.IsSkillAllowed(job.SkillUsed) && job.AllComponentsExist(character))
					{
						if (!job.PathTo(character))
						{
							continue;
						}
						return job;
					}
				}
			}
			return null;
		}

		public void TrackConstruction(Construction construction)
		{
			ConstructionDef constructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);
			this.TrackEntity(construction, constructionDef.Effects);
			// Every tracked Torch is told this cell changed, both when a construction is added and
			// when it is removed.
			this.UpdateLightSources(construction.Position);
			this.constructionWealth = this.constructionWealth + construction.Value();
		}

		public void StopTrackingConstruction(Construction construction)
		{
			ConstructionDef constructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);
			this.StopTrackingEntity(construction, constructionDef.Effects);
			this.UpdateLightSources(construction.Position);
			// The same Math.Min cap as for stock wealth keeps the unsigned total from wrapping
			// below zero.
			this.constructionWealth = this.constructionWealth - Math.Min(construction.Value(), this.constructionWealth);
		}

		private void TrackEntity(GameEntity entity, List<ItemEffect> itemEffects)
		{
			foreach (ItemEffect itemEffect in itemEffects)
			{
				List<GameEntity> gameEntities;
				if (this.entitiesByEffect.TryGetValue(itemEffect.Effect, out gameEntities))
				{
					gameEntities.Add(entity);
				}
				else
				{
					gameEntities = new List<GameEntity>();
					gameEntities.Add(entity);
					this.entitiesByEffect.Add(itemEffect.Effect, gameEntities);
				}
			}
		}

		/// <summary>
		/// Effects with no index entry are skipped. List.Remove drops only the first occurrence,
		/// and emptied lists stay in the index.
		/// </summary>
		private void StopTrackingEntity(GameEntity entity, List<ItemEffect> itemEffects)
		{
			foreach (ItemEffect itemEffect in itemEffects)
			{
				List<GameEntity> gameEntities;
				if (!this.entitiesByEffect.TryGetValue(itemEffect.Effect, out gameEntities))
				{
					continue;
				}
				gameEntities.Remove(entity);
			}
		}

		/// <summary>
		/// Only entities that are Torch receive the notification; other entities under LightSource
		/// are passed over.
		/// </summary>
		public void UpdateLightSources(Vector3 pos)
		{
			List<GameEntity> gameEntities;
			if (this.entitiesByEffect.TryGetValue(ItemEffectType.LightSource, out gameEntities))
			{
				foreach (GameEntity gameEntity in gameEntities)
				{
					Torch torch = gameEntity as Torch;
					if (torch == null)
					{
						continue;
					}
					torch.CellChanged(pos);
				}
			}
		}

		public void AddMechanicalSystem(MechanicalSystem system)
		{
			// Keeps each system listed once.
			if (!this.mechanicalSystems.Contains(system))
			{
				this.mechanicalSystems.Add(system);
			}
		}

		public void RemoveMechanicalSystem(MechanicalSystem system)
		{
			this.mechanicalSystems.Remove(system);
		}

		public void AddProfession(Profession profession)
		{
			if (!this.professions.Contains(profession))
			{
				this.professions.Add(profession);
			}
		}

		/// <summary>
		/// IndexOf returns -1 for a missing profession, which the index overload treats as out of
		/// range and ignores.
		/// </summary>
		public void RemoveProfession(Profession profession)
		{
			this.RemoveProfession(this.professions.IndexOf(profession));
		}

		public void RemoveProfession(int index)
		{
			if (index < 0 || index >= this.professions.Count)
			{
				return;
			}
			this.professions.RemoveAt(index);
		}

		/// <summary>
		/// Asks the AI director which workshop types can craft the item in the given material,
		/// keyed by workshop ID to candidate recipes. An empty result means no job is made.
		/// </summary>
		public WorkshopJob GenerateWorkshopJob(Vector3 position, string itemID, string materialID)
		{
			Dictionary<string, List<CraftableItem>> craftableItems = GnomanEmpire.Instance.World.AIDirector.FindCraftableItems(itemID, materialID);
			if (craftableItems.Count == 0)
			{
				return null;
			}
			return this.GenerateWorkshopJobInternal(position, craftableItems, materialID);
		}

		/// <summary>
		/// Considers only workshops whose type is in the map, ordered by priority, then biased
		/// distance. It skips suspended workshops, those not accepting generated jobs, invalid ones
		/// and those not connected on the map to the position. The first workshop that passes
		/// crafts one candidate picked by Rand.Next(count); with three candidates that is index 0,
		/// 1 or 2.
		/// </summary>
		private WorkshopJob GenerateWorkshopJobInternal(Vector3 position, Dictionary<string, List<CraftableItem>> testedWorkshops, string materialID)
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Workshop workshop in 
				from c in this.Workshops
				where testedWorkshops.ContainsKey(c.WorkshopID)
				orderby c.Priority, Map.DistanceSquaredWithBias(c.Position, position)
				select c)
			{
				if (workshop.Suspended || !workshop.AcceptGeneratedJobs || !workshop.IsValid() || !map.IsConnected(workshop.Position, position))
				{
					continue;
				}
				List<CraftableItem> candidates = testedWorkshops[workshop.WorkshopID];
				return workshop.CraftItem(candidates[GnomanEmpire.Instance.Rand.Next(candidates.Count)], materialID);
			}
			return null;
		}
	}
}
