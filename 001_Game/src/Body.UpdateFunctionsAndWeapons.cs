/*
 * Advances a body's physical state each tick and manages its body functions and weapons. Update
 * drains blood, rest, hunger, thirst and oxygen, and marks the body dead when blood drops below a
 * threshold or hunger, thirst or oxygen falls below zero. It then ticks status effects, infection
 * and regain timers, and advances held and natural weapons scaled by squad perk bonuses, and
 * finally keeps the breathing sound in step with the world. Each function has two counters:
 * m_BodyFunctions counts the parts that provide it and m_BodyFunctionsModifiers counts those still
 * working. AbilityLevel is their ratio, and LostFunction checks for incapacitation when the
 * working count reaches zero.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary;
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
        /// Every exit returns m_IsIncapacitated, including those that have just set m_IsDead, so
        /// death itself is not reported through the return value.
        /// </summary>
        public bool Update( float dt )
        {
            // A dead body is not advanced at all, so its needs, status effects and weapons stop
            // changing.
            if ( m_IsDead )
                return m_IsIncapacitated;

            // Blood drains in proportion to bleeding level, the race's loss rate and elapsed time;
            // e.g. bleeding 2, rate 0.1 and dt 0.5 remove 0.1.
            m_BloodLevel -= m_BleedingLevel * m_Character.RaceDef.BloodLossRate * dt;
            // The death threshold is rolled again on every tick between the two bounds, so the
            // exact blood level that kills varies from tick to tick.
            if ( m_BloodLevel < GnomanEmpire.Instance.RandomInRange( 1.8f, 1.4f ) )
            {
                m_IsDead = true;
                return m_IsIncapacitated;
            }

            // Only bleeding above a randomly rolled threshold hurts happiness and leaves blood on
            // the ground.
            if ( m_BleedingLevel > GnomanEmpire.Instance.RandomInRange( 6.0f, 4.0f ) )
            {
                m_Character.Mind.AdjustHappiness( -0.5f * dt );
                // The spawn timer runs down faster the harder the body bleeds, and is reset to a
                // random interval once it drops below zero.
                m_BleedTime -= dt * m_BleedingLevel;
                if ( m_BleedTime < 0.0f )
                {
                    m_BleedTime = GnomanEmpire.Instance.RandomInRange( 5.0f, 0.2f );
                    // Blood is spawned only when the current cell has none, so a character
                    // standing still does not stack blood entities.
                    if ( !m_Character.Cell().HasBlood() )
                        GnomanEmpire.Instance.EntityManager.SpawnEntity( new Blood(m_Character.Position, m_Character.ID, IsBleedingALot) );
                }
            }
            
            // Sleep restores rest more slowly the larger RestTime is relative to
            // Region.FullDayLength. Awake bodies lose rest only when ExhaustionTime is positive,
            // which also keeps that divisor away from zero, and higher Fitness slows the loss.
            if ( m_IsSleeping )
            {
                m_RestLevel += 3.0f / ( 30f * m_Character.RaceDef.RestTime / Region.FullDayLength ) * dt;
            }
            else if ( m_Character.RaceDef.ExhaustionTime > 0.0f )
                m_RestLevel -= 1.0f / ( 30f * m_Character.RaceDef.ExhaustionTime ) * dt / m_Character.AttributeLevel( CharacterAttributeType.Fitness );

            // Hunger drains by 1/(30*HungerRate) per unit of dt, divided by Fitness; e.g.
            // HungerRate 10 and Fitness 1 give 1/300. Races with a zero or negative rate never get
            // hungry.
            if (m_Character.RaceDef.HungerRate > 0.0f)
                m_HungerLevel -= 1.0f / (30f * m_Character.RaceDef.HungerRate) * dt / m_Character.AttributeLevel(CharacterAttributeType.Fitness);
            
            // Hunger below zero marks the body dead at once, with no incapacitated phase first.
            if ( m_HungerLevel < 0.0f )
            {
                m_IsDead = true;
                return m_IsIncapacitated;
            }

            if ( IsStarving )
                m_Character.Mind.AdjustHappiness( -0.3f * dt );

            // Thirst uses the same formula with ThirstRate, and its death check follows right
            // after.
            if ( m_Character.RaceDef.ThirstRate > 0.0f )
                m_ThirstLevel -= 1.0f / ( 30 * m_Character.RaceDef.ThirstRate ) * dt / m_Character.AttributeLevel( CharacterAttributeType.Fitness );
            
            if ( m_ThirstLevel < 0.0f )
            {
                m_IsDead = true;
                return m_IsIncapacitated;
            }
            
            if ( IsDyingOfThirst )
                m_Character.Mind.AdjustHappiness( -0.7f * dt );

            // Only bodies with at least one breathing part can suffocate. On a cell where
            // WillSuffocate holds, oxygen falls by 2 per unit of dt, so a full level of 1.0 runs
            // out after about 0.5 of dt. Any other cell refills it at once.
            if ( m_BodyFunctions[ BodyFunction.Breathe ] > 0 )
            {
                if ( m_Character.Cell().WillSuffocate() )
                {
                    m_OxygenLevel -= dt * 2.0f;
                    if ( m_OxygenLevel < 0.0f )
                    {
                        m_IsDead = true;
                        return m_IsIncapacitated;
                    }
                }
                else
                {
                    m_OxygenLevel = 1.0f;
                }
            }

            // Expired effects are collected first and removed after the loop, because removing
            // entries from a Dictionary while enumerating it throws.
            List<HealthStatusAilment> removeList = new List<HealthStatusAilment>();
            foreach ( KeyValuePair<HealthStatusAilment, HealthStatusEffect> healthStatusPair in m_StatusEffects )
            {
                if ( healthStatusPair.Value.Update( dt ) )
                    removeList.Add( healthStatusPair.Key );
            }

            foreach ( HealthStatusAilment removedAilment in removeList )
            {
                m_StatusEffects.Remove( removedAilment );
            }

            // Each positive infection timer counts down by dt; timers at or below zero are left as
            // they are.
            for ( int i = 0; i < m_InfectionTimers.Count; ++i )
            {
                if ( m_InfectionTimers[i] > 0.0f )
                    m_InfectionTimers[i] -= dt;
            }

            // The health check fires once, on the tick the timer crosses zero, and raises the
            // blood-loss alert; a timer that is already at zero stays idle.
            if ( m_TimeTillHealthCheck > 0.0f )
            {
                m_TimeTillHealthCheck -= dt;
                if ( m_TimeTillHealthCheck <= 0.0f )
                    ChangeBloodLossAlert( HealthStatusAilment.BloodLoss );
            }

            // Regain speed starts at Fitness and is multiplied by 0.7 for each status effect seen,
            // so two effects at Fitness 1 give 0.49. Meeting Sepsis sets it to 0, which stops both
            // health and stamina regain.
            float regainMod = m_Character.AttributeLevel(CharacterAttributeType.Fitness);
            foreach ( HealthStatusAilment key in m_StatusEffects.Keys )
            {
                if ( key == HealthStatusAilment.Sepsis )
                {
                    regainMod = 0.0f;
                    break;
                }
                regainMod *= 0.7f;
            }

            SquadPosition squad = m_Character.SquadPosition();

            float movementModifier = 1.0f;
            // SurvivalInstinct applies only when no items or weapons are held. Dodge is boosted
            // and then mapped to a modifier below 1. Dodge 100 becomes 150, then 1 - 1/(150 +
            // 0.25) ≈ 0.993. Dodge 0 gives 0, which stops the weapon and health-regain timers it
            // scales.
            if (squad != null && squad.Perk == SquadPositionPerk.SurvivalInstinct)
            {
                if (m_HeldItems.Count == 0)
                {
                    if (m_HeldWeapons.Count == 0)
                    {
                        float dodgeSkill = m_Character.SkillLevel(GnomanEmpire.Instance.GameDefs.CharacterSettings.DodgeSkill);
                        dodgeSkill += dodgeSkill * (1 - (dodgeSkill / 200));
                        movementModifier = ((1 - (1 / (dodgeSkill + (1 - (dodgeSkill / 200))))));
                    }
                }
            }

            // The health timer is scaled by both the regain and movement modifiers, while the
            // stamina timer below uses only the regain modifier.
            if (mHealthRegainTimer > 0.0f)
                mHealthRegainTimer -= dt * regainMod * movementModifier;

            if ( mStaminaRegainTimer > 0.0f )
                mStaminaRegainTimer -= dt * regainMod;

            // Recover our weapons
            StockManager Stocks = GnomanEmpire.Instance.Fortress.StockManager;
            UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            // Each held weapon advances by dt times movementModifier times a per-weapon attack
            // speed taken from squad perks.
            foreach ( Weapon weapon in m_HeldWeapons )
            {
                float attackSpeed = 1.0f;
                if (squad != null)
                {
                    if (squad.Perk == SquadPositionPerk.WayOfTheGnome)
                    {
                        // WayOfTheGnome gives 1.1 attack speed only when exactly one item is held
                        // and it is not a shield.
                        if (m_HeldItems.Count == 1)
                        {
                            if (!uniformSettings.IsShield(m_HeldItems[0].ItemID) && !uniformSettings.IsShield(m_HeldItems[0].ItemID))
                            {
                                attackSpeed = 1.1f;
                            }
                        }
                    }
                    // The FireAtWill bonus replaces any perk speed instead of multiplying it, and
                    // applies only to weapons whose maximum range exceeds 3.
                    if (m_Character.Squad.Formation != null)
                    {
                        if (m_Character.Squad.Formation.Perk == FormationPerk.FireAtWill)
                        {
                            if (weapon.MaxRange(m_Character) > 3)
                            {
                                attackSpeed = m_Character.Squad.FormationAttackSpeedBonus();
                            }
                        }
                    }
                }
                weapon.Update( dt * movementModifier * attackSpeed );
            }

            float clothingRegainRate = 1.0f;
            if (squad != null)
            {
                if (squad.Perk == SquadPositionPerk.Swashbuckler)
                {
                    if (m_HeldWeapons.Count == 0)
                    {
                        // For Swashbuckler with no held weapons, natural weapons advance at 0.9
                        // plus the dodge skill level divided by 300.
                        clothingRegainRate = 0.9f + ((m_Character.SkillLevel(CharacterSkillType.Dodge.ToString())) / 300);
                    }
                }
            }

            foreach ( Weapon weapon in m_NaturalWeapons )
                weapon.Update( dt * movementModifier * clothingRegainRate );
            // Each tick the sound is moved to the character's position and paused or resumed to
            // match the world's pause state.
            if (m_BreathingSfx != null)
            {
                if (m_Character != null)
                    m_BreathingSfx.Position = m_Character.Position;
                m_BreathingSfx.Update();
                if (GnomanEmpire.Instance.World.Paused.Value)
                    m_BreathingSfx.Paused = true;
                else if (m_BreathingSfx.Paused)
                    m_BreathingSfx.Paused = false;
            }

            return m_IsIncapacitated;
        }
    
        /// <summary>
        /// The tiles of every section still attached, gathered from the main section down.
        /// </summary>
        public List<BodySectionTiles> GetTiles()
        {
            List<BodySectionTiles> tiles = new List<BodySectionTiles>();
            // With no sections an empty list is returned. Otherwise the first section fills the
            // list through the ref parameter.
            if (m_BodySections.Count > 0)
                m_BodySections[0].GetTiles(ref tiles);
            return tiles;
        }

        public void AddSection(BodySection section)
        {
            // Each section added here also gets its equipment slot, so sections and slots are
            // registered together.
            m_BodySections.Add(section);
            AddEquipmentSlot(section);
        }

        public void AddFunction(BodyPart bodyPart)
        {
            if (bodyPart.Function == BodyFunction.None)
                return;

            // A new part raises both the total and the working count by one, so it starts out
            // working.
            m_BodyFunctions[ bodyPart.Function ] += 1;
            m_BodyFunctionsModifiers[ bodyPart.Function ] += 1;
        }

        public void RemoveFunction(BodyFunction function)
        {
            if (function == BodyFunction.None)
                return;

            // Lowers both counts, undoing AddFunction; unlike LostFunction it neither queues items
            // to drop nor checks for failure.
            m_BodyFunctions[ function ] -= 1;
            m_BodyFunctionsModifiers[ function ] -= 1;
        }

        public void RegainFunction( BodyPart bodyPart )
        {
            if ( bodyPart.Function == BodyFunction.None )
                return;

            // Regaining raises only the working count. DroppedItem is cleared once grip ability is
            // above zero again.
            m_BodyFunctionsModifiers[ bodyPart.Function ] += 1;
            if ( bodyPart.Function == BodyFunction.Grip )
            {
                if ( AbilityLevel( BodyFunction.Grip ) > 0.0f )
                    RemoveStatusAilment( HealthStatusAilment.DroppedItem );
            }
        }
        
        public void LostFunction( BodyPart bodyPart )
        {
            if ( bodyPart.Function == BodyFunction.None )
                return;

            // A lost grip part queues its section's held item for dropping, and an item already in
            // the queue is not added twice.
            if (bodyPart.Function == BodyFunction.Grip)
            {
                if (bodyPart.BodySection.HeldItem != null)
                {
                    if(!m_ItemsToDrop.Contains(bodyPart.BodySection.HeldItem))
                        m_ItemsToDrop.Add(bodyPart.BodySection.HeldItem);
                }
            }

            m_BodyFunctionAlerts[ bodyPart.Function ] = false;

            m_BodyFunctionsModifiers[ bodyPart.Function ] -= 1;
            // When no working part of the function remains, CheckFunctionFailure decides whether
            // the body becomes incapacitated.
            if ( m_BodyFunctionsModifiers[ bodyPart.Function ] <= 0 )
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
                    if ( !m_ItemsToDrop.Contains( bodyPart.BodySection.HeldItem ) )
                    {
                        ItemDef weaponDef = GnomanEmpire.Instance.GameDefs.ItemDef( bodyPart.BodySection.HeldItem.ItemID );
                        // The item is kept only if a random draw is at or below (0.4 + skill
                        // modifier) * Fitness; e.g. a modifier of 0.2 and Fitness 1 give a 60%
                        // chance to hold on.
                        if ( m_Random.NextDouble() > ( 0.4f + m_Character.SkillModifier( weaponDef.WeaponDef.Skill ) ) * m_Character.AttributeLevel( CharacterAttributeType.Fitness ) )
                            m_ItemsToDrop.Add( bodyPart.BodySection.HeldItem );
                    }
                }
            }

            // Damage changes no function counts, so AbilityLevel is unaffected.
            m_BodyFunctionAlerts[ bodyPart.Function ] = false;
        }

        //reset all body functions to zero
        private void ResetBodyFunctions( ref Dictionary<BodyFunction, int> dict )
        {
            // Starts at enum value 1 and stops before Count, so the value 0 and Count get no
            // entry.
            for (BodyFunction bodyFunction = (BodyFunction)1; bodyFunction < BodyFunction.Count; ++bodyFunction)
            {
                dict[bodyFunction] = 0;
            }
        }
        
        public float AbilityLevel( BodyFunction bodyFunction )
        {
            
            // With no parts for a function the body counts as fully able, except for Grip, which
            // gives 0. Otherwise the result is working parts over total parts, e.g. one of two
            // hands gives 0.5.
            if ( m_BodyFunctions[ bodyFunction ] == 0 )
            {
                if ( bodyFunction == BodyFunction.Grip )
                    return 0.0f;
                else
                    return 1.0f;
            }

            return (float)m_BodyFunctionsModifiers[ bodyFunction ] / m_BodyFunctions[ bodyFunction ];
        }
        
        public float MoveSpeed()
        {
            if ( m_IsIncapacitated )
                return 0.0f;

            // Speed is race speed times exhaustion (0.25 to 1) times Fitness. It is cut to a
            // quarter when stunned and then scaled by MovementPenalty. Scout always adds 20%, and
            // SurvivalInstinct adds 20% only while bleeding.
            float speed = m_Character.RaceDef.MoveSpeed * ExhaustionModifier() * m_Character.AttributeLevel(CharacterAttributeType.Fitness);
            if ( m_StatusEffects.ContainsKey( HealthStatusAilment.Stunned ) )
                speed *= 0.25f;
            speed *= MovementPenalty();
            SquadPosition squad = m_Character.SquadPosition();
            if (squad != null)
            {
                if (squad.Perk == SquadPositionPerk.Scout)
                {
                    speed *= 1.2f;
                }
                else if (squad.Perk == SquadPositionPerk.SurvivalInstinct)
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
            // Rest at or above TiredLevel gives full effect, and lower rest scales it down to no
            // less than 0.25; e.g. rest 0.5 with TiredLevel 1 gives 0.5.
            return MathHelper.Clamp( m_RestLevel / m_Character.RaceDef.TiredLevel, 0.25f, 1.0f );
        }

        public float StarvationModifier()
        {
            // Works the same way for hunger against StarvationLevel, with a floor of 0.6.
            return MathHelper.Clamp( m_HungerLevel / m_Character.RaceDef.StarvationLevel, 0.6f, 1.0f );
        }

        public float ThirstModifier()
        {
            // Thirst has no floor, so this modifier can reach 0.
            return MathHelper.Clamp( m_ThirstLevel / m_Character.RaceDef.DyingOfThirstLevel, 0.0f, 1.0f );
        }

        void CheckFunctionFailure( BodyFunction bodyFunction )
        {
            // Failure of any of these five functions incapacitates the body; other functions can
            // fail here without effect.
            switch ( bodyFunction )
            {
                case BodyFunction.Circulation:
                case BodyFunction.Breathe:
                case BodyFunction.Stand:
                case BodyFunction.Grip:
                case BodyFunction.Thought:
                    m_IsIncapacitated = true;
                    break;
                default:
                    break;
            }
        }
        
        public void AddNaturalWeapon(Weapon weapon)
        {
            m_NaturalWeapons.Add( weapon );
        }

        public void LoseNaturalWeapon(Weapon weapon)
        {
            m_NaturalWeapons.Remove( weapon );
        }

        public List<Weapon> Weapons()
        {
            return GetListOfWeapons( true );
        }

        /// <summary>
        /// Held weapons first, then the natural ones when asked for.
        /// </summary>
        private List<Weapon> GetListOfWeapons( bool includeNatural )
        {
            // A new list is built on each call, so callers can change it without touching the
            // body's own weapon lists.
            List<Weapon> weapons = new List<Weapon>( m_HeldWeapons );
            if ( includeNatural )
                weapons.AddRange( m_NaturalWeapons );
            return weapons;
        }

        public List<Weapon> Weapons( float distanceSquared )
        {
            // Expects a squared distance, and each weapon's range is checked for this character.
            return Weapons().FindAll( weapon => weapon.WithinRange( distanceSquared, m_Character ) );
        }

        public bool HasWeaponInRange( float distanceSquared )
        {
            return Weapons().Exists( weapon => weapon.WithinRange( distanceSquared, m_Character ) );
        }

        public float MaxRange()
        {
            // Stays 0 when the body has no weapons at all.
            float maxRange = 0.0f;
            foreach ( Weapon weapon in Weapons() )
                maxRange = Math.Max( maxRange, weapon.MaxRange( m_Character ) );
            return maxRange;
        }

        public bool HasAmmo( Weapon weapon )
        {
            // Checks for ammo by searching without removing anything.
            return ConsumeAmmo( weapon.WeaponDef.AmmoItemID, false ) != null;
        }

        /// <summary>
        /// Finds a round of the given ammo in the equipped ammo containers and, when remove is set,
        /// takes it out of its container. Returns null when none is carried.
        /// </summary>
        public Item ConsumeAmmo( string ammoItemID, bool remove )
        {
            ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            // Only back-slot items that are storage containers and registered as ammo containers
            // are searched, in slot order, and the first matching round is returned.
            foreach ( Item accessory in EquippedItemsInSlot( EquipmentType.Back ) )
            {
                StorageContainer container = accessory as StorageContainer;
                if ( container == null || !settings.IsAmmoContainer( accessory.ItemID ) )
                    continue;
                Item ammo = container.ContainedResources.Find( item => item.ItemID == ammoItemID );
                if ( ammo != null )
                {
                    if ( remove )
                        container.RemoveItem( ammo );
                    return ammo;
                }
            }
            return null;
        }
    }
}
