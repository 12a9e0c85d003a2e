/*
 * Runs one goblin faction's raids: it schedules raid and tunnel-raid envoys, spawns their squads
 * at a region entry point when they arrive, and handles their loot and their return. Update calls
 * CreateRaidingParty once the spawn timer and game mode allow it. The envoy hooks
 * EnvoyIsOnLocation and EnvoyHasReturned pass envoys to SpawnEnvoy and SpawnTunnelRaid, or queue a
 * tunnel raid after an empty-handed raid. mRaiders, mTunnelEntrance and mRaidStrengthMultiplier
 * are saved by Serialize and read back in the same order by the BinaryReader constructor. Static
 * helpers turn the global enemy strength and GoblinSettings into raid strength, faction count,
 * desired loot value and item checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class GoblinFaction : Faction
	{
		/// <summary>
		/// Only characters made by SpawnGoblinRaider are added here, not tunnelers. MemberDied and
		/// MemberLeftRegion remove them, and Serialize saves them by entity ID.
		/// </summary>
		private List<Character> mRaiders;
		/// <summary>
		/// Changes only through SetTunnelEntrance or loading. When it is null, Serialize writes a
		/// fixed uint in place of an ID.
		/// </summary>
		private GoblinTunnel mTunnelEntrance;
		/// <summary>
		/// Scales the strength of the next party made by CreateRaidingParty or
		/// CreateTunnelRaidParty. Threaten raises it, and both of those methods reset it once a
		/// party is created.
		/// </summary>
		private float mRaidStrengthMultiplier;

		/// <summary>
		/// The travel distance is divided by the difficulty's AttackRate, so a higher rate means a
		/// shorter trip. For example, the default 6 with AttackRate 2 gives 3.
		/// </summary>
		public GoblinFaction(FactionDef factionDef, string name = null, float distance = 6f) : base(factionDef, name, distance)
		{
			mRaiders = new List<Character>();
			this.mReadyToSpawn = (A.ConstantPool.GetInt32(80508) != 0);
			mTunnelEntrance = null;
			mRaidStrengthMultiplier = A.ConstantPool.GetSingle(80512);
			DifficultySetting difficultySettings = GnomanEmpire.Instance.World.DifficultySettings;
			this.mDistance /= difficultySettings.AttackRate;
		}

		/// <summary>
		/// Saves older than the first version check hold no goblin-specific data, so the faction
		/// gets a fresh raider list and a random distance scaled by AttackRate. Saves older than
		/// the second check store raiders and tunnel but no multiplier, so the multiplier is not
		/// read for them.
		/// </summary>
		public GoblinFaction(BinaryReader reader, AIDirector aiDirector) : base(reader, aiDirector)
		{
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(80516))
			{
				mRaiders = new List<Character>();
				DifficultySetting difficultySettings = GnomanEmpire.Instance.World.DifficultySettings;
				this.mDistance = GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80520), A.ConstantPool.GetSingle(80524)) / difficultySettings.AttackRate;
				this.mReadyToSpawn = (A.ConstantPool.GetInt32(80528) != 0);
				mTunnelEntrance = null;
				return;
			}

			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			int raiderCount = reader.ReadInt32();
			mRaiders = new List<Character>(raiderCount);
			for (int i = A.ConstantPool.GetInt32(80532); i < raiderCount; i += A.ConstantPool.GetInt32(80536))
			{
				// Raiders are stored as entity IDs and looked up again. If the entity found is not
				// a Character, the as-cast puts null in the list.
				mRaiders.Add(entityManager.Entity(reader.ReadUInt32()) as Character);
			}

			mTunnelEntrance = entityManager.Entity(reader.ReadUInt32()) as GoblinTunnel;

			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(80540))
			{
				mRaidStrengthMultiplier = A.ConstantPool.GetSingle(80544);
				return;
			}

			mRaidStrengthMultiplier = reader.ReadSingle();
		}

		public List<Character> Raiders
		{
			get
			{
				return mRaiders;
			}
		}

		public GoblinTunnel TunnelEntrance
		{
			get
			{
				return mTunnelEntrance;
			}
		}

		/// <summary>
		/// The as-cast skips envoys that are not RaidingEnvoy, such as the tunnel raids made by
		/// CreateTunnelRaidParty.
		/// </summary>
		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

			// Recalculate Raid strengths. We have changed how these work.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)A.ConstantPool.GetInt32(80092))
			{
				foreach (Envoy current in this.mEnvoys)
				{
					RaidingEnvoy raidingEnvoy = current as RaidingEnvoy;
					if (raidingEnvoy != null)
					{
						raidingEnvoy.RecalculateStrength();
					}
				}
			}
		}

		/// <summary>
		/// The field order written here (base data, raider count, raider IDs, tunnel ID or marker,
		/// multiplier) must match what the BinaryReader constructor reads.
		/// </summary>
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			writer.Write(mRaiders.Count);
			foreach (Character current in mRaiders)
			{
				writer.Write(current.ID);
			}

			if (mTunnelEntrance == null)
			{
				writer.Write((uint)A.ConstantPool.GetInt32(80096));
			}
			else
			{
				writer.Write(mTunnelEntrance.ID);
			}

			writer.Write(mRaidStrengthMultiplier);
		}

		/// <summary>
		/// A raiding party is created only when the faction is ready, mNextSpawnTime is below the
		/// threshold, and the game mode is not Peaceful. If no squad has an allowed race,
		/// CreateRaidingParty leaves the timer unchanged, so this check passes again on the next
		/// update.
		/// </summary>
		public override void Update(float dt)
		{
			base.Update(dt);

			if (!this.mReadyToSpawn)
			{
				;
			}
			else if (this.mNextSpawnTime >= A.ConstantPool.GetSingle(80100))
			{
				;
			}
			else if (GnomanEmpire.Instance.World.GameMode == GameMode.Peaceful)
			{
				;
			}
			else
			{
				CreateRaidingParty(A.ConstantPool.GetSingle(80108));
			}
		}

		/// <summary>
		/// Sorts GoblinRaider squads from strongest to weakest. It keeps each squad's classes whose
		/// race the difficulty allows, then picks one class at random. The new character gets the
		/// Gobraider behavior and a profession named after its class, is spawned, and is tracked in
		/// mRaiders. Returns null when there are no raider squads or no allowed class.
		/// </summary>
		public Character SpawnGoblinRaider(Vector3 pos)
		{
			var values = FactionDef.Squads;

		    var validSquads =
		        from squad in values
		        where SquadType.GoblinRaider == squad.Type
		        select squad;

		    var combatGroups = (from goblin in validSquads
		                        orderby goblin.BaseCombatValue descending
		                        select goblin).ToList();

			if (combatGroups.Count == 0)
			{
				return null;
			}

			DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
			Random randomizer = GnomanEmpire.Instance.Rand;

		    List<RaceClassDef> validRaceClasses = new List<RaceClassDef>();
			foreach (SquadDef current in combatGroups)
			{
				validRaceClasses.Clear();
				foreach (RaceClassDef raceClass in current.Classes)
				{
					if (difficulty.IsRaceAllowed(raceClass.RaceID))
					{
						validRaceClasses.Add(raceClass);
					}
				}

				// The list is cleared for each squad, so after the loop it holds the allowed
				// classes of the first squad that passes this count. If no squad passes, it holds
				// those of the weakest squad.
				if (validRaceClasses.Count > A.ConstantPool.GetInt32(80112))
				{
					break;
				}
			}

			if (validRaceClasses.Count == 0)
			{
				return null;
			}

			Character character = new Character(pos, validRaceClasses[randomizer.Next(validRaceClasses.Count)], this.ID);
			character.SetBehavior(BehaviorType.Gobraider);

			Profession profession = new Profession(character.RaceClassDef.Name);
			character.Mind.Profession = profession;

			GnomanEmpire.Instance.EntityManager.SpawnEntity(character);
			mRaiders.Add(character);
			return character;
		}

		/// <summary>
		/// Uses the same squad and class choice as SpawnGoblinRaider, but for GoblinTunneler
		/// squads. The tunneler also gets starting items, and it is not added to mRaiders.
		/// </summary>
		public Tunneler SpawnGoblinTunneler(Vector3 pos)
		{
			var values = base.FactionDef.Squads;

		    var validSquads =
		        from squad in values
		        where SquadType.GoblinTunneler == squad.Type
		        select squad;

		    var combatGroups = (from goblin in validSquads
		                        orderby goblin.BaseCombatValue descending
		                        select goblin).ToList();

			if (!combatGroups.Any())
			{
				return null;
			}

			DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
			Random randomizer = GnomanEmpire.Instance.Rand;

            List<RaceClassDef> validRaceClasses = new List<RaceClassDef>();
			foreach (SquadDef current in combatGroups)
			{
				validRaceClasses.Clear();
				foreach (RaceClassDef raceClass in current.Classes)
				{
					if (difficulty.IsRaceAllowed(raceClass.RaceID))
					{
						validRaceClasses.Add(raceClass);
					}
				}

				if (validRaceClasses.Count > A.ConstantPool.GetInt32(80120))
				{
					break;
				}
			}

			if (!validRaceClasses.Any())
			{
				return null;
			}

			Tunneler tunneler = new Tunneler(pos, validRaceClasses[randomizer.Next(validRaceClasses.Count)], this.ID);
			tunneler.SetBehavior(BehaviorType.Goblinmachinegunner);

			Profession profession = new Profession(tunneler.RaceClassDef.Name);
			tunneler.Mind.Profession = profession;

			GenerateStartingItems(tunneler);

			GnomanEmpire.Instance.EntityManager.SpawnEntity(tunneler);

			return tunneler;
		}

		/// <summary>
		/// SpawnEnvoy both spawns the normal raid squads and returns the entry point it used. A
		/// tunneler is then added at that same point. -Vector3.One means no entry point was found.
		/// </summary>
		public void SpawnTunnelRaid(Envoy envoy)
		{
			Vector3 spawnPoint = SpawnEnvoy(envoy);
			if (spawnPoint == -Vector3.One)
			{
				envoy.Return(this.mDistance);
			}
			else
			{
				Character character = SpawnGoblinTunneler(spawnPoint);
				if (character != null)
				{
					envoy.AddMember(character.ID);
				}
			}
		}

		/// <summary>
		/// Maps EnemySpawnStrength through a piecewise-linear curve. Below the first bound a fixed
		/// value is returned. In each later band, the band's start is subtracted, the result is
		/// divided by a band divisor, and an offset is added.
		/// </summary>
		private static float StrengthInterp()
		{
			float strength = Faction.EnemySpawnStrength();
			if (strength < A.ConstantPool.GetSingle(80128))
			{
				return A.ConstantPool.GetSingle(80132);
			}
			if (strength < A.ConstantPool.GetSingle(80136))
			{
				return (strength - A.ConstantPool.GetSingle(80140)) / A.ConstantPool.GetSingle(80144);
			}
			if (strength < A.ConstantPool.GetSingle(80148))
			{
				return (strength - A.ConstantPool.GetSingle(80152)) / A.ConstantPool.GetSingle(80156) + A.ConstantPool.GetSingle(80160);
			}
			if (strength < A.ConstantPool.GetSingle(80164))
			{
				return (strength - A.ConstantPool.GetSingle(80168)) / A.ConstantPool.GetSingle(80172) + A.ConstantPool.GetSingle(80176);
			}
			if (strength < A.ConstantPool.GetSingle(80180))
			{
				return (strength - A.ConstantPool.GetSingle(80184)) / A.ConstantPool.GetSingle(80188) + A.ConstantPool.GetSingle(80192);
			}
			return (strength - A.ConstantPool.GetSingle(80196)) / A.ConstantPool.GetSingle(80200) + A.ConstantPool.GetSingle(80204);
		}

		public static float CalculatedGoblinStrength()
		{
			DifficultySetting difficultySettings = GnomanEmpire.Instance.World.DifficultySettings;
			// The curve value is scaled by the difficulty's EnemyStrength.
			return StrengthInterp() * difficultySettings.EnemyStrength;
		}

		public static float AdjustedGoblinStrength()
		{
			// A new random factor is drawn on each call, so two parties created at the same moment
			// can differ in strength.
			return CalculatedGoblinStrength() * GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80208), A.ConstantPool.GetSingle(80212));
		}

		/// <summary>
		/// Weak curve values return a fixed minimum. Otherwise the offset curve value is truncated
		/// to an int, capped, and added to a base count.
		/// </summary>
		public static int CalculateNumGoblinFactions()
		{
			float num = StrengthInterp();

			// Easy peasy, minimum number of goblin factions ^_^
			if (num < A.ConstantPool.GetSingle(80216))
			{
				return A.ConstantPool.GetInt32(80220);
			}

			return Math.Min((int)(num - A.ConstantPool.GetSingle(80224)), A.ConstantPool.GetInt32(80228)) + A.ConstantPool.GetInt32(80232);
		}

		/// <summary>
		/// Returns the entry point used, or -Vector3.One after sending the envoy back when no entry
		/// exists. For raids it spawns a top-tier and a lower-tier squad group, then a number of
		/// plain raiders that scales with strength. The entry point is also stored as the envoy's
		/// ExitPos.
		/// </summary>
		private Vector3 SpawnEnvoy(Envoy envoy)
		{
			Vector3 entryPoint = FindRegionEntryPosition();
			if (entryPoint == -Vector3.One)
			{
				envoy.Return(this.mDistance);
			}
			else
			{
				DifficultySetting difficultySettings = GnomanEmpire.Instance.World.DifficultySettings;
				float strength = envoy.Strength;

				if (envoy.Type == EnvoyType.Raid || envoy.Type == EnvoyType.TunnelRaid)
				{
					// The song plays only when the faction has no members present and the envoy is
					// strong enough.
					if (this.Members.Count == 0 && strength > A.ConstantPool.GetSingle(80244))
					{
						// Play raid music. Big raid!
						GnomanEmpire.Instance.AudioManager.PlaySong(A.StringPool.GetString(15562), A.ConstantPool.GetSingle(80248));
					}
				}

				// topTier is the whole part of the envoy strength, capped, and it selects the top
				// squad tier. lowerTier is a lower tier that never falls below its floor.
				int topTier = (int)System.Math.Min(System.Math.Floor((double)strength), A.ConstantPool.GetDouble(80252));
				int lowerTier = System.Math.Max(topTier - A.ConstantPool.GetInt32(80260), A.ConstantPool.GetInt32(80264));
				List<SquadDef> topTierSquads = new List<SquadDef>();
				List<SquadDef> lowerTierSquads = new List<SquadDef>();
				var values = this.FactionDef.Squads;

			    var validSquads =
			        from squad in values
			        where SquadType.GoblinRaider == squad.Type
			        orderby squad.BaseCombatValue descending
			        select squad;
                List<SquadDef> combatGroups = validSquads.ToList();

				for (int index = 0; index < combatGroups.Count; index++)
				{
					var group = combatGroups[index];
					// A squad joins a tier only if its BaseCombatValue equals that tier exactly
					// and every class in it has an allowed race. A single disallowed race excludes
					// the whole squad, whereas SpawnGoblinRaider filters class by class.
					if (group.BaseCombatValue == topTier)
					{
						bool squadEligible = A.ConstantPool.GetInt32(80268) != 0;
						for (int index2 = 0; index2 < group.Classes.Count; index2++)
						{
							RaceClassDef item = group.Classes[index2];
							if (!difficultySettings.IsRaceAllowed(item.RaceID))
							{
								squadEligible = A.ConstantPool.GetInt32(80272) != 0;
								break;
							}
						}
						if (squadEligible)
						{
							topTierSquads.Add(group);
						}
					}
					else if (group.BaseCombatValue == lowerTier)
					{
						bool squadEligible = A.ConstantPool.GetInt32(80276) != 0;
						for (int index2 = 0; index2 < group.Classes.Count; index2++)
						{
							RaceClassDef item = group.Classes[index2];
							if (!difficultySettings.IsRaceAllowed(item.RaceID))
							{
								squadEligible = (A.ConstantPool.GetInt32(80280) != 0);
								break;
							}
						}
						if (squadEligible)
						{
							lowerTierSquads.Add(group);
						}
					}
				}
				// strengthFraction is the fractional part of the strength. For example, a strength
				// of 3.4 gives topTier = 3 and strengthFraction = 0.4. The fraction sets how many
				// top-tier goblins spawn and widens the random range for lower-tier goblins.
				float strengthFraction = strength - topTier;
				// The product is truncated toward zero, so a small fraction with a small
				// AttackSize can give a count of zero or less.
				int topTierCount = (int)((float)difficultySettings.AttackSize * (A.ConstantPool.GetSingle(80284) * strengthFraction) + A.ConstantPool.GetSingle(80288));
				// The random multiplier is rounded to a whole number before being scaled by
				// AttackSize. A larger fraction moves both ends of the random range.
				int lowerTierCount = (int)((float)difficultySettings.AttackSize * Math.Round((double)GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80292) + A.ConstantPool.GetSingle(80296) * strengthFraction, A.ConstantPool.GetSingle(80300) + A.ConstantPool.GetSingle(80304) * strengthFraction)));
				IEnumerable<Character> source = this.SpawnFromList(entryPoint, topTierCount, topTierSquads, BehaviorType.Gobsoldier);
				// When both tiers land on the same value, lowerTierSquads is empty anyway. Skipping
				// the second tier here avoids spawning from it twice.
				if (lowerTier != topTier)
				{
					source = source.Concat(this.SpawnFromList(entryPoint, lowerTierCount, lowerTierSquads, BehaviorType.Gobsoldier));
				}
				// Null entries from SpawnFromList are skipped, so only characters that really
				// spawned become envoy members.
				foreach (Character current in source)
				{
					if (current != null)
					{
						envoy.AddMember(current.ID);
					}
				}
				// For example, AttackSize 2 and strength 3.4 give 6.8, which truncates to 6 before
				// the floor from Max is applied.
				int raiderCount = System.Math.Max((int)((float)difficultySettings.AttackSize * strength), A.ConstantPool.GetInt32(80316));
				for (int i = A.ConstantPool.GetInt32(80320); i < raiderCount; i += A.ConstantPool.GetInt32(80324))
				{
					Character character = this.SpawnGoblinRaider(entryPoint);
					if (character != null)
					{
						envoy.AddMember(character.ID);
					}
				}
				envoy.ExitPos = entryPoint;
			}
			return entryPoint;
		}

		/// <summary>
		/// Keeps mRaiders in step with the base member list. Remove does nothing for characters
		/// that are not raiders, such as tunnelers.
		/// </summary>
		public override void MemberDied(Character character)
		{
			base.MemberDied(character);
			mRaiders.Remove(character);
		}

		public override void MemberLeftRegion(Character character)
		{
			mRaiders.Remove(character);
			base.MemberLeftRegion(character);
		}

		/// <summary>
		/// Looks for the envoy that holds the character. Each valuable held item is credited to the
		/// raiding envoy, and if none is valuable the envoy is marked as returning empty-handed.
		/// All items are then dropped and destroyed, and the envoy's FinishedRaiding result is
		/// returned. Members of plain Envoy tunnel raids, and characters in no envoy, reach the
		/// final return.
		/// </summary>
		public override bool StealingItem(Character character)
		{
			foreach (Envoy current in this.mEnvoys)
			{
				if (current.ContainsMember(character.ID))
				{
					RaidingEnvoy raidingEnvoy = current as RaidingEnvoy;
					if (raidingEnvoy == null)
					{
						break;
					}
					// This flag flips once any held item is valuable, and later items cannot flip
					// it back.
					bool emptyHanded = A.ConstantPool.GetInt32(80328) != 0;
					foreach (Item heldItem in character.Body.HeldItems)
					{
						if (IsItemValuable(heldItem.ItemID))
						{
							raidingEnvoy.Collected(heldItem);
							emptyHanded = (A.ConstantPool.GetInt32(80332) != 0);
						}
					}
					if (emptyHanded)
					{
						raidingEnvoy.ReturningEmptyHanded();
					}
					List<Item> droppedItems = character.Body.DropItems();
					foreach (Item droppedItem in droppedItems)
					{
						droppedItem.Destroy();
					}
					return raidingEnvoy.FinishedRaiding();
				}
			}
			return A.ConstantPool.GetInt32(80336) != 0;
		}

		/// <summary>
		/// Returns as soon as the first valuable held item is found.
		/// </summary>
		private bool ContainsValuables(Character character)
		{
			foreach (Item current in character.Body.HeldItems)
			{
				if (IsItemValuable(current.ItemID))
				{
					return A.ConstantPool.GetInt32(80340) != 0;
				}
			}
			return A.ConstantPool.GetInt32(80344) != 0;
		}

		/// <summary>
		/// IsItemValuable and IsGoblinMaterial are plain membership checks against the loaded
		/// GoblinSettings.
		/// </summary>
		public static bool IsItemValuable(string itemID)
		{
			GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
			return goblinSettings.DesirableItemIDs.Contains(itemID);
		}

		public static bool IsGoblinMaterial(string materialID)
		{
			GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
			return goblinSettings.MaterialIDs.Contains(materialID);
		}

		public static bool IsInsultingItem(string itemID)
		{
			GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
			return goblinSettings.InsultAmounts.ContainsKey(itemID);
		}

		/// <summary>
		/// Items missing from InsultAmounts get a fallback amount. IsInsultingItem checks the same
		/// table, so it shows whether a real entry or the fallback is used.
		/// </summary>
		public static uint InsultAmount(string itemID)
		{
			GoblinSettings goblinSettings = GnomanEmpire.Instance.GameDefs.GoblinSettings;
			uint result;
			if (goblinSettings.InsultAmounts.TryGetValue(itemID, out result))
			{
				return result;
			}
			return (uint)A.ConstantPool.GetInt32(80348);
		}

		public static uint DesiredRaidValue()
		{
			return GoblinFaction.DesiredRaidValue(GoblinFaction.CalculatedGoblinStrength());
		}

		/// <summary>
		/// Each strength band has its own multiplier, and the product is truncated to a uint.
		/// </summary>
		public static uint DesiredRaidValue(float strength)
		{
			if (strength < A.ConstantPool.GetSingle(80352))
			{
				return (uint)(A.ConstantPool.GetSingle(80356) * strength);
			}
			if (strength < A.ConstantPool.GetSingle(80360))
			{
				return (uint)(A.ConstantPool.GetSingle(80364) * strength);
			}
			if (strength < A.ConstantPool.GetSingle(80368))
			{
				return (uint)(A.ConstantPool.GetSingle(80372) * strength);
			}
			return (uint)(A.ConstantPool.GetSingle(80376) * strength);
		}

		/// <summary>
		/// The delay added to mNextSpawnTime scales with the tribute as a share of the desired raid
		/// value, capped. Paying exactly that value gives a ratio of 1 before the cap.
		/// </summary>
		public override void GiveTribute(float amount)
		{
			base.GiveTribute(amount);
			// we paid tribute, don't send more time-based attacks as fast
			float factor = System.Math.Min(amount / (float)GoblinFaction.DesiredRaidValue(), A.ConstantPool.GetSingle(80380));
			this.mNextSpawnTime += GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80384), A.ConstantPool.GetSingle(80388)) * factor;
		}

		/// <summary>
		/// The amount is scaled and clamped, then subtracted from a constant. The result multiplies
		/// the time left until the next spawn. Only the part of the amount above the threshold
		/// raises the strength multiplier.
		/// </summary>
		public override void Threaten(float amount)
		{
			base.Threaten(amount);
			// threaten reduces time until the next attack... our lands are rich!
			float factor = A.ConstantPool.GetSingle(80392) - MathHelper.Clamp(amount / A.ConstantPool.GetSingle(80396), A.ConstantPool.GetSingle(80400), A.ConstantPool.GetSingle(80404));
			this.mNextSpawnTime *= factor;
			// being threatened raises the strength of the next raid
			if (amount > A.ConstantPool.GetSingle(80408))
			{
				this.mRaidStrengthMultiplier += (amount - A.ConstantPool.GetSingle(80412)) / A.ConstantPool.GetSingle(80416);
			}
		}

		/// <summary>
		/// Adds at most one RaidingEnvoy per call, and only when some raider or tunneler squad has
		/// at least one allowed race. The envoy arrives at the current total time plus mDistance
		/// plus additionalTime. Its strength is the adjusted goblin strength times the multiplier,
		/// after which the multiplier and spawn timer are reset.
		/// </summary>
		protected void CreateRaidingParty(float additionalTime = 0f)
		{
			var values = FactionDef.Squads;

            var validSquads =
			    from squad in values
			    where SquadType.GoblinRaider == squad.Type ||
			          SquadType.GoblinTunneler == squad.Type
			    select squad;

		    var combatGroups = validSquads.ToList();

			DifficultySetting difficulty = GnomanEmpire.Instance.World.DifficultySettings;
			foreach (SquadDef current in combatGroups)
			{
				foreach (RaceClassDef raceClass in current.Classes)
				{
					if (difficulty.IsRaceAllowed(raceClass.RaceID))
					{
						this.mEnvoys.Add(new RaidingEnvoy(GnomanEmpire.Instance.Region.TotalTime() + this.mDistance + additionalTime, GoblinFaction.AdjustedGoblinStrength() * this.mRaidStrengthMultiplier, EnvoyState.Departing));
						this.mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80424), A.ConstantPool.GetSingle(80428));
						this.mRaidStrengthMultiplier = A.ConstantPool.GetSingle(80432);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when tunnelers are disallowed. The party is a plain Envoy of type
		/// TunnelRaid, not a RaidingEnvoy, so StealingItem and OnSerializationComplete do not treat
		/// it as a raid.
		/// </summary>
		public void CreateTunnelRaidParty(float additionalTime = 0f)
		{
			DifficultySetting difficultySettings = GnomanEmpire.Instance.World.DifficultySettings;
			if (difficultySettings.DisallowGoblinTunneler)
			{
				return;
			}
			this.mEnvoys.Add(new Envoy(EnvoyType.TunnelRaid, GnomanEmpire.Instance.Region.TotalTime() + this.mDistance + additionalTime, GoblinFaction.AdjustedGoblinStrength() * this.mRaidStrengthMultiplier, EnvoyState.Departing));
			this.mNextSpawnTime = GnomanEmpire.Instance.RandomInRange(A.ConstantPool.GetSingle(80444), A.ConstantPool.GetSingle(80448));
			this.mRaidStrengthMultiplier = A.ConstantPool.GetSingle(80452);
		}

		/// <summary>
		/// A tunnel raid spawns the normal raid squads as well, through SpawnTunnelRaid calling
		/// SpawnEnvoy. Other envoy types spawn nothing here.
		/// </summary>
		protected override bool EnvoyIsOnLocation(Envoy envoy)
		{
			EnvoyType type = envoy.Type;
			switch (type)
			{
			case EnvoyType.Raid:
				this.ArriveRaid(envoy);
				return A.ConstantPool.GetInt32(80460) != 0;
			case EnvoyType.TunnelRaid:
				this.ArriveTunnelRaid(envoy);
				return A.ConstantPool.GetInt32(80464) != 0;
			}
			return A.ConstantPool.GetInt32(80468) != 0;
		}

		/// <summary>
		/// The as-cast skips Raid envoys that are not RaidingEnvoy. The pooled delay is passed as
		/// additionalTime, so the tunnel raid arrives later than the distance alone would allow.
		/// CreateTunnelRaidParty also resets the spawn timer and the multiplier.
		/// </summary>
		protected override bool EnvoyHasReturned(Envoy envoy)
		{
			// A raid that comes back empty handed is followed by a tunnel raid.
			if ( envoy.Type == EnvoyType.Raid)
			{
				RaidingEnvoy raidingEnvoy = envoy as RaidingEnvoy;
				if ( raidingEnvoy != null )
				{
					if (raidingEnvoy.IsReturningEmptyHanded || raidingEnvoy.CollectedValue == 0)
					{
						this.CreateTunnelRaidParty(A.ConstantPool.GetSingle(80476));
					}
				}
			}

			return A.ConstantPool.GetInt32(80480) != 0;
		}

		private void ArriveRaid(Envoy envoy)
		{
			SpawnEnvoy(envoy);
		}

		private void ArriveTunnelRaid(Envoy envoy)
		{
			SpawnTunnelRaid(envoy);
		}

		/// <summary>
		/// The value set here is what Serialize saves. Passing null makes Serialize write the fixed
		/// marker instead of an ID.
		/// </summary>
		public void SetTunnelEntrance(GoblinTunnel tunnel)
		{
			mTunnelEntrance = tunnel;
		}
	}
}
