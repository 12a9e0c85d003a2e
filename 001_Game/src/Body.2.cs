#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary.Random;
using GameLibrary;
using GameLibrary.Combat;
#endregion

namespace Game
{
    #region enums
    #endregion

    public sealed partial class Body
    {
        #region Fields

        #endregion

        /// <summary>
        /// Advances the body by dt seconds and returns whether it is incapacitated. Order matters:
        /// each fatal check returns at once, so later steps (ailments, timers, weapons) never run
        /// on the frame the creature dies.
        /// </summary>
        public bool Update( float dt )
        {
            // A dead body changes nothing further; the incapacitated flag is returned as it
            // stands.
            if ( mDead )
                return Incapacitated;

            // Blood drains in proportion to total bleeding across sections, so mBloodLoss counts
            // down toward death rather than up.
            mBloodLoss -= Section.BloodTotal * CurrentCharacter.RaceDef.BloodLossRate * dt;
            // The death threshold is drawn fresh each frame from the 1.8 to 1.4 range, so the
            // exact point of death from blood loss varies between frames.
            if ( (float)mBloodLoss < GameLibrary.Random.SimpleRand.GetFloatRange( 1.8f, 1.4f ) )
            {
                mDead = true;
                return Incapacitated;
            }

            // Only bleeding above a randomly drawn threshold in the 6 to 4 range lowers happiness
            // and leaves blood on the ground.
            if ( Section.BloodTotal > GameLibrary.Random.SimpleRand.GetFloatRange( 6.0f, 4.0f ) )
            {
                CurrentCharacter.Mind.AdjustHappiness( -0.5f * dt );
                // Heavier bleeding empties the timer faster, so blood is spawned more often.
                bleedTime -= dt * Section.BloodTotal;
                if ( bleedTime < 0.0f )
                {
                    bleedTime = GnomanEmpire.Instance.RandomInRange( 5.0f, 0.2f );
                    // At most one blood entity per cell; the timer still resets when the cell
                    // already has blood.
                    if ( !CurrentCharacter.Cell().HasBlood() )
                        GnomanEmpire.Instance.EntityManager.SpawnEntity( new Blood(CurrentCharacter.Position, CurrentCharacter.ID, IsBleedingALot) );
                }
            }
            
            if ( IsResting )
            {
                // Resting restores fatigue in proportion to the race's rest time measured against
                // the game's day length, so a longer TimePerDay speeds recovery.
                mFatigue += 3.0f / ( 30f * CurrentCharacter.RaceDef.RestTime / GnomanEmpire.Instance.GameDefs.GameSettings.TimePerDay ) * dt;
            }
            else if ( CurrentCharacter.RaceDef.ExhaustionTime > 0.0f )
                mFatigue -= 1.0f / ( 30f * CurrentCharacter.RaceDef.ExhaustionTime ) * dt / CurrentCharacter.AttributeLevel( CharacterAttributeType.Fitness );

            // A race with a HungerRate of zero or below never gets hungry, and the starvation
            // check below then cannot trigger through this path.
            if (CurrentCharacter.RaceDef.HungerRate > 0.0f)
                mHungerLevel -= 1.0f / (30f * CurrentCharacter.RaceDef.HungerRate) * dt / CurrentCharacter.AttributeLevel(CharacterAttributeType.Fitness);
            
            // Hunger below zero kills outright; IsStarving only costs happiness before that point.
            if ( mHungerLevel < 0.0f )
            {
                mDead = true;
                return Incapacitated;
            }

            if ( IsStarving )
                CurrentCharacter.Mind.AdjustHappiness( -0.3f * dt );

            // Same rule as hunger: a ThirstRate of zero or below disables thirst.
            if ( CurrentCharacter.RaceDef.ThirstRate > 0.0f )
                mThirstLevel -= 1.0f / ( 30 * CurrentCharacter.RaceDef.ThirstRate ) * dt / CurrentCharacter.AttributeLevel( CharacterAttributeType.Fitness );
            
            if ( mThirstLevel < 0.0f )
            {
                mDead = true;
                return Incapacitated;
            }
            
            if ( IsDyingOfThirst )
                CurrentCharacter.Mind.AdjustHappiness( -0.7f * dt );

            // Only bodies with at least one breathing part can suffocate.
            if ( mFunctionTotals[ BodyFunction.Breathe ] > 0 )
            {
                if ( CurrentCharacter.Cell().WillSuffocate() )
                {
                    // A full timer of 1.0 drained at twice dt gives about half a second in a
                    // suffocating cell before death.
                    suffocationTime -= dt * 2.0f;
                    if ( suffocationTime < 0.0f )
                    {
                        mDead = true;
                        return Incapacitated;
                    }
                }
                else
                {
                    // Leaving the suffocating cell restores the full timer, so short exposures
                    // never add up.
                    suffocationTime = 1.0f;
                }
            }

            // Expired ailments are gathered first and removed afterwards, because removing from
            // the dictionary while enumerating it would throw.
            List<HealthStatusAilment> removeList = new List<HealthStatusAilment>();
            foreach ( KeyValuePair<HealthStatusAilment, HealthStatusEffect> healthStatusPair in mHealthStatusEffects )
            {
                if ( healthStatusPair.Value.Update( dt ) )
                    removeList.Add( healthStatusPair.Key );
            }

            foreach ( HealthStatusAilment removedAilment in removeList )
            {
                bool removed = mHealthStatusEffects.Remove( removedAilment );
            }

            // Infection timers stop at or just below zero and are not removed here.
            for ( int i = 0; i < mInfectionTimers.Count; ++i )
            {
                if ( mInfectionTimers[i] > 0.0f )
                    mInfectionTimers[i] -= dt;
            }

            // The health check fires once, on the frame the timer crosses zero; a timer already at
            // zero or below stays idle.
            if ( timeTillHealthCheck > 0.0f )
            {
                timeTillHealthCheck -= dt;
                if ( timeTillHealthCheck <= 0.0f )
                    HealthCheck();
            }

            // Each active ailment cuts regeneration by 30 percent; with two ailments and Health
            // 1.0 the rate is 0.49. Sepsis stops regeneration entirely.
            float regainMod = CurrentCharacter.AttributeLevel(CharacterAttributeType.Fitness);
            foreach ( HealthStatusAilment key in mHealthStatusEffects.Keys )
            {
                if ( key == HealthStatusAilment.Sepsis )
                {
                    regainMod = 0.0f;
                    break;
                }
                regainMod *= 0.7f;
            }

            SquadPosition squad = CurrentCharacter.SquadPosition();

            float movementModifier = 1.0f;
            // The dodge perk only applies with no unarmed weapons and no held weapons.
            if (squad != null && squad.Perk == SquadPerk.Dodge)
            {
                if (mUnarmedWeapons.Count == 0)
                {
                    if (mHeldWeapons.Count == 0)
                    {
                        float dodgeSkill = CurrentCharacter.SkillLevel(GnomanEmpire.Instance.GameDefs.CharacterSettings.DodgeSkill);
                        // Example: a dodge skill of 100 becomes 150, so the modifier is 1 minus
                        // 1/(150 + 0.25), about 0.993.
                        dodgeSkill += dodgeSkill * (1 - (dodgeSkill / 200));
                        movementModifier = ((1 - (1 / (dodgeSkill + (1 - (dodgeSkill / 200))))));
                    }
                }
            }

            // Health regeneration is also scaled by the dodge movement modifier, not just by
            // ailments.
            if (mHealthRegainTimer > 0.0f)
                mHealthRegainTimer -= dt * regainMod * movementModifier;

            if ( mStaminaRegainTimer > 0.0f )
                mStaminaRegainTimer -= dt * regainMod;

            // Recover our weapons
            StockManager Stocks = GnomanEmpire.Instance.Fortress.StockManager;
            UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            foreach ( Weapon weapon in mHeldWeapons )
            {
                float attackSpeed = 1.0f;
                // In a ranged offense formation, the formation bonus replaces the Defense perk's
                // 1.1 for weapons reaching beyond 3, rather than stacking with it.
                if (squad != null)
                {
                    if (squad.Perk == SquadPerk.Defense)
                    {
                        if (mUnarmedWeapons.Count == 1)
                        {
                            if (!uniformSettings.IsShield(mUnarmedWeapons[0].ItemID) && !uniformSettings.IsShield(mUnarmedWeapons[0].ItemID))
                            {
                                attackSpeed = 1.1f;
                            }
                        }
                    }
                    if (CurrentCharacter.Squad.Formation != null)
                    {
                        if (CurrentCharacter.Squad.Formation.Perk == FormationPerk.OffenseRanged)
                        {
                            if (weapon.MaxRange(CurrentCharacter) > 3)
                            {
                                attackSpeed = CurrentCharacter.Squad.FormationAttackSpeedBonus();
                            }
                        }
                    }
                }
                // Weapon cooldowns advance on scaled time, so a factor above 1 makes them ready
                // sooner.
                weapon.Update( dt * movementModifier * attackSpeed );
            }

            float clothingRegainRate = 1.0f;
            if (squad != null)
            {
                if (squad.Perk == SquadPerk.Agility)
                {
                    if (mHeldWeapons.Count == 0)
                    {
                        // Example: an Evasion skill of 30 gives a rate of 0.9 + 30/300 = 1.0.
                        clothingRegainRate = 0.9f + ((CurrentCharacter.SkillLevel(CharacterSkillType.Evasion.ToString())) / 300);
                    }
                }
            }

            foreach ( Weapon weapon in mNaturalWeapons )
                weapon.Update( dt * movementModifier * clothingRegainRate );
            if (mCurrentInjury != null)
            {
                if (CurrentCharacter != null)
                    mCurrentInjury.Position = CurrentCharacter.Position;
                mCurrentInjury.Update();
                // The injury effect follows the creature and pauses while the world is paused.
                if (GnomanEmpire.Instance.World.Paused.Value)
                    mCurrentInjury.Paused = true;
                else if (mCurrentInjury.Paused)
                    mCurrentInjury.Paused = false;
            }

            return Incapacitated;
        }
    
