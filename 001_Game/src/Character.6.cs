using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public partial class Character : GameEntity
	{
		private bool FindUsableEffect(ItemEffectType effect)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Dictionary<RoomType, List<CommunityRoom>> communityRooms = GnomanEmpire.Instance.Fortress.RoomManager.CommunityRooms;
			List<CommunityRoom> list;
			switch (effect)
			{
			case ItemEffectType.Food:
				if (!communityRooms.TryGetValue(RoomType.Dining, out list))
				{
					return false;
				}
				break;
			case ItemEffectType.Drink:
				if (!communityRooms.TryGetValue(RoomType.Tavern, out list))
				{
					return false;
				}
				break;
			default:
				return false;
			}
			// Rooms are tried in ascending order of the value computed for each room, and the
			// first piece of furniture that passes every check is claimed.
			foreach (CommunityRoom communityRoom in from r in list
			orderby this.c0f1c87f54d713aeca4d0f67ea663f244(r)
			select r)
			{
				foreach (Construction construction in communityRoom.Furniture)
				{
					ConstructionDef constructionDef = gameDefs.ConstructionDef(construction.ConstructionID);
					// Food furniture counts only when NeedsEatingOrder finds a seat beside it;
					// other effects skip that check.
					if (constructionDef.HasEffect(effect) && (effect != ItemEffectType.Food || this.NeedsEatingOrder(construction)) && this.UseConstruction(construction, effect))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool FindUsableEffectWithItem(ItemEffectType effect)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			foreach (Item item in this.c291faca74fc3de0f3ba4afa7c82cf1c1)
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
			// The bed is claimed and becomes the need goal directly, without releasing any earlier
			// goal.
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
		/// Only a goal claimed by this character is abandoned; a goal held by someone else is just
		/// dropped from the field without touching its claim.
		/// </summary>
		private void ReleaseCurrentNeedGoal()
		{
			if (this.c26a53ec4d14e32354f0b6e7859e331a0 != null)
			{
				Item item = this.c26a53ec4d14e32354f0b6e7859e331a0 as Item;
				if (item != null && item.ClaimedBy == this)
				{
					item.Abandon();
					this.c26a53ec4d14e32354f0b6e7859e331a0 = null;
					return;
				}
				Construction construction = this.c26a53ec4d14e32354f0b6e7859e331a0 as Construction;
				if (construction != null && construction.ClaimedBy == this)
				{
					construction.Abandon();
					this.c26a53ec4d14e32354f0b6e7859e331a0 = null;
					return;
				}
				Character character = this.c26a53ec4d14e32354f0b6e7859e331a0 as Character;
				if (character != null && character.ClaimedBy == this)
				{
					character.Abandon();
					this.c26a53ec4d14e32354f0b6e7859e331a0 = null;
					return;
				}
			}
			this.c26a53ec4d14e32354f0b6e7859e331a0 = null;
		}

		protected bool TryToUseItem(Item item)
		{
			// An unreachable or already claimed item leaves the current goal in place.
			if (item != null && !item.Claimed && this.CanReach(item.Position, false))
			{
				this.ReleaseCurrentNeedGoal();
				this.c26a53ec4d14e32354f0b6e7859e331a0 = item;
				item.Claim(this);
				return true;
			}
			return false;
		}

		private bool UseConstruction(Construction construction, ItemEffectType effect)
		{
			if (construction != null && (construction.OwnedBy == null || construction.OwnedBy == this))
			{
				bool flag = construction.Properties.HasFlag(ConstructionProperty.CanSitOn);
				if (this.CanReach(construction.Position, flag))
				{
					MapCell mapCell = construction.Cell();
					// Furniture that can be sat on is never claimed, so several characters may
					// share it; any other furniture must be unclaimed.
					if (!flag)
					{
						if (construction.Claimed)
						{
							return false;
						}
						// A sleep spot is refused while any other character sleeps in its cell,
						// even though it is unclaimed.
						if (effect == ItemEffectType.Sleep && (from otherCharacter in mapCell.Characters
						where otherCharacter != this && otherCharacter.Body.IsSleeping
						select otherCharacter).Count<Character>() > 0)
						{
							return false;
						}
						construction.Claim(this);
					}
					// The previous goal is released only after every check passes, so a failed
					// attempt keeps the old goal.
					this.ReleaseCurrentNeedGoal();
					this.c26a53ec4d14e32354f0b6e7859e331a0 = construction;
					return true;
				}
			}
			return false;
		}

		private bool NeedsEatingOrder(Construction foodConstruction)
		{
			// Only the four horizontal neighbours are checked; the Y axis is left at zero so cells
			// above and below are ignored.
			Vector3[] array = new Vector3[]
			{
				new Vector3(-1f, 0f, 0f),
				new Vector3(1f, 0f, 0f),
				new Vector3(0f, 0f, -1f),
				new Vector3(0f, 0f, 1f)
			};
			foreach (Vector3 vector in array)
			{
				MapCell cell = GnomanEmpire.Instance.Map.GetCell(vector + foodConstruction.Position);
				if (cell != null && cell.HasEmbeddedWall() && cell.EmbeddedWall.EffectAmount(ItemEffectType.Sit) > 0f)
				{
					return true;
				}
			}
			return false;
		}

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
						bool flag = construction.Properties.HasFlag(ConstructionProperty.CanSitOn);
						MapCell mapCell = construction.Cell();
						// Non-seat furniture counts only if this character holds the claim on it,
						// so an unclaimed bed or table returns false.
						if (!flag && construction.ClaimedBy != this)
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
			return this.ceae31ea2f6f0cc01e34430f965ac0409.SkillLevel(id);
		}

		public float SkillModifier(string id)
		{
			return this.ceae31ea2f6f0cc01e34430f965ac0409.SkillModifier(id);
		}

		public void IncreaseSkill(string id, float xp)
		{
			if (this.ceae31ea2f6f0cc01e34430f965ac0409.IncreaseSkill(id, xp))
			{
				// The mood bonus scales with the level after the increase, for example 5 × level 3
				// = 15.
				this.ceecf95ae0b0bf87fd2850644af3f3633.AdjustHappiness(5f * (float)this.SkillLevel(id));
			}
		}

		private void TrainSquadSkill(string skillId, float xp, bool includeWeaponSkills = false)
		{
			if (this.c025d95e557d6605e8d6fd531a16bb60e == null)
			{
				return;
			}
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Character[] members = this.c025d95e557d6605e8d6fd531a16bb60e.Members;
			for (int i = 0; i < members.Length; i++)
			{
				Character character = members[i];
				// Only squad mates whose current job is a TrainOrder gain experience; the trainer
				// never trains itself.
				if (character != null && character != this && character.Job is TrainOrder)
				{
					character.IncreaseSkill(skillId, xp);
					if (includeWeaponSkills)
					{
						foreach (Item item in character.Body.HeldItems)
						{
							ItemDef itemDef = gameDefs.ItemDef(item.ItemID);
							// Each held item's weapon skill is raised, so holding two weapons with
							// the same skill gives that skill the experience twice.
							character.IncreaseSkill(itemDef.WeaponDef.Skill, xp);
						}
					}
				}
			}
		}

		public void SetSkillLevel(string id, int level)
		{
			this.ceae31ea2f6f0cc01e34430f965ac0409.SetSkillLevel(id, level);
		}

		public float AttributeLevel(CharacterAttributeType attribute)
		{
			return this.ceae31ea2f6f0cc01e34430f965ac0409.AttributeLevel(attribute);
		}

		public int RawAttributeLevel(CharacterAttributeType type)
		{
			return this.ceae31ea2f6f0cc01e34430f965ac0409.RawAttributeLevel(type);
		}

		public int AttributeDeltaLevel(CharacterAttributeType type)
		{
			return this.ceae31ea2f6f0cc01e34430f965ac0409.AttributeDeltaLevel(type);
		}

		public void IncreaseAttribute(CharacterAttributeType attribute, float xp)
		{
			if (this.ceae31ea2f6f0cc01e34430f965ac0409.IncreaseAttribute(attribute, xp))
			{
				// This bonus uses the attribute's delta level rather than its raw level.
				this.ceecf95ae0b0bf87fd2850644af3f3633.AdjustHappiness(5f * (float)this.AttributeDeltaLevel(attribute));
			}
		}

		private void TrainSquadAttribute(CharacterAttributeType attribute, float xp)
		{
			if (this.c025d95e557d6605e8d6fd531a16bb60e == null)
			{
				return;
			}
			Character[] members = this.c025d95e557d6605e8d6fd531a16bb60e.Members;
			for (int i = 0; i < members.Length; i++)
			{
				Character character = members[i];
				// The current combat target is skipped as well, so a sparring partner gains no
				// attribute experience from its opponent.
				if (character != null && character != this && character != this.cbaa81aa4ae745df3a828cf2b1f636eab && character.Job is TrainOrder)
				{
					character.IncreaseAttribute(attribute, xp);
				}
			}
		}

		public void SetAttributeLevel(CharacterAttributeType type, int level)
		{
			this.ceae31ea2f6f0cc01e34430f965ac0409.SetAttributeLevel(type, level);
		}

		public bool IsHealthy()
		{
			// Any status effect at all, not only a harmful one, makes the character count as
			// unhealthy.
			return !this.c862fe7208c380c5a693ab2c7f660b7bd.IsDead && this.c862fe7208c380c5a693ab2c7f660b7bd.StatusEffects.Count == 0 && !this.c862fe7208c380c5a693ab2c7f660b7bd.IsBleeding;
		}

		public int CastLightRadius()
		{
			float num = (float)this.RaceDef.CastLightRadius;
			foreach (Item item in this.c862fe7208c380c5a693ab2c7f660b7bd.HeldItems)
			{
				// The effect amount is truncated to a whole number before comparing, so a held
				// light of 3.9 counts as 3; only an item brighter than the best so far is doubled
				// for a Torchbearer.
				float num2 = (int)item.EffectAmount(ItemEffectType.LightSource);
				if (num2 > num)
				{
					SquadPosition squadPosition = this.SquadPosition();
					if (squadPosition != null && squadPosition.Perk == SquadPerk.Torchbearer)
					{
						num2 *= 2f;
					}
					num = num2;
				}
			}
			// Example: radius 4 with a multiplier of 0.6 gives Math.Round(2.4), which is 2.
			return (int)Math.Round((double)(num * this.c4ab6b464f2c7093fa111542d20b14bc5()));
		}

		public void CheckSurroundings()
		{
			Map map = GnomanEmpire.Instance.Map;
			this.c1e7829ad9aac8758d2dca658243e3ede();
			int num = this.CastLightRadius();
			if (num > 0)
			{
				bool isHuge = this.c862fe7208c380c5a693ab2c7f660b7bd.StatusEffects.ContainsKey(HealthStatusAilment.Werebeast);
				// A Werebeast status replaces the computed radius with 512, but only when the
				// computed radius is above zero.
				this.CastLight(isHuge ? 512 : num);
			}
			SquadPosition squadPosition = this.SquadPosition();
			Character character = this.c292eeab59ee399cfacb819f743baabf2();
			Character character2 = this.cfc651c094bb6c2425df93b35259c1d69();
			// A candidate from the second lookup replaces the first only if it is not a squad mate
			// and can be targeted; squad mates are left to the training path below.
			if (character2 != null && (this.c025d95e557d6605e8d6fd531a16bb60e == null || !this.c025d95e557d6605e8d6fd531a16bb60e.Members.Contains(character2)) && this.CanTarget(character2))
			{
				character = character2;
			}
			if (character != null)
			{
				this.c8c2255e693ebe06f978a1ee365b61f8d = character.Position;
				// Switching to a new target is skipped when the current target is alive and holds
				// the LarkStalking perk, so such a target stays engaged until it dies.
				if (this.cbaa81aa4ae745df3a828cf2b1f636eab != character)
				{
					if (this.cbaa81aa4ae745df3a828cf2b1f636eab == null || this.cbaa81aa4ae745df3a828cf2b1f636eab.Body == null || this.cbaa81aa4ae745df3a828cf2b1f636eab.Body.IsDead)
					{
						this.EnterCombat(character);
					}
					else
					{
						SquadPosition squadPosition2 = (this.cbaa81aa4ae745df3a828cf2b1f636eab == null) ? null : this.cbaa81aa4ae745df3a828cf2b1f636eab.SquadPosition();
						if (squadPosition2 == null || squadPosition2.Perk != SquadPerk.LarkStalking)
						{
							this.EnterCombat(character);
						}
					}
				}
			}
			else if (this.cbaa81aa4ae745df3a828cf2b1f636eab != null)
			{
				if (this.cbaa81aa4ae745df3a828cf2b1f636eab.Body == null || this.cbaa81aa4ae745df3a828cf2b1f636eab.Body.IsDead)
				{
					this.cd485eec3e17d4bf76a9f64fc7a3088b9 = true;
				}
				else if (!this.ShouldRunFromTarget() && this.ShouldPursueTarget(this.cbaa81aa4ae745df3a828cf2b1f636eab))
				{
					this.cd485eec3e17d4bf76a9f64fc7a3088b9 = true;
					this.c8c2255e693ebe06f978a1ee365b61f8d = this.cbaa81aa4ae745df3a828cf2b1f636eab.Position;
				}
				// With no new target, combat is kept only while the current target is a member of
				// this character's squad and the squad is stationed at a TrainingStation; in every
				// other case the character leaves combat, even after choosing to pursue above.
				if (this.c025d95e557d6605e8d6fd531a16bb60e == null || !this.c025d95e557d6605e8d6fd531a16bb60e.Members.Contains(this.cbaa81aa4ae745df3a828cf2b1f636eab) || this.c025d95e557d6605e8d6fd531a16bb60e.Station == null || !(this.c025d95e557d6605e8d6fd531a16bb60e.Station is TrainingStation))
				{
					this.LeaveCombat();
				}
			}
			else if (this.c025d95e557d6605e8d6fd531a16bb60e == null || !this.c025d95e557d6605e8d6fd531a16bb60e.Members.Contains(this.cbaa81aa4ae745df3a828cf2b1f636eab))
			{
				this.LeaveCombat();
			}
		}

		private bool ShouldPursueTarget(Character target)
		{
			if (this.Squad == null)
			{
				return false;
			}
			if (this.ca1c229e267765a8452de2a2bb56b9179() || this.IsRetreatingToEquip() || this.IsRetreatingToRefillAmmo())
			{
				return false;
			}
			SquadPosition squadPosition = this.SquadPosition();
			if (squadPosition == null)
			{
				return false;
			}
			// A pursuing position needs a reachable target; otherwise pursuit falls back to the
			// squad's formation and its chosen attack targets.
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
			// A target that cannot be reached still counts when the line check between the two
			// positions passes and a held weapon covers the squared distance.
			return this.CanReach(target.Position, false) || (this.cfc5c18e61ad7f78a9510d09937848f31(this.Position, target.Position) && this.c862fe7208c380c5a693ab2c7f660b7bd.HasWeaponInRange((this.Position - target.Position).LengthSquared()));
		}
	}
}
