/*
 * Lets a character pick and claim things that meet its needs, track its skills and attributes, and
 * react to what it sees. The need searches pick a dining or recreation furniture piece, a carried
 * item or a hospital bed. Each accepted choice becomes the goal entity, and any claim on the
 * earlier goal is released first. EntityHasEffect later re-checks whether a chosen entity still
 * serves the need. Skill and attribute calls forward to mHistory and raise happiness when the
 * history call reports success. CheckSurroundings recasts light, picks a hostile or the squad
 * leader's target, and enters, keeps or leaves combat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public partial class Character : GameEntity
	{
		/// <summary>
		/// Only Food, which looks in dining rooms, and Drink, which looks in recreation rooms, are
		/// searched. Any other effect, or no room of that type, returns false.
		/// </summary>
		private bool FindUsableEffect(ItemEffectType effect)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Dictionary<RoomType, List<CommunityRoom>> communityRooms = GnomanEmpire.Instance.Fortress.RoomManager.CommunityRooms;
			List<CommunityRoom> list;
			switch (effect)
			{
			case ItemEffectType.Food:
				if (!communityRooms.TryGetValue(RoomType.DiningRoom, out list))
				{
					return false;
				}
				break;
			case ItemEffectType.Drink:
				if (!communityRooms.TryGetValue(RoomType.RecreationRoom, out list))
				{
					return false;
				}
				break;
			default:
				return false;
			}
			// Rooms are tried nearest first, and furniture in list order within each room, so the
			// first piece that passes every check wins.
			foreach (CommunityRoom communityRoom in from r in list
			orderby this.GetDistance(r)
			select r)
			{
				foreach (Construction construction in communityRoom.Furniture)
				{
					ConstructionDef constructionDef = gameDefs.ConstructionDef(construction.ConstructionID);
					// The seat check runs only for Food. UseConstruction comes last because it
					// changes claims and the goal.
					if (constructionDef.HasEffect(effect) && (effect != ItemEffectType.Food || this.NeedsEatingOrder(construction)) && this.UseConstruction(construction, effect))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Possessions are scanned in order. An item already claimed, even by this character, is
		/// rejected by TryToUseItem and skipped.
		/// </summary>
		private bool FindUsableEffectWithItem(ItemEffectType effect)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			foreach (Item item in this.mPossessions)
			{
				ItemDef itemDef = gameDefs.ItemDef(item.ItemID);
				if (itemDef.HasEffect(effect) && this.TryToUseItem(item))
				{
					return true;
				}
			}
			return false;
		}

		public bool FindHospitalBed()
		{
			// On success the bed is claimed before it becomes the need goal.
			Construction construction = GnomanEmpire.Instance.Fortress.RoomManager.FindHospitalBed(this);
			if (construction != null)
			{
				construction.Claim(this);
				this.CurrentNeedGoal = construction;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A claim is abandoned only when this character holds it. A goal that is unclaimed,
		/// claimed by someone else or of another type is simply dropped by the final assignment.
		/// </summary>
		private void ReleaseCurrentNeedGoal()
		{
			if (this.mGoalEntity != null)
			{
				Item item = this.mGoalEntity as Item;
				if (item != null && item.ClaimedBy == this)
				{
					item.Abandon();
					this.mGoalEntity = null;
					return;
				}
				Construction construction = this.mGoalEntity as Construction;
				if (construction != null && construction.ClaimedBy == this)
				{
					construction.Abandon();
					this.mGoalEntity = null;
					return;
				}
				Character character = this.mGoalEntity as Character;
				if (character != null && character.ClaimedBy == this)
				{
					character.Abandon();
					this.mGoalEntity = null;
					return;
				}
			}
			this.mGoalEntity = null;
		}

		protected bool TryToUseItem(Item item)
		{
			// The old goal is released before the new item is claimed, so the earlier claim does
			// not stay held.
			if (item != null && !item.Claimed && this.CanReach(item.Position, false))
			{
				this.ReleaseCurrentNeedGoal();
				this.mGoalEntity = item;
				item.Claim(this);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unowned furniture or furniture owned by this character qualifies. Seats (CanSitOn) are
		/// never claimed, so the Claimed check is skipped and several characters may target one
		/// seat.
		/// </summary>
		private bool UseConstruction(Construction construction, ItemEffectType effect)
		{
			if (construction != null && (construction.OwnedBy == null || construction.OwnedBy == this))
			{
				bool canSitOn = construction.Properties.HasFlag(ConstructionProperty.CanSitOn);
				if (this.CanReach(construction.Position, canSitOn))
				{
					MapCell mapCell = construction.Cell();
					if (!canSitOn)
					{
						if (construction.Claimed)
						{
							return false;
						}
						// A bed whose cell already holds another sleeping character is refused for
						// Sleep, even though the bed itself is unclaimed.
						if (effect == ItemEffectType.Sleep && (from otherCharacter in mapCell.Characters
						where otherCharacter != this && otherCharacter.Body.IsSleeping
						select otherCharacter).Count<Character>() > 0)
						{
							return false;
						}
						construction.Claim(this);
					}
					this.ReleaseCurrentNeedGoal();
					this.mGoalEntity = construction;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A food surface counts only when one of its four side neighbours, x±1 or z±1 at the same
		/// y, has an embedded wall with a positive Sit amount. Diagonal cells are not checked.
		/// </summary>
		private bool NeedsEatingOrder(Construction foodConstruction)
		{
			Vector3[] neighbourOffsets = new Vector3[]
			{
				new Vector3(-1f, 0f, 0f),
				new Vector3(1f, 0f, 0f),
				new Vector3(0f, 0f, -1f),
				new Vector3(0f, 0f, 1f)
			};
			foreach (Vector3 offset in neighbourOffsets)
			{
				// A null cell, such as one off the map, is skipped.
				MapCell cell = GnomanEmpire.Instance.Map.GetCell(offset + foodConstruction.Position);
				if (cell != null && cell.HasEmbeddedWall() && cell.EmbeddedWall.EffectAmount(ItemEffectType.Sit) > 0f)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Items need only the effect in their ItemDef, and their claims are not checked.
		/// Constructions also need a positive EffectAmount and a seat for Food, and non-seat
		/// furniture must be claimed by this character. Any other entity gives false.
		/// </summary>
		public bool EntityHasEffect(GameEntity ent, ItemEffectType type)
		{
			Item item = ent as Item;
			if (item != null)
			{
				ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
				if (itemDef.HasEffect(type))
				{
					return true;
				}
			}
			else
			{
				Construction construction = ent as Construction;
				if (construction != null)
				{
					ConstructionDef constructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);
					if (constructionDef.HasEffect(type) && construction.EffectAmount(type) > 0f)
					{
						if (type == ItemEffectType.Food && !this.NeedsEatingOrder(construction))
						{
							return false;
						}
						bool canSitOn = construction.Properties.HasFlag(ConstructionProperty.CanSitOn);
						construction.Cell();
						if (!canSitOn && construction.ClaimedBy != this)
						{
							return false;
						}
						return true;
					}
				}
			}
			return false;
		}

		public int SkillLevel(string id)
		{
			return this.mHistory.SkillLevel(id);
		}

		public float SkillModifier(string id)
		{
			return this.mHistory.SkillModifier(id);
		}

		public void IncreaseSkill(string id, float xp)
		{
			// The bonus uses the level after the increase, so if SkillLevel then reads 3,
			// happiness rises by 15.
			if (this.mHistory.IncreaseSkill(id, xp))
			{
				this.mMind.AdjustHappiness(5f * this.SkillLevel(id));
			}
		}

		/// <summary>
		/// Only other squad members on a TrainOrder gain xp, and null slots are skipped. With
		/// includeWeaponSkills, each of them also gains the same xp in the skill of every held
		/// item's WeaponDef.
		/// </summary>
		private void TrainSquadSkill(string skillId, float xp, bool includeWeaponSkills = false)
		{
			if (this.mSquad == null)
			{
				return;
			}
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Character[] members = this.mSquad.Members;
			for (int i = 0; i < members.Length; i++)
			{
				Character character = members[i];
				if (character != null && character != this && character.Job is TrainOrder)
				{
					character.IncreaseSkill(skillId, xp);
					if (includeWeaponSkills)
					{
						foreach (Item item in character.Body.HeldItems)
						{
							ItemDef itemDef = gameDefs.ItemDef(item.ItemID);
							character.IncreaseSkill(itemDef.WeaponDef.Skill, xp);
						}
					}
				}
			}
		}

		public void SetSkillLevel(string id, int level)
		{
			this.mHistory.SetSkillLevel(id, level);
		}

		public float AttributeLevel(CharacterAttributeType attribute)
		{
			return this.mHistory.AttributeLevel(attribute);
		}

		public int RawAttributeLevel(CharacterAttributeType type)
		{
			return this.mHistory.RawAttributeLevel(type);
		}

		public int AttributeDeltaLevel(CharacterAttributeType type)
		{
			return this.mHistory.AttributeDeltaLevel(type);
		}

		public void IncreaseAttribute(CharacterAttributeType attribute, float xp)
		{
			// The bonus here is scaled by the attribute's delta level, not its raw level.
			if (this.mHistory.IncreaseAttribute(attribute, xp))
			{
				this.mMind.AdjustHappiness(5f * this.AttributeDeltaLevel(attribute));
			}
		}

		private void TrainSquadAttribute(CharacterAttributeType attribute, float xp)
		{
			if (this.mSquad == null)
			{
				return;
			}
			Character[] members = this.mSquad.Members;
			for (int i = 0; i < members.Length; i++)
			{
				Character character = members[i];
				// The current target is also excluded, so it gains nothing from this call.
				if (character != null && character != this && character != this.mCurrentTarget && character.Job is TrainOrder)
				{
					character.IncreaseAttribute(attribute, xp);
				}
			}
		}

		public void SetAttributeLevel(CharacterAttributeType type, int level)
		{
			this.mHistory.SetAttributeLevel(type, level);
		}

		public bool IsHealthy()
		{
			// Any status effect at all counts as unhealthy, as do death and bleeding.
			return !this.mBody.IsDead && this.mBody.StatusEffects.Count == 0 && !this.mBody.IsBleeding;
		}

		/// <summary>
		/// The race radius is the floor, and a held item replaces it only when its truncated light
		/// amount is larger. A Scout doubles the winning item radius, and the final value is scaled
		/// by the formation bonus. Example: race 2, torch 5, Scout, bonus 1.2 gives 10 × 1.2 = 12.
		/// </summary>
		public int CastLightRadius()
		{
			float radius = this.RaceDef.CastLightRadius;
			foreach (Item item in this.mBody.HeldItems)
			{
				float itemRadius = (int)item.EffectAmount(ItemEffectType.LightSource);
				if (itemRadius > radius)
				{
					SquadPosition squadPosition = this.SquadPosition();
					if (squadPosition != null && squadPosition.Perk == SquadPositionPerk.Scout)
					{
						itemRadius *= 2f;
					}
					radius = itemRadius;
				}
			}
			return (int)Math.Round((double)(radius * this.FormationVisionBonus()));
		}

		public void CheckSurroundings()
		{
			Map map = GnomanEmpire.Instance.Map;
			// Old room visibility is cleared before light is cast again.
			this.removeRoomVisibility();
			int lightRadius = this.CastLightRadius();
			if (lightRadius > 0)
			{
				bool isHuge = this.mBody.StatusEffects.ContainsKey(HealthStatusAilment.Werebeast);
				// A Werebeast casts radius 512, but only when its normal radius is above zero.
				this.CastLight(isHuge ? 512 : lightRadius);
			}
			this.SquadPosition();
			Character character = this.checkForHostileCharacters();
			Character leaderTarget = this.GetSquadLeaderTarget();
			// The leader's target overrides the character's own sighting when it is outside this
			// squad and targetable.
			if (leaderTarget != null && (this.mSquad == null || !this.mSquad.Members.Contains(leaderTarget)) && this.CanTarget(leaderTarget))
			{
				character = leaderTarget;
			}
			if (character != null)
			{
				this.mLastEnemyLocation = character.Position;
				if (this.mCurrentTarget != character)
				{
					// A missing or dead current target is always replaced. A living one is kept
					// only when it holds a Sneaky squad position.
					if (this.mCurrentTarget == null || this.mCurrentTarget.Body == null || this.mCurrentTarget.Body.IsDead)
					{
						this.EnterCombat(character);
					}
					else
					{
						SquadPosition targetSquadPosition = (this.mCurrentTarget == null) ? null : this.mCurrentTarget.SquadPosition();
						if (targetSquadPosition == null || targetSquadPosition.Perk != SquadPositionPerk.Sneaky)
						{
							this.EnterCombat(character);
						}
					}
				}
			}
			else if (this.mCurrentTarget != null)
			{
				// With nothing seen, a dead target or one worth pursuing sets tracking, and
				// pursuit also records the target's last position.
				if (this.mCurrentTarget.Body == null || this.mCurrentTarget.Body.IsDead)
				{
					this.mTrackEnemy = true;
				}
				else if (!this.ShouldRunFromTarget() && this.ShouldPursueTarget(this.mCurrentTarget))
				{
					this.mTrackEnemy = true;
					this.mLastEnemyLocation = this.mCurrentTarget.Position;
				}
				// Combat is kept only when the target is a squadmate and the squad's station is a
				// TrainingStation. Every other case leaves combat.
				if (this.mSquad == null || !this.mSquad.Members.Contains(this.mCurrentTarget) || this.mSquad.Station == null || !(this.mSquad.Station is TrainingStation))
				{
					this.LeaveCombat();
				}
			}
			else if (this.mSquad == null || !this.mSquad.Members.Contains(this.mCurrentTarget))
			{
				this.LeaveCombat();
			}
		}

		/// <summary>
		/// Checks run in order: no squad, a retreat to refill or re-equip, or no position each give
		/// false. A reachable target with PursueEnemies set gives true. After that, a formation is
		/// needed and the squad must name the target as its attack target.
		/// </summary>
		private bool ShouldPursueTarget(Character target)
		{
			if (this.Squad == null)
			{
				return false;
			}
			if (this.IsRetreatingToRefill() || this.IsRetreatingToEquip() || this.IsRetreatingToRefillAmmo())
			{
				return false;
			}
			SquadPosition squadPosition = this.SquadPosition();
			if (squadPosition == null)
			{
				return false;
			}
			if (squadPosition.PursueEnemies && this.CanReach(target.Position, false))
			{
				return true;
			}
			if (this.Squad.Formation == null)
			{
				return false;
			}
			if (this.Squad.IsAttackTarget(target))
			{
				return true;
			}
			return false;
		}

		public bool CanTarget(Character target)
		{
			// The weapon range check uses squared distance. Example: a target 3 cells away along
			// one axis is tested as 9.
			return this.CanReach(target.Position, false) || (this.HasLOSTo(this.Position, target.Position) && this.mBody.HasWeaponInRange((this.Position - target.Position).LengthSquared()));
		}
	}
}