        public void AddSection(BodySection section)
        {
            mBodySections.Add(section);
            AddBodyPart(section);
        }

        /// <summary>
        /// Each part with a function adds one to both the total and the working count, and
        /// AbilityLevel is the ratio of the two.
        /// </summary>
        public void AddFunction(BodyPart bodyPart)
        {
            if (bodyPart.Function == BodyFunction.None)
                return;

            mFunctionTotals[ bodyPart.Function ] += 1;
            mFunctionWorking[ bodyPart.Function ] += 1;
        }

        /// <summary>
        /// Removing a function lowers both counts, unlike LostFunction, which lowers only the
        /// working count.
        /// </summary>
        public void RemoveFunction(BodyFunction function)
        {
            if (function == BodyFunction.None)
                return;

            mFunctionTotals[ function ] -= 1;
            mFunctionWorking[ function ] -= 1;
        }

        public void RegainFunction( BodyPart bodyPart )
        {
            if ( bodyPart.Function == BodyFunction.None )
                return;

            // Regaining any working grip clears the dropped-item ailment.
            mFunctionWorking[ bodyPart.Function ] += 1;
            if ( bodyPart.Function == BodyFunction.Grip )
            {
                if ( AbilityLevel( BodyFunction.Grip ) > 0.0f )
                    ClearHealthStatusAilment( HealthStatusAilment.DroppedItem );
            }
        }
        
