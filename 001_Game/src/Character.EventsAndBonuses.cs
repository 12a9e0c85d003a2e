/*
 * Handles how a character reacts to game events, from death, leaving the region and moving off or
 * back onto the map to combat, sleep, eating, drinking and healing, and works out its combat
 * damage multiplier from squad perks and formation bonuses. Combat state lives in mCurrentTarget:
 * EnterCombat sets it and LeaveCombat clears it. Killed and LeftRegion call LeaveCombat before
 * deleting the entity. Most event handlers adjust happiness through mMind after acting on mBody.
 * The remaining helpers read squad bonuses, skill levels and biased squared distances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public partial class Character : GameEntity
	{
		/// <summary>
		/// Returns null, and changes nothing, when the faction cannot be found or already lists
		/// this ID among its deceased members. Otherwise the corpse is built from this character
		/// and added to the fortress before the faction is told and the entity is deleted.
		/// </summary>
		public virtual BodyPartItem Killed()
		{
			BodyPartItem bodyPartItem = null;
			Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
			if (faction != null && !faction.DeceasedMembers.ContainsKey(ID))
			{
				bodyPartItem = new BodyPartItem(Position, this, null, GnomanEmpire.Instance.GameDefs.ItemSettings.CorpseItemID);
				GnomanEmpire.Instance.Fortress.CreateItem(bodyPartItem);
				if (faction != null)
				{
					faction.MemberDied(this);
				}
				LeaveCombat();
				GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
			}
			return bodyPartItem;
		}

		/// <summary>
		/// Does nothing without a faction. Dropped items and unequipped attached items are
		/// destroyed rather than left behind, and the entity is deleted last.
		/// </summary>
		public virtual void LeftRegion()
		{
			Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
			if (faction != null)
			{
				faction.MemberLeftRegion(this);
				LeaveCombat();
				GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
				List<Item> list = mBody.DropItems();
				foreach (Item current in list)
				{
					current.Destroy();
				}
				list = mBody.UnequipAllAttached();
				foreach (Item current in list)
				{
					current.Destroy();
				}
				entityManager.DeleteEntity(this);
			}
		}

		/// <summary>
		/// Cell() is called while Position still holds the on-map location. Position then becomes
		/// (-1,-1,-1) while the character is away.
		/// </summary>
		public virtual void TravelOffMap()
		{
			LeaveCombat();
			Cell().RemoveCharacter(this);
			Position = -Vector3.One;
		}

		/// <summary>
		/// An out-of-bounds position is ignored silently, so the character stays off the map.
		/// </summary>
		public virtual void ReturnToMap(Vector3 position)
		{
			if (!GnomanEmpire.Instance.Map.InBounds(position))
			{
				return;
			}
			Position = position;
			Cell().AddCharacter(this);
		}

		public void EnterCombat(Character target)
		{
			this.mCurrentTarget = target;
		}

		public void LeaveCombat()
		{
			GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(this.mHistory);
			this.mCurrentTarget = null;
			this.mBody.RepairEquipment();
		}

		/// <summary>
		/// A defend target is added on every call while this character has a target and is not
		/// fleeing. The notification, pause and camera move happen only once, because nothing in
		/// this file resets mCombatAnnounced.
		/// </summary>
		public void Spotted()
		{
			if (this.mCurrentTarget != null && !ShouldRunFromTarget())
			{
				GnomanEmpire.Instance.Fortress.Military.AddDefendTarget(this);
			}
			if (this.mCombatAnnounced)
			{
				return;
			}
			this.mCombatAnnounced = true;
			StringBuilder stringBuilder = new StringBuilder();
			string text = Name();
			if (!HasUniqueName())
			{
				// A unique name gets no article. Otherwise "An " is used when the name starts with
				// a lowercase vowel, so "orc" reads "An orc has spotted an enemy."
				if (LanguageSettings.IsLowerCaseVowel(text[0]))
				{
					stringBuilder.Append("An ");
				}
				else
				{
					stringBuilder.Append("A ");
				}
			}
			stringBuilder.AppendFormat("{0} has spotted an enemy.", text);
			GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
			if (GnomanEmpire.Instance.Settings.PauseOnEnemySpotted)
			{
				GnomanEmpire.Instance.World.Paused.Value = true;
				GnomanEmpire.Instance.Camera.MoveTo(Position, true);
			}
		}

		public virtual void LostLimb(BodySection section)
		{
			GnomanEmpire.Instance.Fortress.CreateItem(new BodyPartItem(Position, this, section, GnomanEmpire.Instance.GameDefs.ItemSettings.LimbItemID));
		}

		/// <summary>
		/// Only acts when the goal entity has a Sleep effect. Owned personal quarters scale it by
		/// their worth. For example, effect 2 and worth 8 give 16, and 16^0.25 / 10 = 0.2, so the
		/// level is 1.2. The body then sleeps with (1.2, 0.3) and happiness rises by 3.6.
		/// </summary>
		public void Sleep()
		{
			if (this.mGoalEntity.EffectAmount(ItemEffectType.Sleep) > 0f)
			{
				float addedLevel = this.mGoalEntity.EffectAmount(ItemEffectType.Sleep);
				CurrentNeedGoal = null;
				PersonalQuarters personalQuarters = Cell().Designation as PersonalQuarters;
				if (personalQuarters != null && personalQuarters.Owner == this)
				{
					addedLevel *= personalQuarters.TotalWorth();
				}
				addedLevel = 1f + (float)Math.Pow((double)addedLevel, 0.25) / 10f;
				this.mBody.Sleep(addedLevel, addedLevel * 0.25f);
				this.mMind.AdjustHappiness(addedLevel * 3f);
			}
		}

		public void PassedOut()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (!HasUniqueName())
			{
				stringBuilder.Append("The ");
			}
			if (this.mBody.ShouldPassOut)
			{
				stringBuilder.AppendFormat("{0} passed out from exhaustion.", Name());
			}
			else
			{
				stringBuilder.AppendFormat("{0} couldn't keep his eyes open.", Name());
			}
			GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
			// The level never falls below 1. A RestLevel of -0.4 gives 1, and 0.5 gives 1.5.
			float level = Math.Max(this.mBody.RestLevel + 1f, 1f);
			this.mBody.Sleep(5f, level);
			this.mMind.AdjustHappiness(-1f);
		}

		/// <summary>
		/// Happiness rises, scaled by item quality, only when the cell has an embedded wall with a
		/// Food effect. Otherwise it drops by 1.25. The remaining-food check runs after the eaten
		/// item is destroyed.
		/// </summary>
		public void EatFood(Item item)
		{
			this.mBody.EatFood(item);
			if (Cell().HasEmbeddedWall())
			{
				if (Cell().EmbeddedWall.EffectAmount(ItemEffectType.Food) > 0f)
				{
					this.mMind.AdjustHappiness(0.75f * ItemDef.ValueModifier(item.Quality));
				}
				else
				{
					this.mMind.AdjustHappiness(-1.25f);
				}
			}
			else
			{
				this.mMind.AdjustHappiness(-1.25f);
			}
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			item.Destroy();
			List<GameEntity> entities = fortress.GetEntities(ItemEffectType.Food);
			if (entities.Count == 0)
			{
				GnomanEmpire.Instance.World.NotificationManager.AddNotification("No more food.", true);
			}
		}

		public void DrinkItem(Item item)
		{
			this.mBody.DrinkItem(item);
			this.mMind.AdjustHappiness(0.5f * ItemDef.ValueModifier(item.Quality));
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			item.Destroy();
			List<GameEntity> entities = fortress.GetEntities(ItemEffectType.Drink);
			if (entities.Count == 0)
			{
				GnomanEmpire.Instance.World.NotificationManager.AddNotification("No more water.", true);
			}
		}

		/// <summary>
		/// Food takes priority over drink. An item with neither effect is left untouched.
		/// </summary>
		public void ConsumeItem(Item item)
		{
			if (item.HasEffect(ItemEffectType.Food))
			{
				EatFood(item);
			}
			else if (item.HasEffect(ItemEffectType.Drink))
			{
				DrinkItem(item);
			}
		}

		public void DrinkFromWell(Well well)
		{
			this.mBody.DrinkFromWell(well);
		}

		public void HealWound(Item item)
		{
			this.mBody.UseBandage(item);
			this.mMind.AdjustHappiness(0.1f);
			item.Destroy();
		}

		public void HealDestroyedBodySection()
		{
			this.mBody.RepairDestroyedBodySection();
			this.mMind.AdjustHappiness(0.25f);
		}

		/// <summary>
		/// Without a squad position this returns exactly 1 and skips the formation factors.
		/// Otherwise the perk sets a base value, which is then multiplied by the commander bonus
		/// and by the ranged or melee formation bonus.
		/// </summary>
		private float CalculateCombatBonuses(Weapon weapon, AttackDef attack)
		{
			SquadPosition characterSquadPosition = this.SquadPosition();
			if (characterSquadPosition == null)
			{
				return 1f;
			}
			float multiplier = 1f;
			switch (characterSquadPosition.Perk)
			{
				case SquadPositionPerk.Commander:
				{
					if (weapon.Item != null)
					{
						ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(weapon.Item.ItemID);
						if (itemDef.TwoHanded && this.mBody.EquippedItems.Count == 0)
						{
							// Requires a two-handed weapon item and nothing in EquippedItems.
							multiplier += 0.1f;
						}
					}
					break;
				}
				case SquadPositionPerk.Swashbuckler:
				{
					if (this.mBody.EquippedItems.Count == 0 && this.mBody.HeldItems.Count == 0)
					{
						// This replaces the base rather than adding to it. Brawling 30 gives 1.3,
						// but only with nothing equipped or held.
						multiplier = 1f + SkillLevel(CharacterSkillType.Brawling.ToString()) / 100f;
					}
					break;
				}
				case SquadPositionPerk.Marksgnome:
				{
					if (attack.IsRangedAttack() && this.mCurrentTarget != null)
					{
						float distanceSquared = (this.mCurrentTarget.Position - this.Position).LengthSquared();
						// The threshold is 0.75 of AttackRange.Y, compared against the squared
						// distance. A Y of 8 gives 6.
						float rangeSquared = (float)(attack.AttackRange.Y * 0.75);
						if (distanceSquared > rangeSquared)
						{
							// This replaces the multiplier rather than adding to it. With rangeSquared = 6
							// and distanceSquared = 9 it gives (3/6)·(10/3) + 1/3 = 2. Just past the
							// threshold the neutral multiplier is kept.
							multiplier = Math.Max(multiplier, (distanceSquared - rangeSquared) / rangeSquared * (10.0f/3.0f) + (1.0f/3.0f));
						}
					}
					break;
				}
				case SquadPositionPerk.FinishHim:
				{
					if (this.mCurrentTarget != null && this.mCurrentTarget.Body.StatusEffects.ContainsKey(HealthStatusAilment.Flanked))
					{
						multiplier += 0.05f;
					}
					break;
				}
				case SquadPositionPerk.Frenzy:
				{
					// IsCharging guarantees mCurrentTarget is non-null before its own target is
					// read. The bonus applies only when the target is not aiming at this
					// character.
					if (this.IsCharging() && this.mCurrentTarget.CurrentTarget != this)
					{
						multiplier += 0.15f;
					}
					break;
				}
				case SquadPositionPerk.Guard:
				{
					// Needs exactly two held items, a partisan and a shield in either order, with
					// the partisan as the attacking weapon.
					if (weapon.Item?.ItemID == ItemID.Partisan.ToString() && this.mBody.HeldItems.Count == 2 && (this.mBody.HeldItems[0].ItemID == ItemID.Partisan.ToString() && this.mBody.HeldItems[1].ItemID == ItemID.Shield.ToString() || this.mBody.HeldItems[0].ItemID == ItemID.Shield.ToString() && this.mBody.HeldItems[1].ItemID == ItemID.Partisan.ToString()))
					{
						float distanceSquared = (this.mCurrentTarget.Position - this.Position).LengthSquared();
						// A squared distance under 3 means the target is closer than about 1.73
						// units.
						if (distanceSquared < 3f)
						{
							multiplier += 0.1f;
						}
					}
					break;
				}
			}
			multiplier *= this.mSquad.CommanderDamageBonus(this);
			// A maximum reach over 2 counts as ranged for the formation bonus.
			if (this.mBody.MaxRange() > 2f)
			{
				multiplier *= this.mSquad.FormationRangedDamageBonus();
			}
			else
			{
				multiplier *= this.mSquad.FormationMeleeDamageBonus();
			}
			return multiplier;
		}

		/// <summary>
		/// Outside a squad this and the following bonus getters return 0, while MoveModifier
		/// returns the neutral factor 1 for the same case.
		/// </summary>
		private float FormationMoveSpeedBonus()
		{
			if (this.mSquad == null)
			{
				return 0f;
			}
			return this.mSquad.FormationMoveSpeedBonus();
		}

		private float FormationVisionBonus()
		{
			if (this.mSquad == null)
			{
				return 0f;
			}
			return this.mSquad.FormationVisionBonus();
		}

		private float FormationBlockChanceBonus()
		{
			if (this.mSquad == null)
			{
				return 0f;
			}
			return this.mSquad.FormationBlockChanceBonus();
		}

		private float FormationBlockRateBonus()
		{
			if (this.mSquad == null)
			{
				return 0f;
			}
			return this.mSquad.FormationBlockRateBonus();
		}

		/// <summary>
		/// Reads the skill from mHistory, whereas GetSkillLevel below goes through SkillLevel.
		/// </summary>
		private int HistorySkillLevel(string skillName) => mHistory.SkillLevel(skillName);

		private static float GetBodySectionDrawOrder(BodySectionTiles bodySectionTile)
		{
			return bodySectionTile.DrawOrder;
		}

		/// <summary>
		/// This and the next two methods compute the same biased squared distance from this
		/// character to the job.
		/// </summary>
		private float SquaredDistance(Job job)
		{
			return Map.DistanceSquaredWithBias(Position, job.Position);
		}

		private float GetJobDistance(Job job)
		{
			return Map.DistanceSquaredWithBias(Position, job.Position);
		}

		private float GetJobDistance2(Job job)
		{
			return Map.DistanceSquaredWithBias(Position, job.Position);
		}

		private float GetEntityDistance(GameEntity entity)
		{
			return Map.DistanceSquaredWithBias(entity.Position, Position);
		}

		private float GetDistance(CommunityRoom room)
		{
			return Map.DistanceSquaredWithBias(room.CenterPosition(), Position);
		}

		private int GetSkillLevel(string skillName) => SkillLevel(skillName);
	
		/// <summary>
		/// The formation's speed factor; a character outside a squad moves at its own pace.
		/// </summary>
		private float MoveModifier()
		{
			return (this.mSquad == null) ? 1f : this.mSquad.FormationMoveSpeedBonus();
		}

		/// <summary>
		/// True only while tracking an enemy, holding a target and actively following a path.
		/// </summary>
		private bool IsCharging()
		{
			return this.mTrackEnemy && this.mCurrentTarget != null && this.mPathfinder.Pathing;
		}
}
}
