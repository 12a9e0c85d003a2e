/*
 * Holds a character's happiness level and profession and saves them in binary form. Each Update
 * moves happiness a step toward neutral, AdjustHappiness shifts it within configured bounds, and
 * thresholds on it give the upset and unhappy flags. Loading takes two steps: the reader
 * constructor reads the character ID and profession index, then OnSerializationComplete resolves
 * them through the entity manager and the fortress profession list, so that call must come after
 * both are loaded. A profession missing from the fortress list is written inline after an index of
 * -1.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.Xna.Framework;
namespace Game{
public sealed class Mind
{
#region Fields

	// These are the things we Save, these things survive the map
	private Character mCharacter;
	private uint mCharacterID;
	private float mHappinessLevel;

	private Profession mProfession;
	int mProfessionIndex;

#endregion
#region Constructors

#region Constructors

	// Make this Mind you got the character
	public Mind(Character character)
	{
		mCharacter = character;
		mHappinessLevel = GameConfigUtils.MaxStartHappinessLevel;
		mProfession = new Profession("None");
	}

#endregion

	public Mind( System.IO.BinaryReader reader)
	{
		mCharacterID = reader.ReadUInt32();
		mHappinessLevel = reader.ReadSingle();

		mProfessionIndex = reader.ReadInt32();
		// Only an inline profession is read here; otherwise mProfession stays null until
		// OnSerializationComplete looks it up by index.
		if (mProfessionIndex == -1){
				mProfession = new Profession(reader);
		}
	}

	public float HappinessLevel{ 
		get{
				return mHappinessLevel; 
			}
	}

	public bool IsUpset{ 
		get{
				return (mHappinessLevel < GameConfigUtils.ModerateUnhappinessLevelThreshold); 
			}
	}

	public bool IsUnhappy{ 
		get{
				return (mHappinessLevel < GameConfigUtils.SevereUnhappinessLevelThreshold); 
			}
	}

	public Profession Profession {
		get {
				return mProfession;
			}
		set {
				mProfession = value;
			}
	}
#endregion Constructors

#region Serialization

	public void OnSerializationComplete()
	{
		mCharacter = GnomanEmpire.Instance.EntityManager.Entity(mCharacterID) as Character;

		if (mProfessionIndex != -1)
		{
			mProfession = GnomanEmpire.Instance.Fortress.Professions[mProfessionIndex];
		}
	}
#endregion Serialization
	public void Serialize(System.IO.BinaryWriter writer)
	{
		if (mCharacter == null)
		{
			writer.Write(GameEntity.INVALID);
		}
		else
		{
			writer.Write(mCharacter.ID);
		}

		writer.Write(mHappinessLevel);
		// IndexOf returns -1 for a profession not in the fortress list, and that case writes the
		// profession itself, matching the order the reader constructor reads.
		int index = GnomanEmpire.Instance.Fortress.Professions.IndexOf(mProfession);

		writer.Write(index);

		if (index == -1)
		{
			mProfession.Serialize(writer);
		}
	}

	public void OnDelete()
	{
		mCharacter = null;
	}

	public void Update( float dt)
	{
		float adjustMultiplier = 1f;

		// Above the training threshold the drift rate is scaled by a separate multiplier.
		if (mHappinessLevel > GameConfigUtils.MaxTrainingHappinessLevel)
		{
			adjustMultiplier = GameConfigUtils.MaxHappinessLevelAdjustMultiplier;
		}

		float amount = GameConfigUtils.HappinessLevelAdjustRate * dt * adjustMultiplier;

		// Snaps to neutral when within one step so the level does not overshoot and swing back and
		// forth; e.g. if neutral were 50 and the step 0.5, a level of 50.3 becomes exactly 50.
		if (System.Math.Abs(mHappinessLevel - GameConfigUtils.NeutralHappinessLevel) < amount)
		{
			mHappinessLevel = GameConfigUtils.NeutralHappinessLevel;
		}
		else
		{
			mHappinessLevel += (mHappinessLevel > GameConfigUtils.NeutralHappinessLevel) ? -amount : amount;
		}
	}

	public float CombatValue() 
	{
			float combatValue;

			// A squad member's value is the squad base value plus the CombatValue of every other
			// non-null member.
			if (mCharacter.Squad != null)
				{
						combatValue = GameConfigUtils.DEFAULT_SQUAD_VALUE;
						foreach (Character squadCharacter in mCharacter.Squad.Members)
							{
									if (squadCharacter == null || squadCharacter == mCharacter)
										continue;
									combatValue += squadCharacter.CombatValue();
								}
						return(combatValue);
					}

			// Outside a squad, the faction type of the character picks one of two fixed values.
			GameLibrary.FactionType factionType = GnomanEmpire.Instance.World.AIDirector.Faction(mCharacter.FactionID).FactionDef.Type;

			if (factionType == GameLibrary.FactionType.Beetle ||
						factionType == GameLibrary.FactionType.Undead ||
						factionType == GameLibrary.FactionType.Undead ||
						factionType == GameLibrary.FactionType.Wild ||
						factionType == GameLibrary.FactionType.EnemySmall ||
						factionType == GameLibrary.FactionType.Orcs ||
						factionType == GameLibrary.FactionType.Undead
					        )
					return GameConfigUtils.BEST_ENEMY_COMBAT;

			return GameConfigUtils.DEFAULT_COMBAT;
	}

	public float HappinessModifier() 
	{
			// Example with a maximum of 100: a level of 80 gives 0.8, and a level of -20 below
			// neutral gives (-20 + 100) / 100 = 0.8.
			if(mHappinessLevel >= GameConfigUtils.NeutralHappinessLevel) 
				return mHappinessLevel / GameConfigUtils.MaxHappinessLevel;

			return (mHappinessLevel + GameConfigUtils.MaxHappinessLevel) / GameConfigUtils.MaxHappinessLevel;
	}

	public void AdjustHappiness(float delta)
	{
			// Clamped to the configured range, then floored at zero, so the result is never
			// negative even when the configured minimum is below zero.
			mHappinessLevel = Math.Max(MathHelper.Clamp(
										mHappinessLevel + delta,
										GameConfigUtils.MinHappinessLevel,
										GameConfigUtils.MaxHappinessLevel), 0.0f);
	}
	public string Title()
	{
		return mProfession.Title;
	}

	public bool IsSkillAllowed(string skill)
	{
		return mProfession.AllowedSkills.IsSkillAllowed(skill);
	}
	public bool AllowedToPerformJob(Job job)
	{
		return IsSkillAllowed(job.SkillUsed);
	}
	public bool AllowedToPerformJobType(GameLibrary.JobType jobType)
	{
		return IsSkillAllowed(GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSkillID(jobType));
	}

	public void SetCharacter(Character character)
	{
		// A character whose Mind is a different instance is ignored.
		if (character.Mind == this)
		{
			mCharacter = character;
		}
	}
}
}