        public void LostFunction( BodyPart bodyPart )
        {
            if ( bodyPart.Function == BodyFunction.None )
                return;

            // Losing a gripping part always queues its held item to drop, once only.
            if (bodyPart.Function == BodyFunction.Grip)
            {
                if (bodyPart.BodySection.HeldItem != null)
                {
                    if(!mItemsToDrop.Contains(bodyPart.BodySection.HeldItem))
                        mItemsToDrop.Add(bodyPart.BodySection.HeldItem);
                }
            }

            mFunctionStatus[ bodyPart.Function ] = false;

            mFunctionWorking[ bodyPart.Function ] -= 1;
            // When no working part is left for a vital function, the body becomes incapacitated.
            if ( mFunctionWorking[ bodyPart.Function ] <= 0 )
            {
                CheckFunctionFailure( bodyPart.Function );
            }
        }

        public void DamageFunction( BodyPart bodyPart )
        {
            if ( bodyPart.Function == BodyFunction.None )
                return;


            if ( bodyPart.Function == BodyFunction.Grip )
            {
                if ( bodyPart.BodySection.HeldItem != null )
                {
                    if ( !mItemsToDrop.Contains( bodyPart.BodySection.HeldItem ) )
                    {
                        ItemDef weaponDef = GnomanEmpire.Instance.GameDefs.ItemDef( bodyPart.BodySection.HeldItem.ItemID );
                        // Damage drops the held item only on a failed roll; higher weapon skill
                        // and Strength make keeping it more likely.
                        if ( random.NextDouble() > ( 0.4f + CurrentCharacter.SkillModifier( weaponDef.WeaponDef.Skill ) ) * CurrentCharacter.AttributeLevel( CharacterAttributeType.Fitness ) )
                            mItemsToDrop.Add( bodyPart.BodySection.HeldItem );
                    }
                }
            }

            // Damage flags the function without changing the working count.
            mFunctionStatus[ bodyPart.Function ] = false;
        }

