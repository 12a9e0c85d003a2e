/*
 * Holds every faction and a record of recently dug cells. It builds the starting factions and the
 * starting colony, saves and loads both collections, and adds bandit factions at the start of each
 * day. A new game calls GenerateStartingFactions and then Embark. A loaded game runs the
 * BinaryReader constructor and then OnSerializationComplete. Both paths end by subscribing
 * HandleDayStart to the region's day-start event. Item generation walks workshop recipes
 * recursively through FindCraftableItems, GuessMaterial and GenerateItem, so a starting item is
 * built from generated component items. Map, randomness and definitions all come from
 * GnomanEmpire.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using System.IO;
namespace Game
{
	public sealed class AIDirector
	{
		/// <summary>Race of a trade good that is an item (goods of this race are not recruits).</summary>
		public const string MALE_RACE_ID = nameof(GameLibrary.RaceID.Gnome);

		/// <summary>
		/// Factions keyed by their ID. Update, serialization and every generator walk this
		/// dictionary, so its enumeration order decides which faction is handled first.
		/// </summary>
		private System.Collections.Generic.Dictionary<uint, Faction> mFactions;

		/// <summary>
		/// Maps a dug cell position to the hour it was dug, counted as Day * 24 + Time. Lookups use
		/// exact Vector3 equality, so callers must pass the same cell coordinates that MinedCell
		/// stored.
		/// </summary>
		private Dictionary<Vector3, float> mMinedCellTimes;

		/// <summary>
		/// Indexes the dictionary directly, so reading it throws KeyNotFoundException until a
		/// faction with PlayerFactionID has been added.
		/// </summary>
		public Faction PlayerFaction
		{
			get
			{
				return this.mFactions[Game.Faction.PlayerFactionID];
			}
		}

		/// <summary>
		/// Same lookup as PlayerFaction, keyed by NeutralFactionID, and it throws in the same way
		/// when that faction is absent.
		/// </summary>
		public Faction NeutralFaction
		{
			get
			{
				return this.mFactions[Game.Faction.NeutralFactionID];
			}
		}

		/// <summary>
		/// Hands out the live dictionary itself, so callers that add or remove entries change the
		/// director's state.
		/// </summary>
		public Dictionary<uint, Faction> Factions
		{
			get
			{
				return this.mFactions;
			}
		}

		/// <summary>
		/// Starts with both collections empty. GenerateStartingFactions fills the factions later.
		/// </summary>
		public AIDirector()
		{
			this.mFactions = new Dictionary<uint, Faction>();
			this.mMinedCellTimes = new Dictionary<Vector3, float>();
		}

		/// <summary>
		/// Reads what Serialize writes, in the same order: the faction count, then each faction,
		/// then the dug-cell table if the save version has one. Relations and event hookups are
		/// finished later by OnSerializationComplete.
		/// </summary>
		public AIDirector(BinaryReader reader)
		{
			// The same count variable is reused later for the dug-cell entries.
			int count = reader.ReadInt32();
			this.mFactions = new Dictionary<uint, Faction>(count);
			for (int i = 0; i < count; i++)
			{
				// Saves older than version 60 carry no type tag, so every faction loads as a plain
				// Faction.
				if (GnomanEmpire.Instance.LoadingSaveVersion < 60u)
				{
					Faction faction = new Faction(reader, this);
					this.mFactions.Add(faction.ID, faction);
				}
				else
				{
					// The int tag written by Serialize picks the subclass to build. All six
					// civ-like and neutral types share the base Faction class.
					GameLibrary.FactionType factionType = (GameLibrary.FactionType)reader.ReadInt32();
					switch (factionType)
					{
						case GameLibrary.FactionType.Beetle:
						{
							BeetleFaction beetleFaction = new BeetleFaction(reader, this);
							this.mFactions.Add(beetleFaction.ID, beetleFaction);
							break;
						}
						case GameLibrary.FactionType.Mant:
						{
							MantFaction mantFaction = new MantFaction(reader, this);
							this.mFactions.Add(mantFaction.ID, mantFaction);
							break;
						}
						case GameLibrary.FactionType.Wild:
						{
							WildFaction wildFaction = new WildFaction(reader, this);
							this.mFactions.Add(wildFaction.ID, wildFaction);
							break;
						}
						case GameLibrary.FactionType.Undead:
						{
							UndeadFaction undeadFaction = new UndeadFaction(reader, this);
							this.mFactions.Add(undeadFaction.ID, undeadFaction);
							break;
						}
						case GameLibrary.FactionType.PlayerCiv:
						case GameLibrary.FactionType.FriendlyCiv:
						case GameLibrary.FactionType.EnemySmall:
						case GameLibrary.FactionType.Orcs:
						case GameLibrary.FactionType.Neutral:
						case GameLibrary.FactionType.Subteranean:
						{
							Faction faction2 = new Faction(reader, this);
							this.mFactions.Add(faction2.ID, faction2);
							break;
						}
						case GameLibrary.FactionType.EnemyCiv:
						{
							GoblinFaction goblinFaction = new GoblinFaction(reader, this);
							this.mFactions.Add(goblinFaction.ID, goblinFaction);
							break;
						}
					}
				}
			}
			// Only saves of version 62 or later hold the dug-cell table. Each entry is X, Y, Z and
			// then the hour.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 62u)
			{
				count = reader.ReadInt32();
				this.mMinedCellTimes = new Dictionary<Vector3, float>(count);
				for (int j = 0; j < count; j++)
				{
					this.mMinedCellTimes.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()), reader.ReadSingle());
				}
				return;
			}
			// Older saves start with no dug-cell records.
			this.mMinedCellTimes = new Dictionary<Vector3, float>();
		}

		/// <summary>
		/// Finishes a load. It drops a leftover faction from old saves, lets each faction resolve
		/// its own references, and adds factions that old saves lack. It then prunes stale dug-cell
		/// records and subscribes to day starts, so it must run once, after the constructor.
		/// </summary>
		public void OnSerializationComplete()
		{
			// Saves before version 56 may hold one faction whose definition type is Count. Only
			// the first such faction is removed.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 56u)
			{
				using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<uint, Faction> current = enumerator.Current;
						if (current.Value.FactionDef.Type == GameLibrary.FactionType.Count)
						{
							// The loop breaks right after Remove, because moving a Dictionary
							// enumerator on after the collection changes throws
							// InvalidOperationException.
							this.mFactions.Remove(current.Key);
							break;
						}
					}
				}
			}
			// Runs before the generators below so that loaded factions are complete when new
			// factions set relations against them.
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					factionEntry.Value.OnSerializationComplete();
				}
			}
			// Each generator sets relations only against factions already in the dictionary, so
			// these go after every loaded faction is present.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 62u)
			{
				this.GenerateStartingWildFaction();
				this.GenerateBeetleFaction();
				this.GenerateStartingMantFaction();
			}
			if (GnomanEmpire.Instance.LoadingSaveVersion < 63u)
			{
				this.GenerateStartingZombieFaction();
			}
			// Copies the entries into a list first, so removing from the dictionary inside the
			// loop doesn't break enumeration.
			List<KeyValuePair<Vector3, float>> minedCells = Enumerable.ToList<KeyValuePair<Vector3, float>>(this.mMinedCellTimes);
			// The current hour uses the same Day * 24 + Time formula as MinedCell, so the two
			// values can be subtracted.
			float currentHour = GnomanEmpire.Instance.Region.Day * 24f + GnomanEmpire.Instance.Region.Time.Value;
			using (List<KeyValuePair<Vector3, float>>.Enumerator enumerator3 = minedCells.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					KeyValuePair<Vector3, float> minedCell = enumerator3.Current;
					// Drops records older than 168 hours. For example, a cell dug at hour 54 (day
					// 2, hour 6) is dropped once the current hour passes 222.
					if (currentHour - minedCell.Value > 168f)
					{
						this.mMinedCellTimes.Remove(minedCell.Key);
					}
				}
			}
			// Each call adds another handler to the event. Calling this twice would run
			// HandleDayStart twice per day.
			this.SubscribeToExternalEvents();
		}

		/// <summary>
		/// Writes the faction count, then for each faction its FactionDef type as an int followed
		/// by its own data, then the dug-cell count and X, Y, Z, hour for each cell. The loading
		/// constructor depends on this exact order. A GoblinFaction is tagged EnemyCiv whatever its
		/// definition's type (GenerateStartingGoblins also picks Orcs definitions), since the tag
		/// picks the class the loader builds.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.mFactions.Count);
			using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Faction> current = enumerator.Current;
					writer.Write((int)(current.Value is GoblinFaction ? GameLibrary.FactionType.EnemyCiv : current.Value.FactionDef.Type));
					current.Value.Serialize(writer);
				}
			}
			writer.Write(this.mMinedCellTimes.Count);
			using (Dictionary<Vector3, float>.Enumerator enumerator2 = this.mMinedCellTimes.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<Vector3, float> minedCell = enumerator2.Current;
					writer.Write(minedCell.Key.X);
					writer.Write(minedCell.Key.Y);
					writer.Write(minedCell.Key.Z);
					writer.Write(minedCell.Value);
				}
			}
		}

		/// <summary>
		/// Does nothing while the world is paused. Otherwise it forwards dt to every faction in
		/// dictionary order.
		/// </summary>
		public void Update(float dt)
		{
			if (GnomanEmpire.Instance.World.Paused)
			{
				return;
			}
			using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Faction> current = enumerator.Current;
					current.Value.Update(dt);
				}
			}
		}

		/// <summary>
		/// Clears any existing factions and then builds the fixed starting set. Each generator sets
		/// relations only with factions added before it, so later generators decide their relations
		/// with earlier ones. For example, GenerateStartingGoblins resets its relation with the
		/// loyalists to 0 in both directions.
		/// </summary>
		public void GenerateStartingFactions(CreateWorldOptions worldOptions)
		{
			this.mFactions.Clear();
			// The player faction goes in first, which CreateOrcs needs because it reads
			// PlayerFaction.
			this.GeneratePlayerFaction(worldOptions.KingdomName);
			this.GenerateAIKingdom();
			this.GenerateOrcs(true);
			this.GenerateStartingWildFaction();
			this.GenerateStartingGoblinLoyalists();
			this.GenerateStartingGoblins();
			this.GenerateBeetleFaction();
			this.GenerateStartingMantFaction();
			this.GenerateStartingZombieFaction();
		}

		/// <summary>
		/// Places the starting group and then subscribes to day starts. It is the new-game
		/// counterpart of OnSerializationComplete.
		/// </summary>
		public void Embark()
		{
			this.SelectEmbarkPoint();
			this.SubscribeToExternalEvents();
		}

		private void SubscribeToExternalEvents()
		{
			GnomanEmpire.Instance.World.Region.OnDayStart += new DayStartEventHandler(this.HandleDayStart);
		}

		/// <summary>
		/// Searches for a spot near the map center whose group rectangle touches liquid, and places
		/// the group at the first spot found. If no spot qualifies, the group goes at the center.
		/// </summary>
		private void SelectEmbarkPoint()
		{
			Map map = GnomanEmpire.Instance.Map;
			Vector2 mapCenter = new Vector2(map.mMapWidth / 2, map.mMapHeight / 2);
			// Rings grow by 4 up to one sixteenth of the map width. For example, a width of 256
			// gives a limit of 16, so i takes the values 4, 8 and 12.
			int maxRadius = map.mMapWidth / 16;
			Rectangle groupBounds = this.GroupBounds();
			// Each ring scans a grid with step 4 over offsets from -i to i on both axes. Inner
			// points are checked again on every larger ring.
			for (int i = 4; i < maxRadius; i += 4)
			{
				for (int j = -i; j <= i; j += 4)
				{
					Vector2 spot;
					spot.Y = mapCenter.Y + j;
					for (int k = -i; k <= i; k += 4)
					{
						spot.X = mapCenter.X + k;
						if (this.RectHasWater(spot, groupBounds))
						{
							this.PlaceStartingGroup(spot);
							return;
						}
					}
				}
			}
			// Fallback when no scanned spot has liquid inside the group rectangle.
			this.PlaceStartingGroup(mapCenter);
		}

		/// <summary>
		/// Builds the bounding rectangle of every offset in the new-game settings: settlers, farm
		/// animals, items, containers and piles. It starts as (0, 0, 2, 2). An offset below Left or
		/// Top moves X or Y to it. An offset beyond Right or Bottom sets Width or Height so that
		/// edge reaches it, measured from the current Left or Top. Offsets are truncated to int.
		/// </summary>
		private Rectangle GroupBounds()
		{
			Rectangle result = new Rectangle(0, 0, 2, 2);
			GameLibrary.NewGameSettings newGameSettings = GnomanEmpire.Instance.GameDefs.NewGameSettings;
			using (List<GameLibrary.NewGameSettings.Settler>.Enumerator enumerator = newGameSettings.Settlers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameLibrary.NewGameSettings.Settler current = enumerator.Current;
					if (current.Offset.X < result.Left)
					{
						result.X = (int)current.Offset.X;
					}
					if (current.Offset.X > result.Right)
					{
						result.Width = (int)current.Offset.X - result.Left;
					}
					if (current.Offset.Y < result.Top)
					{
						result.Y = (int)current.Offset.Y;
					}
					if (current.Offset.Y > result.Bottom)
					{
						result.Height = (int)current.Offset.Y - result.Top;
					}
				}
			}
			using (List<GameLibrary.NewGameSettings.FarmAnimal>.Enumerator enumerator2 = newGameSettings.FarmAnimals.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					GameLibrary.NewGameSettings.FarmAnimal farmAnimal = enumerator2.Current;
					if (farmAnimal.Offset.X < result.Left)
					{
						result.X = (int)farmAnimal.Offset.X;
					}
					if (farmAnimal.Offset.X > result.Right)
					{
						result.Width = (int)farmAnimal.Offset.X - result.Left;
					}
					if (farmAnimal.Offset.Y < result.Top)
					{
						result.Y = (int)farmAnimal.Offset.Y;
					}
					if (farmAnimal.Offset.Y > result.Bottom)
					{
						result.Height = (int)farmAnimal.Offset.Y - result.Top;
					}
				}
			}
			using (List<GameLibrary.NewGameSettings.ItemGenSettings>.Enumerator enumerator3 = newGameSettings.Items.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					GameLibrary.NewGameSettings.ItemGenSettings itemGenSettings = enumerator3.Current;
					if (itemGenSettings.Offset.X < result.Left)
					{
						result.X = (int)itemGenSettings.Offset.X;
					}
					if (itemGenSettings.Offset.X > result.Right)
					{
						result.Width = (int)itemGenSettings.Offset.X - result.Left;
					}
					if (itemGenSettings.Offset.Y < result.Top)
					{
						result.Y = (int)itemGenSettings.Offset.Y;
					}
					if (itemGenSettings.Offset.Y > result.Bottom)
					{
						result.Height = (int)itemGenSettings.Offset.Y - result.Top;
					}
				}
			}
			using (List<GameLibrary.NewGameSettings.ContainerGenSettings>.Enumerator enumerator4 = newGameSettings.Containers.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					GameLibrary.NewGameSettings.ContainerGenSettings containerGenSettings = enumerator4.Current;

					if (containerGenSettings.Offset.X < result.Left)
					{
						result.X = (int)containerGenSettings.Offset.X;
					}
					if (containerGenSettings.Offset.X > result.Right)
					{
						result.Width = (int)containerGenSettings.Offset.X - result.Left;
					}
					if (containerGenSettings.Offset.Y < result.Top)
					{
						result.Y = (int)containerGenSettings.Offset.Y;
					}
					if (containerGenSettings.Offset.Y > result.Bottom)
					{
						result.Height = (int)containerGenSettings.Offset.Y - result.Top;
					}
				}
			}
			using (List<GameLibrary.NewGameSettings.ItemGenSettings>.Enumerator enumerator6 = newGameSettings.Piles.GetEnumerator())
			{
				while (enumerator6.MoveNext())
				{
					GameLibrary.NewGameSettings.ItemGenSettings pileGenSettings = enumerator6.Current;
					if (pileGenSettings.Offset.X < result.Left)
					{
						result.X = (int)pileGenSettings.Offset.X;
					}
					if (pileGenSettings.Offset.X > result.Right)
					{
						result.Width = (int)pileGenSettings.Offset.X - result.Left;
					}
					if (pileGenSettings.Offset.Y < result.Top)
					{
						result.Y = (int)pileGenSettings.Offset.Y;
					}
					if (pileGenSettings.Offset.Y > result.Bottom)
					{
						result.Height = (int)pileGenSettings.Offset.Y - result.Top;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Tests every integer offset in the rectangle, both edges included, added to point and
		/// dropped to its spawn height. It returns true at the first cell whose Liquid is not null,
		/// and false if there is none.
		/// </summary>
		private bool RectHasWater(Vector2 point, Rectangle r)
		{
			Map map = GnomanEmpire.Instance.Map;
			for (int i = r.Top; i <= r.Bottom; i++)
			{
				for (int j = r.Left; j <= r.Right; j++)
				{
					MapCell cell = map.GetCell(this.EmbarkSpawnPoint(point + new Vector2(j, i)));
					if (cell.Liquid != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Moves the camera to the chosen spot and places the settlers, farm
		/// animals, items, containers and piles from the new-game settings, each at its offset from
		/// center.
		/// </summary>
		private void PlaceStartingGroup(Vector2 center)
		{
			Map map = GnomanEmpire.Instance.Map;
			map.MoveCamera(this.EmbarkSpawnPoint(center));
			GameLibrary.NewGameSettings newGameSettings = GnomanEmpire.Instance.GameDefs.NewGameSettings;
			using (List<GameLibrary.NewGameSettings.Settler>.Enumerator enumerator = newGameSettings.Settlers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameLibrary.NewGameSettings.Settler current = enumerator.Current;
					this.CreateSettler(center, current);
				}
			}
			using (List<GameLibrary.NewGameSettings.FarmAnimal>.Enumerator enumerator2 = newGameSettings.FarmAnimals.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					GameLibrary.NewGameSettings.FarmAnimal farmAnimal = enumerator2.Current;
					this.CreateFarmAnimal(center, farmAnimal);
				}
			}
			using (List<GameLibrary.NewGameSettings.ItemGenSettings>.Enumerator enumerator3 = newGameSettings.Items.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					GameLibrary.NewGameSettings.ItemGenSettings itemGenSettings = enumerator3.Current;
					this.CreateItem(center, itemGenSettings);
				}
			}
			using (List<GameLibrary.NewGameSettings.ContainerGenSettings>.Enumerator enumerator4 = newGameSettings.Containers.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					GameLibrary.NewGameSettings.ContainerGenSettings containerGenSettings = enumerator4.Current;
					this.CreateContainer(center, containerGenSettings);
				}
			}
			using (List<GameLibrary.NewGameSettings.ItemGenSettings>.Enumerator enumerator6 = newGameSettings.Piles.GetEnumerator())
			{
				while (enumerator6.MoveNext())
				{
					GameLibrary.NewGameSettings.ItemGenSettings pileGenSettings = enumerator6.Current;
					this.CreatePile(center, pileGenSettings);
				}
			}
		}

		/// <summary>
		/// Starts at 400, adds 20 for each bandit faction, then spawns one bandit faction for each
		/// whole unit that player strength / 50 exceeds this threshold. For example, strength
		/// 22500 gives 450, and with one bandit faction the threshold is 420, so 30 bandit
		/// factions are added, which lifts the next day's threshold to 1020. Day 0 never spawns.
		/// </summary>
		private void HandleDayStart(object sender, EventArgs e)
		{
			int banditThreshold = 400;
			using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Faction> current = enumerator.Current;
					if (current.Value.FactionDef.Type == GameLibrary.FactionType.EnemySmall)
					{
						banditThreshold += 20;
					}
				}
			}
			if (GnomanEmpire.Instance.Region.Day == 0u)
			{
				return;
			}
			// Truncates toward zero. For example, a strength of 22549 gives 450.98, which becomes
			// 450.
			int strengthUnits = (int)(Game.Faction.PlayerSpawnStrength(false, false) / 50f);
			if (banditThreshold < strengthUnits)
			{
				int banditCount = strengthUnits - banditThreshold;
				for (int i = 0; i < banditCount; i++)
				{
					this.GenerateBandits(false);
				}
			}
		}

		/// <summary>
		/// Picks a random player faction definition and names the faction after the chosen kingdom.
		/// There must be at least one such definition, because indexing an empty list throws.
		/// </summary>
		private void GeneratePlayerFaction(string kingdomName)
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			List<GameLibrary.FactionDef> playerFactions = GnomanEmpire.Instance.GameDefs.GetPlayerFactions();
			Faction faction = new Faction(playerFactions[random.Next(playerFactions.Count)], kingdomName, 0f);
			this.AddFaction(faction);
		}

		/// <summary>
		/// Picks one random FriendlyCiv definition. At least one must exist, or the indexing
		/// throws.
		/// </summary>
		private void GenerateAIKingdom()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.FriendlyCiv)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			Faction faction = new Faction(candidateDefs[random.Next(candidateDefs.Count)], null, 80f);
			this.AddFaction(faction);
		}

		/// <summary>
		/// Candidates include both EnemyCiv and Orcs definitions. The result is always a
		/// GoblinFaction, which is why Serialize tags it EnemyCiv.
		/// </summary>
		private void GenerateStartingGoblins()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.EnemyCiv || factionDef.Type == GameLibrary.FactionType.Orcs)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			// Adds 35 for each PlayerCiv or FriendlyCiv faction already present. With the player
			// and one friendly civ this gives 170, so the constructor value is drawn from 86000 to
			// 88000.
			float distanceScale = 100f;
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					if (factionEntry.Value.FactionDef.Type == GameLibrary.FactionType.PlayerCiv || factionEntry.Value.FactionDef.Type == GameLibrary.FactionType.FriendlyCiv)
					{
						distanceScale += 35f;
					}
				}
			}
			GoblinFaction goblinFaction = new GoblinFaction(candidateDefs[random.Next(candidateDefs.Count)], null, GnomanEmpire.Instance.RandomInRange(1000f + 500f * distanceScale, 3000f + 500f * distanceScale));
			// Sets relation 0 in both directions with every faction present. Factions added after
			// this one set their own relations to it.
			using (Dictionary<uint, Faction>.Enumerator enumerator3 = this.mFactions.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator3.Current;
					goblinFaction.SetFactionRelation(factionEntry.Value.ID, 0f);
					factionEntry.Value.SetFactionRelation(goblinFaction.ID, 0f);
				}
			}
			this.AddFaction(goblinFaction);
		}

		/// <summary>
		/// Builds one BeetleFaction from a random Beetle definition and sets relation 0 both ways
		/// with every existing faction. It also runs for saves before version 62.
		/// </summary>
		private void GenerateBeetleFaction()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Beetle)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			BeetleFaction beetleFaction = new BeetleFaction(candidateDefs[random.Next(candidateDefs.Count)], null);
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					beetleFaction.SetFactionRelation(factionEntry.Value.ID, 0f);
					factionEntry.Value.SetFactionRelation(beetleFaction.ID, 0f);
				}
			}
			this.AddFaction(beetleFaction);
		}

		/// <summary>
		/// Builds one MantFaction and sets relation -100 in both directions with every existing
		/// faction, the player included.
		/// </summary>
		private void GenerateStartingMantFaction()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Mant)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			MantFaction mantFaction = new MantFaction(candidateDefs[random.Next(candidateDefs.Count)], null, 200f);
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					mantFaction.SetFactionRelation(factionEntry.Value.ID, -100f);
					factionEntry.Value.SetFactionRelation(mantFaction.ID, -100f);
				}
			}
			this.AddFaction(mantFaction);
		}

		/// <summary>
		/// Creates several plain Faction objects from Undead definitions, one member each, placed
		/// in the outer band of the map. None of them are UndeadFaction instances.
		/// </summary>
		private void GenerateZombieFactions()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Undead)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			// The count scales with map area. For example, a 256 by 256 map gives 65536 * 0.0002 =
			// 13.1, which becomes 13 factions.
			int factionCount = (int)((float)map.MapHeight * map.mMapWidth * 0.0002f);
			for (int i = 0; i < factionCount; i++)
			{
				Faction faction = new Faction(candidateDefs[random.Next(candidateDefs.Count)], null, -50f);
				int x = random.Next(map.MapWidth);
				int y = random.Next(map.MapHeight);
				// The margin is one eighth of each dimension. For a width of 256 it is 32.
				int marginX = (int)(map.mMapWidth / 8f);
				int marginY = (int)(map.mMapHeight / 8f);
				// A point that falls inside the central area, beyond the margin on every side, is
				// moved out to the margin line. A coin flip picks the axis, and the point goes to
				// the nearer side. For example, with width 256, x = 150 on the X axis becomes 224.
				if (x > marginX)
				{
					if (x < map.MapWidth - marginX && y > marginY)
					{
						if (y < map.MapHeight - marginY)
						{
							if (random.Next(2) == 0)
							{
								if (x > map.mMapWidth * 0.5f)
								{
									x = map.mMapWidth - marginX;
								}
								else
								{
									x = marginX;
								}
							}
							else if (y > map.mMapHeight * 0.5f)
							{
								y = map.mMapHeight - marginY;
							}
							else
							{
								y = marginY;
							}
						}
					}
				}
				faction.SpawnRandomMember(this.EmbarkSpawnPoint(new Vector2(x, y)), BehaviorType.Default);
				this.AddFaction(faction);
			}
		}

		/// <summary>
		/// Spawns members of the existing neutral faction in random columns, with the neutral
		/// animal behavior. The count scales with map area: a 256 by 256 map gives 2.62, so 2
		/// members.
		/// </summary>
		private void GenerateNeutralFaction()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			Faction neutralFaction = this.NeutralFaction;
			for (int i = 0; i < (int)(map.MapHeight * map.mMapWidth * 4E-05f); i++)
			{
				neutralFaction.SpawnRandomMember(this.EmbarkSpawnPoint(new Vector2(random.Next(map.MapWidth), random.Next(map.MapHeight))), BehaviorType.ComputerNeutralAnimal);
			}
		}

		/// <summary>
		/// Picks a random EnemySmall definition and builds it through CreateOrcs, so bandits get
		/// the same value range, player relations and optional notice as orcs. At least one
		/// EnemySmall definition must exist.
		/// </summary>
		private void GenerateBandits(bool startingBandits = false)
		{
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.EnemySmall)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			this.CreateOrcs(candidateDefs[random.Next(candidateDefs.Count)], startingBandits);
		}

		/// <summary>
		/// Builds only the first Orcs definition found in dictionary order, and nothing if there is
		/// none.
		/// </summary>
		private void GenerateOrcs(bool startingOrcs = false)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Orcs)
					{
						this.CreateOrcs(factionDef, startingOrcs);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds a plain faction from def, sets relation 0 with the player in both directions, and
		/// adds it. It throws if the player faction isn't present yet.
		/// </summary>
		private void CreateOrcs(GameLibrary.FactionDef def, bool startingOrcs = false)
		{
			float distanceScale = 100f;
			using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Faction> current = enumerator.Current;
					if (current.Value.FactionDef.Type == GameLibrary.FactionType.FriendlyCiv)
					{
						distanceScale += 25f;
					}
				}
			}
			// The value grows by 25 for each FriendlyCiv faction. With one friendly civ the scale
			// is 125, so the value is drawn from 61500 to 62000.
			Faction faction = new Faction(def, null, GnomanEmpire.Instance.RandomInRange(-1000f + 500f * distanceScale, -500f + 500f * distanceScale));
			faction.SetFactionRelation(Game.Faction.PlayerFactionID, 0f);
			this.PlayerFaction.SetFactionRelation(faction.ID, 0f);
			this.AddFaction(faction);
			// Only starting orcs or bandits post a founding notice. Factions added later by
			// HandleDayStart pass false and post none.
			if (startingOrcs)
			{
				NotificationManager notificationManager = GnomanEmpire.Instance.World.NotificationManager;
				string subType = faction.SubType();
				// Chooses the article: the suffix becomes "n " plus the sub type when it starts
				// with a lowercase vowel, so the message reads "an", and " " plus the sub type
				// otherwise. This reads the first character, so the sub type must not be empty.
				if (LanguageSettings.IsLowerCaseVowel(subType[0]))
				{
					subType = "n " + subType;
				}
				else
				{
					subType = " " + subType;
				}
				notificationManager.AddNotification(string.Format("{0} has been recently founded by a{1}", faction.Name, subType), true);
			}
		}

		/// <summary>
		/// Builds a WildFaction from a random Wild definition.
		/// </summary>
		private void GenerateStartingWildFaction()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Wild)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			WildFaction faction = new WildFaction(candidateDefs[random.Next(candidateDefs.Count)], null);
			// Only the relation toward the player is set on the new faction. Every existing
			// faction, in turn, sets relation 0 toward it.
			faction.SetFactionRelation(Game.Faction.PlayerFactionID, 0f);
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					factionEntry.Value.SetFactionRelation(faction.ID, 0f);
				}
			}
			this.AddFaction(faction);
		}

		/// <summary>
		/// Builds one UndeadFaction and sets relation 0 both ways with every existing faction. It
		/// also runs for saves before version 63.
		/// </summary>
		private void GenerateStartingZombieFaction()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Undead)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			UndeadFaction faction = new UndeadFaction(candidateDefs[random.Next(candidateDefs.Count)], null);
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					faction.SetFactionRelation(factionEntry.Value.ID, 0f);
					factionEntry.Value.SetFactionRelation(faction.ID, 0f);
				}
			}
			this.AddFaction(faction);
		}

		/// <summary>
		/// Builds a plain faction from a random Subteranean definition.
		/// </summary>
		private void GenerateStartingGoblinLoyalists()
		{
			Map map = GnomanEmpire.Instance.Map;
			Random random = GnomanEmpire.Instance.Rand;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<GameLibrary.FactionDef> candidateDefs = new List<GameLibrary.FactionDef>();
			using (Dictionary<string, GameLibrary.FactionDef>.Enumerator enumerator = gameDefs.FactionDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, GameLibrary.FactionDef> current = enumerator.Current;
					GameLibrary.FactionDef factionDef = current.Value;
					if (factionDef.Type == GameLibrary.FactionType.Subteranean)
					{
						candidateDefs.Add(factionDef);
					}
				}
			}
			Faction faction = new Faction(candidateDefs[random.Next(candidateDefs.Count)], null, 0f);
			// The relation is one-sided: the new faction holds -100 toward the player, and every
			// existing faction, the player included, holds -100 toward it.
			faction.SetFactionRelation(Game.Faction.PlayerFactionID, -100f);
			using (Dictionary<uint, Faction>.Enumerator enumerator2 = this.mFactions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<uint, Faction> factionEntry = enumerator2.Current;
					factionEntry.Value.SetFactionRelation(faction.ID, -100f);
				}
			}
			this.AddFaction(faction);
		}

		/// <summary>
		/// Hands the character to the first faction in dictionary order whose definition type is
		/// Undead. It returns null when no such faction exists. The cast expects that faction to be
		/// an UndeadFaction.
		/// </summary>
		public Zombie SpawnZombie(Character character)
		{
			using (Dictionary<uint, Faction>.Enumerator enumerator = this.mFactions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<uint, Faction> current = enumerator.Current;
					if (current.Value.FactionDef.Type == GameLibrary.FactionType.Undead)
					{
						UndeadFaction undeadFaction = current.Value as UndeadFaction;
						return undeadFaction.SpawnZombie(character);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the lowest cell with a natural floor in the column at xy, climbing from Z = 0. If
		/// the column runs out first, it steps back to the last level. If even the Z = 0 cell is
		/// null, the result has Z = -1.
		/// </summary>
		private Vector3 EmbarkSpawnPoint(Vector2 xy)
		{
			Map map = GnomanEmpire.Instance.Map;
			Vector3 position = new Vector3(xy.X, xy.Y, 0f);
			MapCell cell = map.GetCell(position);
			while (cell != null && !cell.HasNaturalFloor())
			{
				position.Z += 1f;
				cell = map.GetCell(position);
			}
			if (cell == null)
			{
				position.Z -= 1f;
			}
			return position;
		}

		/// <summary>
		/// Estimates an item's value from a randomly chosen recipe, so repeated calls can differ.
		/// With no recipe it uses Item.Value directly. A conversion recipe values the item in the
		/// converted material. Otherwise it takes the component value times the quality multiplier
		/// plus the base value. For example, two components worth 5 each, a multiplier of 1.5 and a
		/// base of 10 give 10 * 1.5 + 10 = 25.
		/// </summary>
		public float GuessValue(string itemID, string materialID, GameLibrary.ItemQuality quality = GameLibrary.ItemQuality.Average)
		{
			Dictionary<string, List<GameLibrary.CraftableItem>> recipesByWorkshop = this.FindCraftableItems(itemID, materialID);
			if (recipesByWorkshop.Count == 0)
			{
				return Item.Value(itemID, materialID, quality);
			}
			// First picks a random workshop from the grouped result, then a random recipe inside
			// it, so every workshop is equally likely whatever its recipe count.
			List<GameLibrary.CraftableItem> recipes = Enumerable.ToList<KeyValuePair<string, List<GameLibrary.CraftableItem>>>(recipesByWorkshop)[GnomanEmpire.Instance.Rand.Next(recipesByWorkshop.Count)].Value;
			if (recipes.Count == 0)
			{
				return Item.Value(itemID, materialID, quality);
			}
			GameLibrary.CraftableItem ci = recipes[GnomanEmpire.Instance.Rand.Next(recipes.Count)];
			if (ci.ConversionMaterial != "MATERIALID_NONE")
			{
				return Item.Value(itemID, ci.ConversionMaterial, quality);
			}
			GameLibrary.ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(itemID);
			return this.GuessValue(ci, materialID) * Item.ValueMultiplier(itemID, quality) + itemDef.BaseValue;
		}

		/// <summary>
		/// Sums component values times their quantities. Only the first component uses the recipe's
		/// material. Later components get a freshly guessed material. The recipe must have at least
		/// one component.
		/// </summary>
		private float GuessValue(GameLibrary.CraftableItem ci, string useMatIfNone)
		{
			string materialID = (ci.ConversionMaterial != "MATERIALID_NONE") ? ci.ConversionMaterial : useMatIfNone;
			float value = this.GuessValue(ci.Components[0].ItemID, materialID, GameLibrary.ItemQuality.Average) * ci.Components[0].Quantity;
			for (int i = 1; i < ci.Components.Length; i++)
			{
				materialID = this.GuessMaterial(ci.Components[i].ItemID, "MATERIALID_NONE");
				value += this.GuessValue(ci.Components[i].ItemID, materialID, GameLibrary.ItemQuality.Average) * ci.Components[i].Quantity;
			}
			return value;
		}

		/// <summary>
		/// Builds an item and, for a non-conversion recipe, its whole tree of component items. A
		/// missing material is guessed first. The fallback branches without a recipe don't set
		/// Quality.
		/// </summary>
		public Item GenerateItem(Vector3 position, string itemID, string materialID, GameLibrary.ItemQuality quality = GameLibrary.ItemQuality.Average)
		{
			if (materialID == "MATERIALID_NONE")
			{
				materialID = this.GuessMaterial(itemID, "MATERIALID_NONE");
			}
			Dictionary<string, List<GameLibrary.CraftableItem>> recipesByWorkshop = this.FindCraftableItems(itemID, materialID);
			if (recipesByWorkshop.Count == 0)
			{
				return new Item(position, itemID, materialID);
			}
			List<GameLibrary.CraftableItem> recipes = Enumerable.ToList<KeyValuePair<string, List<GameLibrary.CraftableItem>>>(recipesByWorkshop)[GnomanEmpire.Instance.Rand.Next(recipesByWorkshop.Count)].Value;
			if (recipes.Count == 0)
			{
				return new Item(position, itemID, materialID);
			}
			GameLibrary.CraftableItem ci = recipes[GnomanEmpire.Instance.Rand.Next(recipes.Count)];
			// A conversion recipe gives an item directly in the converted material, with no
			// component items.
			if (ci.ConversionMaterial != "MATERIALID_NONE")
			{
				return new Item(position, itemID, ci.ConversionMaterial)
				{
					Quality = quality
				};
			}
			// Component items are generated recursively, and each one is spawned and then taken
			// off the map by GenerateProtoItems.
			List<Item> proto_items = this.GenerateProtoItems(position, ci, materialID);
			return new Item(position, itemID, proto_items)
			{
				Quality = quality
			};
		}

		/// <summary>
		/// Same recipe selection as GenerateItem, but it guesses no material and has no conversion
		/// branch. GenerateProtoItems still applies a conversion material to the first component.
		/// </summary>
		public StorageContainer GenerateStorageContainer(Vector3 position, string itemID, string materialID, GameLibrary.ItemQuality quality = GameLibrary.ItemQuality.Average)
		{
			Dictionary<string, List<GameLibrary.CraftableItem>> recipesByWorkshop = this.FindCraftableItems(itemID, materialID);
			if (recipesByWorkshop.Count == 0)
			{
				return new StorageContainer(position, itemID, materialID);
			}
			List<GameLibrary.CraftableItem> recipes = Enumerable.ToList<KeyValuePair<string, List<GameLibrary.CraftableItem>>>(recipesByWorkshop)[GnomanEmpire.Instance.Rand.Next(recipesByWorkshop.Count)].Value;
			if (recipes.Count == 0)
			{
				return new StorageContainer(position, itemID, materialID);
			}
			GameLibrary.CraftableItem ci = recipes[GnomanEmpire.Instance.Rand.Next(recipes.Count)];
			List<Item> proto_items = this.GenerateProtoItems(position, ci, materialID);
			return new StorageContainer(position, itemID, proto_items)
			{
				Quality = quality
			};
		}

		/// <summary>
		/// Generates Quantity items for each component through GenerateItem, which recurses into
		/// their own recipes. Each item is spawned immediately and then removed from the cell at
		/// pos, so the list becomes their only holder. A recipe with no components gives an empty
		/// list.
		/// </summary>
		private List<Item> GenerateProtoItems(Vector3 pos, GameLibrary.CraftableItem ci, string useMatIfNone)
		{
			if (ci.Components.Length == 0)
			{
				return new List<Item>();
			}
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			List<Item> list = new List<Item>();
			string materialID = (ci.ConversionMaterial != "MATERIALID_NONE") ? ci.ConversionMaterial : useMatIfNone;
			for (int i = 0; i < ci.Components[0].Quantity; i++)
			{
				Item item = this.GenerateItem(pos, ci.Components[0].ItemID, materialID, GameLibrary.ItemQuality.Average);
				entityManager.SpawnEntityImmediate(item);
				list.Add(item);
			}
			for (int j = 1; j < ci.Components.Length; j++)
			{
				materialID = this.GuessMaterial(ci.Components[j].ItemID, "MATERIALID_NONE");
				for (int k = 0; k < ci.Components[j].Quantity; k++)
				{
					Item item = this.GenerateItem(pos, ci.Components[j].ItemID, materialID, GameLibrary.ItemQuality.Average);
					entityManager.SpawnEntityImmediate(item);
					list.Add(item);
				}
			}
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			MapCell cell = GnomanEmpire.Instance.Map.GetCell(pos);
			// The items were spawned at pos, so removing them here keeps them from also lying
			// loose on that cell.
			using (List<Item>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Item current = enumerator.Current;
					cell.RemoveObject(current);
				}
			}
			return list;
		}

		/// <summary>
		/// Follows a chain of randomly chosen recipes through each first component. It stops with a
		/// weighted material pick when an item has no usable recipe or a recipe has no components,
		/// and it returns the conversion material when a conversion recipe is reached.
		/// </summary>
		public string GuessMaterial(string itemID, string materialID = "MATERIALID_NONE")
		{
			GameLibrary.WorkshopSettings workshopSettings = GnomanEmpire.Instance.GameDefs.WorkshopSettings;
			Dictionary<string, List<GameLibrary.CraftableItem>> recipesByWorkshop = this.FindCraftableItems(itemID, materialID);
			if (recipesByWorkshop.Count == 0)
			{
				return workshopSettings.PickWeightedMaterial(itemID, GnomanEmpire.Instance.Rand, materialID);
			}
			List<GameLibrary.CraftableItem> recipes = Enumerable.ToList<KeyValuePair<string, List<GameLibrary.CraftableItem>>>(recipesByWorkshop)[GnomanEmpire.Instance.Rand.Next(recipesByWorkshop.Count)].Value;
			if (recipes.Count == 0)
			{
				return workshopSettings.PickWeightedMaterial(itemID, GnomanEmpire.Instance.Rand, materialID);
			}
			GameLibrary.CraftableItem craftableItem = recipes[GnomanEmpire.Instance.Rand.Next(recipes.Count)];
			// Checked before the conversion test, so a component-less conversion recipe still
			// falls back to a weighted pick.
			if (craftableItem.Components.Length == 0)
			{
				return workshopSettings.PickWeightedMaterial(itemID, GnomanEmpire.Instance.Rand, materialID);
			}
			if (craftableItem.ConversionMaterial != "MATERIALID_NONE")
			{
				return craftableItem.ConversionMaterial;
			}
			// Recurses through the first component, which ends only when the chain reaches an item
			// that takes one of the stopping branches above.
			return this.GuessMaterial(craftableItem.Components[0].ItemID, materialID);
		}

		/// <summary>
		/// Adds ci to the list for workshopID, creating that list on first use.
		/// </summary>
		private void CropToWorkshop(ref Dictionary<string, List<GameLibrary.CraftableItem>> filtered, string workshopID, GameLibrary.CraftableItem ci)
		{
			if (filtered.TryGetValue(workshopID, out List<GameLibrary.CraftableItem> list))
			{
				list.Add(ci);
				return;
			}
			list = new List<GameLibrary.CraftableItem>();
			list.Add(ci);
			filtered.Add(workshopID, list);
		}

		/// <summary>
		/// Groups by workshop the recipes that make itemID, leaving out six special workshops and
		/// recipes marked DisallowAutoGen. When a material is given, non-conversion recipes are
		/// kept only if their first component can be that material. Conversion recipes for that
		/// material are preferred, then non-conversion recipes, and otherwise every match is
		/// returned.
		/// </summary>
		public Dictionary<string, List<GameLibrary.CraftableItem>> FindCraftableItems(string itemID, string materialID)
		{
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			GameLibrary.WorkshopSettings workshopSettings = gameDefs.WorkshopSettings;
			Dictionary<string, List<GameLibrary.CraftableItem>> recipesByWorkshop = new Dictionary<string, List<GameLibrary.CraftableItem>>();
			using (Dictionary<string, GameLibrary.WorkshopDef>.Enumerator enumerator = gameDefs.WorkshopDefs.GetEnumerator())
			{
			    while (enumerator.MoveNext())
			    {
			        KeyValuePair<string, GameLibrary.WorkshopDef> current = enumerator.Current;
			        if (!(current.Key == workshopSettings.ButcherShopID) && !(current.Key == workshopSettings.TinkerBenchID) && !(current.Key == workshopSettings.MarketStallID) && !(current.Key == workshopSettings.SmelterID) && !(current.Key == workshopSettings.ProspectorID) && !(current.Key == workshopSettings.TrainingGroundsID))
			        {
			            GameLibrary.WorkshopDef workshopDef = current.Value;
			            List<GameLibrary.CraftableItem> recipes = new List<GameLibrary.CraftableItem>();
			            GameLibrary.CraftableItem[] craftableItems = workshopDef.CraftableItems;
			            for (int i = 0; i < craftableItems.Length; i++)
			            {
			                GameLibrary.CraftableItem craftableItem = craftableItems[i];
			                if (craftableItem.ItemID == itemID && !craftableItem.DisallowAutoGen)
			                {
			                    // When no material is asked for, every matching recipe passes
			                    // straight through to the grouping below.
			                    if (materialID != "MATERIALID_NONE")
			                    {
			                        if (craftableItem.ConversionMaterial == "MATERIALID_NONE")
			                        {
			                            if (craftableItem.Components[0].RestrictedMaterials.Contains(materialID))
			                            {
			                                continue;
			                            }
			                            // Calls GuessMaterial, which calls back into this method,
			                            // and the guess is random. A recipe can therefore pass on
			                            // one call and fail on the next.
			                            if (this.GuessMaterial(craftableItem.Components[0].ItemID, materialID) != materialID)
			                            {
			                                continue;
			                            }
			                            recipes.Add(craftableItem);
			                            continue;
			                        }
			                    }
			                    recipes.Add(craftableItem);
			                }
			            }
			            if (recipes.Count > 0)
			            {
			                recipesByWorkshop.Add(current.Key, recipes);
			            }
			        }
			    }
			}
			// With no material given, no conversion can match, because its material is never
			// "MATERIALID_NONE". The result is then the non-conversion recipes, or, when there are
			// none, the whole set, which holds only conversion recipes.
			Dictionary<string, List<GameLibrary.CraftableItem>> nonConversions = new Dictionary<string, List<GameLibrary.CraftableItem>>();
			Dictionary<string, List<GameLibrary.CraftableItem>> conversions = new Dictionary<string, List<GameLibrary.CraftableItem>>();
			using (Dictionary<string, List<GameLibrary.CraftableItem>>.Enumerator enumerator2 = recipesByWorkshop.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<string, List<GameLibrary.CraftableItem>> workshopRecipes = enumerator2.Current;
					foreach (GameLibrary.CraftableItem recipe in workshopRecipes.Value)
					{
						if (recipe.ConversionMaterial != "MATERIALID_NONE")
						{
							if (recipe.ConversionMaterial == materialID)
							{
								this.CropToWorkshop(ref conversions, workshopRecipes.Key, recipe);
							}
						}
						else
						{
							this.CropToWorkshop(ref nonConversions, workshopRecipes.Key, recipe);
						}
					}
				}
			}
			if (conversions.Count > 0)
			{
				return conversions;
			}
			if (nonConversions.Count > 0)
			{
				return nonConversions;
			}
			return recipesByWorkshop;
		}

		/// <summary>
		/// Spawns one settler from the new-game settings at its offset from the embark point, gives
		/// it a profession and random skills, and then creates its held items.
		/// </summary>
		private void CreateSettler(Vector2 embarkPoint, GameLibrary.NewGameSettings.Settler settler)
		{
			Vector3 spawnPoint = this.EmbarkSpawnPoint(embarkPoint + settler.Offset);
			Character character = new Character(spawnPoint, settler.RaceID, Game.Faction.PlayerFactionID);
			// Starting settlers get the player-character behavior.
			character.SetBehavior(BehaviorType.PlayerCharacter);
			Profession profession = null;
			using (List<Profession>.Enumerator enumerator = GnomanEmpire.Instance.Fortress.Professions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Profession current = enumerator.Current;
					if (current.Title == settler.Profession)
					{
						profession = current;
						break;
					}
				}
			}
			// An unknown profession title falls back to the first fortress profession, so the list
			// must not be empty.
			if (profession == null)
			{
				profession = GnomanEmpire.Instance.Fortress.Professions[0];
			}
			character.Mind.Profession = profession;
			character.Mind.AdjustHappiness(120f);
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<string> laborSkills = gameDefs.CharacterSettings.LaborSkills;
			using (List<string>.Enumerator enumerator2 = laborSkills.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					string laborSkill = enumerator2.Current;
					if (character.Mind.IsSkillAllowed(laborSkill))
					{
						// Allowed labor skills draw from 8 to 20 with a mean of 14. Disallowed
						// ones are set to 0.
						this.AssignSkill(character, laborSkill, 8, 20, 14);
					}
					else
					{
						this.AssignSkill(character, laborSkill, 0, 0, 0);
					}
				}
			}
			List<string> combatSkills = gameDefs.CharacterSettings.CombatSkills;
			using (List<string>.Enumerator enumerator3 = combatSkills.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					string combatSkill = enumerator3.Current;
					this.AssignSkill(character, combatSkill, 5, 14, 10);
				}
			}
			// The settler is spawned before picking anything up, and each held item is created
			// through CreateItem, which also registers it with the fortress.
			GnomanEmpire.Instance.EntityManager.SpawnEntity(character);
			using (List<GameLibrary.NewGameSettings.ItemSettings>.Enumerator enumerator4 = settler.HeldItems.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					GameLibrary.NewGameSettings.ItemSettings heldItem = enumerator4.Current;
					string itemID = heldItem.SelectItem(GnomanEmpire.Instance.Rand);
					// A quantity of -1 means a single item. The same rule holds in CreateItem and
					// CreateContainer.
					int quantity = (heldItem.Quantity == -1) ? 1 : heldItem.Quantity;
					for (int i = 0; i < quantity; i++)
					{
						character.PickupItem(this.CreateItem(spawnPoint, itemID, heldItem.MaterialID));
					}
				}
			}
		}

		/// <summary>
		/// The spread is half the larger distance from the mean to a bound. Labor gives max(6, 6) *
		/// 0.5 = 3, and combat gives max(5, 4) * 0.5 = 2.5. The drawn value is rounded to an int.
		/// </summary>
		private void AssignSkill(Character newCharacter, string name, int min, int max, int mean)
		{
			double level = GnomanEmpire.MappedNormalDistribution(min, max, mean, System.Math.Max(mean - min, max - mean) * 0.5f);
			newCharacter.SetSkillLevel(name, (int)Math.Round(level));
		}

		/// <summary>
		/// Finds the first race class in the neutral faction's squads whose race matches, and
		/// spawns the animal as a neutral member with the configured gender. It returns null and
		/// spawns nothing if no squad lists the race.
		/// </summary>
		private Character CreateFarmAnimal(Vector2 embarkPoint, GameLibrary.NewGameSettings.FarmAnimal farmAnimal)
		{
			Vector3 position = this.EmbarkSpawnPoint(embarkPoint + farmAnimal.Offset);
			GameLibrary.RaceClassDef raceClassDef = null;
			using (List<GameLibrary.SquadDef>.Enumerator enumerator = this.NeutralFaction.FactionDef.Squads.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameLibrary.SquadDef current = enumerator.Current;
					using (List<GameLibrary.RaceClassDef>.Enumerator enumerator2 = current.Classes.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							GameLibrary.RaceClassDef raceClass = enumerator2.Current;
							if (raceClass.RaceID == farmAnimal.RaceID)
							{
								raceClassDef = raceClass;
								break;
							}
						}
					}
					if (raceClassDef != null)
					{
						break;
					}
				}
			}
			if (raceClassDef == null)
			{
				return null;
			}
			Character result = this.NeutralFaction.SpawnMember(position, raceClassDef, BehaviorType.Default);
			result.History.SetGender(farmAnimal.Gender);
			return result;
		}

		/// <summary>
		/// Generates an item with its component tree, spawns it at once and adds it to the fortress
		/// stock.
		/// </summary>
		private Item CreateItem(Vector3 gridPoint, string itemID, string materialID)
		{
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			Item result = this.GenerateItem(gridPoint, itemID, materialID, GameLibrary.ItemQuality.Average);
			entityManager.SpawnEntityImmediate(result);
			fortress.AddItem(result);
			return result;
		}

		/// <summary>
		/// Creates quantity copies of one selected item ID. The ID is picked once, so every copy
		/// shares it, while each copy's material may be guessed separately.
		/// </summary>
		private void CreateItem(Vector2 embarkPoint, GameLibrary.NewGameSettings.ItemGenSettings itemGenSettings)
		{
			Vector3 gridPoint = this.EmbarkSpawnPoint(embarkPoint + itemGenSettings.Offset);
			string itemID = itemGenSettings.SelectItem(GnomanEmpire.Instance.Rand);
			int quantity = (itemGenSettings.Quantity == -1) ? 1 : itemGenSettings.Quantity;
			for (int i = 0; i < quantity; i++)
			{
				this.CreateItem(gridPoint, itemID, itemGenSettings.MaterialID);
			}
		}

		/// <summary>
		/// Builds quantity containers of one selected type and fills each from the contents list,
		/// keeping only items the storage definition allows.
		/// </summary>
		private void CreateContainer(Vector2 embarkPoint, GameLibrary.NewGameSettings.ContainerGenSettings containerGenSettings)
		{
			Vector3 gridPoint = this.EmbarkSpawnPoint(embarkPoint + containerGenSettings.Offset);
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			int quantity = (containerGenSettings.Quantity == -1) ? 1 : containerGenSettings.Quantity;
			string itemID = containerGenSettings.SelectItem(GnomanEmpire.Instance.Rand);
			GameLibrary.ItemDef itemDef = gameDefs.ItemDef(itemID);
			GameLibrary.StorageDef storageDef = gameDefs.StorageDef(gameDefs.ItemSettings.ItemIDToStorageID(itemID));
			for (int i = 0; i < quantity; i++)
			{
				StorageContainer storageContainer = this.GenerateStorageContainer(gridPoint, itemID, containerGenSettings.MaterialID, GameLibrary.ItemQuality.Average);
				// Capacity is the container's Storage effect. A contents entry with quantity -1
				// takes whatever capacity is left at that point.
				int capacity = (int)itemDef.EffectAmount(GameLibrary.ItemEffectType.Storage);
				using (List<GameLibrary.NewGameSettings.ItemSettings>.Enumerator enumerator = containerGenSettings.Contents.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GameLibrary.NewGameSettings.ItemSettings current = enumerator.Current;
						int count = (current.Quantity == -1) ? capacity : current.Quantity;
						string contentItemID = current.SelectItem(GnomanEmpire.Instance.Rand);
						if (storageDef.AllowedItems.IsItemAllowed(contentItemID))
						{
							string contentMaterialID = current.MaterialID;
							// Containers that require same contents accept only the item ID of the
							// first stored resource and use its material. For an empty container,
							// one item is created first to fix the material.
							if (storageDef.RequireSame)
							{
								if (storageContainer.ContainedResources.Count > 0)
								{
									if (contentItemID != storageContainer.ContainedResources[0].ItemID)
									{
										continue;
									}
									contentMaterialID = storageContainer.ContainedResources[0].MaterialID;
								}
								else
								{
									// Counts toward the total. For example, capacity 10 with
									// quantity -1 gives count 10. This item brings count and
									// capacity to 9, the loop adds 9 more, and capacity ends at 0.
									Item item = this.CreateItem(gridPoint, contentItemID, contentMaterialID);
									item.Cell().RemoveObject(item);
									storageContainer.AddItem(item);
									contentMaterialID = item.MaterialID;
									count--;
									capacity--;
								}
							}
							// Each item is taken off its map cell so it lives only in the
							// container.
							for (int j = 0; j < count; j++)
							{
								Item item = this.CreateItem(gridPoint, contentItemID, contentMaterialID);
								item.Cell().RemoveObject(item);
								storageContainer.AddItem(item);
							}
							// Capacity isn't used to stop the loop. It only shrinks what a later
							// -1 entry receives.
							capacity -= count;
						}
					}
				}
				GnomanEmpire.Instance.Fortress.CreateItem(storageContainer);
			}
		}

		/// <summary>
		/// The first item seeds the pile. Then quantity more items of the same ID and material are
		/// added, so a quantity of 5 gives 6 items in all.
		/// </summary>
		private void CreatePile(Vector2 embarkPoint, GameLibrary.NewGameSettings.ItemGenSettings pileGenSettings)
		{
			Vector3 gridPoint = this.EmbarkSpawnPoint(embarkPoint + pileGenSettings.Offset);
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			string itemID = pileGenSettings.SelectItem(GnomanEmpire.Instance.Rand);
			Item item = this.CreateItem(gridPoint, itemID, pileGenSettings.MaterialID);
			ResourcePile resourcePile = new ResourcePile(gridPoint, item);
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			GameLibrary.ItemDef itemDef = gameDefs.ItemDef(gameDefs.ItemSettings.ItemIDToPileID(itemID));
			// A quantity of -1 uses the Storage effect of the pile definition mapped from the item
			// ID.
			int quantity = (pileGenSettings.Quantity == -1) ? ((int)itemDef.EffectAmount(GameLibrary.ItemEffectType.Storage)) : pileGenSettings.Quantity;
			for (int i = 0; i < quantity; i++)
			{
				item = this.CreateItem(gridPoint, itemID, item.MaterialID);
				item.Cell().RemoveObject(item);
				resourcePile.AddItem(item);
			}
			GnomanEmpire.Instance.Fortress.CreateItem(resourcePile);
		}

		/// <summary>
		/// Returns null for an unknown ID instead of throwing, unlike PlayerFaction and
		/// NeutralFaction.
		/// </summary>
		public Faction Faction(uint id)
		{
			if (this.mFactions.TryGetValue(id, out Faction result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if a faction with the same ID is already
		/// present.
		/// </summary>
		public void AddFaction(Faction faction)
		{
			this.mFactions.Add(faction.ID, faction);
		}

		/// <summary>
		/// Ignores cells at Z of 0 or below. Otherwise it records or overwrites the current hour
		/// for the cell.
		/// </summary>
		public void MinedCell(Vector3 pos)
		{
			if (pos.Z <= 0f)
			{
				return;
			}
			Region region = GnomanEmpire.Instance.Region;
			this.mMinedCellTimes[pos] = region.Day * 24f + region.Time.Value;
		}

		/// <summary>
		/// True when the cell was never recorded or was dug more than 168 hours ago. An expired
		/// record is removed here as well as in OnSerializationComplete. For example, a cell dug at
		/// hour 54 allows spawning at hour 223.
		/// </summary>
		public bool CanSpawnUnderground(Vector3 pos)
		{
			float minedTime;
			if (!this.mMinedCellTimes.TryGetValue(pos, out minedTime))
			{
				return true;
			}
			Region region = GnomanEmpire.Instance.Region;
			float currentHour = region.Day * 24f + region.Time.Value;
			if (currentHour - minedTime > 168f)
			{
				this.mMinedCellTimes.Remove(pos);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns a stored race integer into a race ID string. Each save-version range maps one
		/// specific value to "RACEID_DWARF". A value of 7 maps to it for every version, and any
		/// other value goes through the RaceID enum.
		/// </summary>
		public static string ConvertRaceID(int race)
		{
			if (GnomanEmpire.Instance.LoadingSaveVersion < 61u)
			{
				int dwarfRace = 2;
				if (race == dwarfRace)
				{
					return "RACEID_DWARF";
				}
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < 64u)
			{
				int dwarfRace = -528;
				if (race == dwarfRace)
				{
					return "RACEID_DWARF";
				}
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < 66u)
			{
				int dwarfRace = 128;
				if (race == dwarfRace)
				{
					return "RACEID_DWARF";
				}
			}
			// Reached after a version-specific test fails, so for an old save both that version's
			// value and 7 give the dwarf ID.
			if (race == 7)
			{
				return "RACEID_DWARF";
			}
			// A value with no RaceID member gives its number as text.
			return ((GameLibrary.RaceID)race).ToString();
		}
	}
}