        //reset all body functions to zero
        private void ResetBodyFunctions( ref Dictionary<BodyFunction, int> dict )
        {
            // Starts at 1, skipping the first enum value, and ends before Count.
            for (BodyFunction bodyFunction = (BodyFunction)1; bodyFunction < BodyFunction.Count; ++bodyFunction)
            {
                dict[bodyFunction] = 0;
            }
        }
        
        public float AbilityLevel( BodyFunction bodyFunction )
        {
            
            // A body with no parts for a function counts as fully able, except for gripping, which
            // counts as unable.
            if ( mFunctionTotals[ bodyFunction ] == 0 )
            {
                if ( bodyFunction == BodyFunction.Grip )
                    return 0.0f;
                else
                    return 1.0f;
            }

            return (float)mFunctionWorking[ bodyFunction ] / (float)mFunctionTotals[ bodyFunction ];
        }
        
        public float MoveSpeed()
        {
            if ( mIncapacitated )
                return 0.0f;

            float speed = CurrentCharacter.RaceDef.MoveSpeed * ExhaustionModifier() * CurrentCharacter.AttributeLevel(CharacterAttributeType.Fitness);
            if ( mHealthStatusEffects.ContainsKey( HealthStatusAilment.Stunned ) )
                speed *= 0.25f;
            speed *= MovementPenalty();
            SquadPosition squad = CurrentCharacter.SquadPosition();
            if (squad != null)
            {
                if (squad.Perk == SquadPerk.Mobility)
                {
                    speed *= 1.2f;
                }
                else if (squad.Perk == SquadPerk.Disengage)
                {
                    if (IsBleeding)
                    {
                        speed *= 1.2f;
                    }
                }
            }
            return speed;
        }

        public float ExhaustionModifier()
        {
            // Tiredness can slow a creature to no less than a quarter of its speed.
            return MathHelper.Clamp( mFatigue / CurrentCharacter.RaceDef.TiredLevel, 0.25f, 1.0f );
        }

        public float StarvationModifier()
        {
            // Hunger can reduce this modifier to no less than 0.6.
            return MathHelper.Clamp( mHungerLevel / CurrentCharacter.RaceDef.StarvationLevel, 0.6f, 1.0f );
        }

        public float ThirstModifier()
        {
            // Unlike the others, thirst can drive this modifier all the way to zero.
            return MathHelper.Clamp( mThirstLevel / CurrentCharacter.RaceDef.DyingOfThirstLevel, 0.0f, 1.0f );
        }

        void CheckFunctionFailure( BodyFunction bodyFunction )
        {
            // Only these functions incapacitate when they fail completely; other functions can
            // fail without it.
            switch ( bodyFunction )
            {
                case BodyFunction.Circulation:
                case BodyFunction.Breathe:
                case BodyFunction.Stand:
                case BodyFunction.Grip:
                case BodyFunction.Thought:
                    mIncapacitated = true;
                    break;
                default:
                    break;
            }
        }
        
        public void AddNaturalWeapon(Weapon weapon)
        {
            mNaturalWeapons.Add( weapon );
        }

        public void LoseNaturalWeapon(Weapon weapon)
        {
            bool removed = mNaturalWeapons.Remove( weapon );
        }

        public List<Weapon> Weapons()
        {
            return GetListOfWeapons( true );
        }
    }
}
