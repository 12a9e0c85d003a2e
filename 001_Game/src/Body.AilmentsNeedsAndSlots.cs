/*
 * Holds the part of a character's body that turns damage into ailments and death reasons, picks
 * where a hit lands, and tracks sleep, hunger, thirst, equipment slots and carrying. The
 * m_StatusEffects dictionary ties most of it together: AddStatusAilment, ChangeBloodLossAlert and
 * AddDeathReasons write to it, while Damage and AddWellnessDetails compare its keys with an
 * earlier list to report what is new. Damage must run its steps in order: the section takes the
 * hit, the bleeding is summed again, the blood-loss ailment is synced, and only then are new
 * ailments described. The need methods raise hunger or thirst levels scaled by race ratios and set
 * the looking-for flags while a level stays above zero.
 */
using System;
using System.Collections.Generic;
using GameLibrary;

namespace Game
{
    public sealed partial class Body
    {
        /// <summary>
        /// Fills reasons with text for each critical body function and records a matching ailment
        /// for most of them. A name heading is added first only when reasons is empty and more than
        /// four functions are critical; for a character without a unique name it reads "The "
        /// followed by the name.
        /// </summary>
        private void AddDeathReasons(ref List<string> reasons)
        {
            if (reasons.Count == 0 && m_BodyFunctionCritical.Count > 4)
            {
                string title = "";
                if (!m_Character.HasUniqueName())
                {
                    title = "The ";
                }
                title += m_Character.Name();
                reasons.Add(title);
            }

            foreach (BodyFunction deathDetail in m_BodyFunctionCritical.Keys)
            {
                switch (deathDetail)
                {
                    case BodyFunction.Circulation:
                        // Random ailment amounts below come from NextDouble()*0.5+0.5, which lies
                        // in [0.5, 1.0), and recovery rates from NextDouble()*0.1+0.1, which lies
                        // in [0.1, 0.2); a draw of 0.4 gives an amount of 0.7 and a rate of 0.14.
                        if (m_BodyFunctionsModifiers[BodyFunction.Circulation] > 4)
                        {
                            reasons.Add("blood loss");
                            AddStatusAilment(HealthStatusAilment.BloodLoss, (float)m_Random.NextDouble() * 0.5f + 0.5f, (float)m_Random.NextDouble() * 0.1f + 0.1f, true);
                        }
                        break;
                    case BodyFunction.Thought:
                        if (m_BodyFunctionsModifiers[BodyFunction.Thought] > 4)
                        {
                            // Automatons get a shorter wording; both branches add the same
                            // brain-damage ailment.
                            if (m_Character is Automaton)
                            {
                                reasons.Add("intense brain damage");
                            }
                            else
                            {
                                reasons.Add("intense, almost fatal brain damage");
                            }
                            AddStatusAilment(HealthStatusAilment.BrainDamage, (float)m_Random.NextDouble() * 0.5f + 0.5f, (float)m_Random.NextDouble() * 0.1f + 0.1f, true);
                        }
                        break;
                    case BodyFunction.Structure:
                        // A Structure modifier of zero gives only the reason text; any other value
                        // also adds an ExistingDamage ailment.
                        if (m_BodyFunctionsModifiers[BodyFunction.Structure] == 0)
                        {
                            reasons.Add("destroyed vital body parts");
                        }
                        else
                        {
                            reasons.Add("already missing vital body parts, and took more damage");
                            AddStatusAilment(HealthStatusAilment.ExistingDamage, (float)m_Random.NextDouble() * 0.5f + 0.5f, (float)m_Random.NextDouble() * 0.1f + 0.1f, true);
                        }
                        break;
                    case BodyFunction.InternalOrgan:
                        reasons.Add("destroyed vital body parts");
                        break;
                    // A modifier of zero yields the fixed old-age ailment (0.5 amount, 0.1 rate);
                    // any other value uses the random ranges and a pronoun-based sentence.
                    case BodyFunction.Aging:
                        if (m_BodyFunctionsModifiers[BodyFunction.Aging] == 0)
                        {
                            reasons.Add("old age");
                            AddStatusAilment(HealthStatusAilment.Old, 0.5f, 0.1f, true);
                        }
                        else
                        {
                            // The same pronoun fills both {0} slots of the format string.
                            reasons.Add(string.Format("{0} reached the end of {0} natural lifetime", m_Character.History.Pronoun()));
                            AddStatusAilment(HealthStatusAilment.Old, (float)m_Random.NextDouble() * 0.5f + 0.5f, (float)m_Random.NextDouble() * 0.1f + 0.1f, true);
                        }
                        break;
                    case BodyFunction.Sleep:
                        // Sleep and Social only give a reason once the ability level is at or
                        // below zero; the pronoun prefix is added only when reasons already holds
                        // text.
                        if (AbilityLevel(BodyFunction.Sleep) <= 0.0f)
                        {
                            string reason = "";
                            if (reasons.Count > 0)
                            {
                                reason = string.Format("{0} was", m_Character.History.Pronoun());
                            }
                            reason += " born with a sleep disorder";
                            reasons.Add(reason);
                            AddStatusAilment(HealthStatusAilment.SleepDisorder, 0.5f, 0.1f, true);
                        }
                        break;
                    case BodyFunction.Social:
                        if (AbilityLevel(BodyFunction.Social) <= 0.0f)
                        {
                            string reason = "";
                            if (reasons.Count > 0)
                            {
                                reason = string.Format("{0} was", m_Character.History.Pronoun());
                            }
                            reason += " born with a social deficiency";
                            reasons.Add(reason);
                            AddStatusAilment(HealthStatusAilment.SocialDeficiency, 0.5f, 0.1f, true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns at once when acquired has as many entries as m_StatusEffects, which is taken to
        /// mean no ailment was added. Otherwise it adds a name heading if reasons is empty, then
        /// adds text for keys missing from acquired; only the Dead ailment produces text.
        /// </summary>
        private void AddWellnessDetails(List<HealthStatusAilment> acquired, ref List<string> reasons)
        {
            if (acquired.Count == m_StatusEffects.Count)
            {
                return;
            }

            if (reasons.Count == 0)
            {
                string title = "";
                if (!m_Character.HasUniqueName())
                {
                    title = "The ";
                }
                title += m_Character.Name();
                reasons.Add(title);
            }

            foreach (KeyValuePair<HealthStatusAilment, HealthStatusEffect> healthStatusEffect in m_StatusEffects)
            {
                if (!acquired.Contains(healthStatusEffect.Key))
                {
                    HealthStatusAilment healthStatusAilment = healthStatusEffect.Key;
                    if (healthStatusAilment == HealthStatusAilment.Dead)
                    {
                        reasons.Add("new wellness :D");
                    }
                }
            }
        }

        /// <summary>
        /// Picks a random body section, weighted by ToHitWeight and, when an attacker has a squad
        /// position, by its perk multiplier. Severed and Essential sections are never chosen, and
        /// null is returned when no section qualifies.
        /// </summary>
        public BodySection RandomSection(Character attacker = null)
        {
            // Both the total and the running sum start at 0.1, so the first eligible section gets
            // an extra 0.1 of range. With weights 1 and 3 the total is 4.1; a draw below 1.1 picks
            // the first section and a draw below 4.1 the second.
            float total = 0.1f;
            SquadPosition squadPosition = null;
            if (attacker != null)
            {
                squadPosition = attacker.SquadPosition();
            }
            foreach (BodySection section in BodySections)
            {
                if (!section.Status.HasFlag(BodySectionStatus.Severed) && !section.Status.HasFlag(BodySectionStatus.Essential))
                {
                    float weight = section.ToHitWeight;
                    if (squadPosition != null)
                    {
                        weight *= SectionWeightMultiplier(attacker, squadPosition.Perk, section);
                    }
                    total += weight;
                }
            }
            float randomFloat = (float)m_Random.NextDouble() * total;
            float currentSum = 0.1f;
            // The second pass must apply exactly the same filter and multiplier as the first, or
            // the running sum would not reach the total and the pick would be skewed.
            foreach (BodySection section in BodySections)
            {
                if (!section.Status.HasFlag(BodySectionStatus.Severed) && !section.Status.HasFlag(BodySectionStatus.Essential))
                {
                    float weight = section.ToHitWeight;
                    if (squadPosition != null)
                    {
                        weight *= SectionWeightMultiplier(attacker, squadPosition.Perk, section);
                    }
                    currentSum += weight;
                    if (randomFloat < currentSum)
                    {
                        return section;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives 0.25 for a section that the perk's rule matches and 0.0f in every other case.
        /// Sharpshooter ignores the section and only checks that the attacker holds exactly one
        /// two-handed item and has nothing equipped.
        /// </summary>
        private float SectionWeightMultiplier(Character attacker, SquadPositionPerk perk, BodySection section)
        {
            switch (perk)
            {
                case SquadPositionPerk.Sharpshooter:
                    if (attacker.Body.HeldItems.Count == 1 && attacker.Body.EquippedItems.Count == 0)
                    {
                        ItemDef item = GnomanEmpire.Instance.GameDefs.ItemDef(attacker.Body.HeldItems[0].ItemID);
                        if (item.TwoHanded)
                        {
                            return 0.25f;
                        }
                    }
                    break;
                case SquadPositionPerk.Disarm:
                    if (section.HasFunction(BodyFunction.Acid) || section.DirectlyConnectsToFunction(BodyFunction.Grip))
                    {
                        return 0.25f;
                    }
                    break;
                case SquadPositionPerk.Cripple:
                    if (section.HasFunction(BodyFunction.Acid) || section.DirectlyConnectsToFunction(BodyFunction.Grip))
                    {
                        return 0.25f;
                    }
                    break;
                case SquadPositionPerk.Marksgnome:
                    if (section.HasFunction(BodyFunction.Acid))
                    {
                        return 0.25f;
                    }
                    break;
            }
            return 0.0f;
        }

        /// <summary>
        /// An ailment that is not stored yet gets a new effect. For one that is already stored,
        /// amount is added to the looked-up effect, and its recovery rate is replaced only when
        /// effectRecoveryRate is true.
        /// </summary>
        public void AddStatusAilment(HealthStatusAilment ailment, float amount, float recoveryRate, bool effectRecoveryRate)
        {
            HealthStatusEffect healthStatusEffect;
            if (m_StatusEffects.TryGetValue(ailment, out healthStatusEffect))
            {
                healthStatusEffect.Amount += amount;
                if (effectRecoveryRate)
                {
                    healthStatusEffect.RecoveryRate = recoveryRate;
                }
            }
            else
            {
                m_StatusEffects[ailment] = new HealthStatusEffect(ailment, amount, recoveryRate);
            }
        }

        private void RemoveStatusAilment(HealthStatusAilment ailment)
        {
            m_StatusEffects.Remove(ailment);
        }

        /// <summary>
        /// Keeps the blood-loss ailment in step with the bleeding: set to the bleeding level while
        /// the body bleeds, cleared once it stops.
        /// </summary>
        private void ChangeBloodLossAlert(HealthStatusAilment ailment)
        {
            if (m_BleedingLevel > 0.0f)
            {
                // The effect is rebuilt with a recovery rate of 0, so its amount always matches
                // the current bleeding level and does not drift.
                m_StatusEffects[ailment] = new HealthStatusEffect(ailment, m_BleedingLevel, 0.0f);
            }
            else
            {
                RemoveStatusAilment(ailment);
            }
        }

        /// <summary>
        /// Sums the bleed rate of every section. As a side effect, it starts the squirt sound once
        /// when bleeding begins and drops it once bleeding stops; a body with no character skips
        /// the sound.
        /// </summary>
        private float TotalBloodLoss()
        {
            float total = 0.0f;
            foreach (BodySection section in BodySections)
            {
                total += section.BloodLossRate;
            }
            if (m_Character != null)
            {
                if (total > 0.0f && m_BreathingSfx == null)
                {
                    m_BreathingSfx = new SFXEvent("ss_blood_squirt", m_Character.Position);
                }
                else if (total <= 0.0f && m_BreathingSfx != null)
                {
                    m_BreathingSfx = null;
                }
            }
            return total;
        }

        /// <summary>
        /// Puts the body to sleep; level is the rest level that ShouldWakeUp waits for, 100 by
        /// default.
        /// </summary>
        public void Sleep(float rate, float level = 100f)
        {
            m_IsSleeping = true;
            m_SleepRate = rate;
            m_AwakeLevelFatigued = level;
        }

        /// <summary>
        /// Sleep continues only while rest is below that level and the body is not starving, dying
        /// of thirst or suffocating, and the fortress is not locked down; any one of these
        /// conditions wakes it.
        /// </summary>
        public bool ShouldWakeUp()
        {
            if (m_RestLevel < m_AwakeLevelFatigued && !IsStarving && !IsDyingOfThirst && !IsSuffocating && !GnomanEmpire.Instance.Fortress.LockDown)
            {
                return false;
            }
            return true;
        }

        public void WakeUp()
        {
            // Clearing the current need goal alongside the sleep flag lets the character choose a
            // new goal after waking.
            m_Character.CurrentNeedGoal = null;
            m_IsSleeping = false;
        }

        /// <summary>
        /// Adds the item's food effect plus any extra calories the race's additional diet lists for
        /// that item id, scaled by FoodRatio. An effect of 20, a diet bonus of 10 and a ratio of
        /// 0.5 add 15. The body keeps looking for food while hunger stays above zero.
        /// </summary>
        public void EatFood(Item item)
        {
            float rawCalories;
            if (!m_Character.RaceDef.AdditionalDiet.TryGetValue(item.ItemID, out rawCalories))
            {
                rawCalories = 0.0f;
            }
            m_HungerLevel += (item.EffectAmount(ItemEffectType.Food) + rawCalories) * m_Character.RaceDef.FoodRatio;
            DropItem(item);
            if (m_HungerLevel > 0.0f)
            {
                m_LookingForFood = true;
            }
        }

        public void EatFromTrough(Trough trough)
        {
            // No item id is used for the diet lookup when the trough holds no resources.
            string str = ItemDef.ITEMID_NONE;
            if (trough.ContainedResources.Count > 0)
            {
                str = trough.ContainedResources[0].ItemID;
            }
            // Only the diet bonus counts here, not an item food effect, and nothing is added when
            // the trough refuses the meal.
            if (trough.EatFromTrough())
            {
                float rawCalories;
                if (!m_Character.RaceDef.AdditionalDiet.TryGetValue(str, out rawCalories))
                {
                    rawCalories = 0.0f;
                }
                m_HungerLevel += rawCalories * m_Character.RaceDef.FoodRatio;
                if (m_HungerLevel > 0.0f)
                {
                    m_LookingForFood = true;
                }
            }
        }

        public void LookingForFood()
        {
            m_LookingForFood = true;
        }

        /// <summary>
        /// Thirst rises by the item's drink effect times the race's DrinkRatio, and the item is
        /// then dropped.
        /// </summary>
        public void DrinkItem(Item item)
        {
            m_ThirstLevel += item.EffectAmount(ItemEffectType.Drink) * m_Character.RaceDef.DrinkRatio;
            DropItem(item);
            if (m_ThirstLevel > 0.0f)
            {
                m_LookingForDrink = true;
            }
        }

        public void DrinkFromWell(Well well)
        {
            // GetDrink is called before the drink effect is read and added, and it is called
            // whether or not thirst changes.
            well.GetDrink();
            m_ThirstLevel += well.EffectAmount(ItemEffectType.Drink) * m_Character.RaceDef.DrinkRatio;
            if (m_ThirstLevel > 0.0f)
            {
                m_LookingForDrink = true;
            }
        }

        public void LookingForDrink()
        {
            m_LookingForDrink = true;
        }

        /// <summary>
        /// Sections whose equip type is None give no slot.
        /// </summary>
        private void AddEquipmentSlot(BodySection section)
        {
            if (section.EquipType == EquipmentType.None)
            {
                return;
            }
            AddEquipmentSlot(section, section.EquipType);
        }

        /// <summary>
        /// Adds an empty (null) item entry for the type only if none exists, so an item already
        /// stored for that type is kept.
        /// </summary>
        private void AddMissingEquipmentSlot(EquipmentType equipType)
        {
            if (equipType == EquipmentType.None)
            {
                return;
            }
            if (!m_EquipmentSlotItems.ContainsKey(equipType))
            {
                m_EquipmentSlotItems.Add(equipType, null);
            }
        }

        /// <summary>
        /// Creates the type's list on first use and never adds the same section twice.
        /// </summary>
        public void AddEquipmentSlot(BodySection section, EquipmentType equipType)
        {
            if (!EquipmentSlots.ContainsKey(equipType))
            {
                EquipmentSlots.Add(equipType, new List<BodySection>());
            }
            if (!EquipmentSlots[equipType].Contains(section))
            {
                EquipmentSlots[equipType].Add(section);
            }
        }

        public void RemoveEquipmentSlot(BodySection section, EquipmentType equipType)
        {
            List<BodySection> sections;
            // The type's list stays in place even when its last section is removed.
            if (EquipmentSlots.TryGetValue(equipType, out sections) && sections != null)
            {
                sections.Remove(section);
            }
        }

        /// <summary>
        /// A type with no slot list cannot carry; otherwise the answer comes from AnyCanCarry over
        /// that type's sections.
        /// </summary>
        public bool CanCarry(EquipmentType equipType)
        {
            if (!EquipmentSlots.ContainsKey(equipType))
            {
                return false;
            }
            return AnyCanCarry(EquipmentSlots[equipType]);
        }

        /// <summary>
        /// True when either hand can carry.
        /// </summary>
        public bool CanCarry()
        {
            if (!CanCarry(EquipmentType.LeftHand))
            {
                return CanCarry(EquipmentType.RightHand);
            }
            return true;
        }

        /// <summary>
        /// A two-handed item needs both hands to carry; any other item needs only one.
        /// </summary>
        public bool CanCarry(Item item)
        {
            ItemDef itemDef = GnomanEmpire.Instance.GameDefs.ItemDef(item.ItemID);
            if (itemDef.TwoHanded)
            {
                if (CanCarry(EquipmentType.LeftHand))
                {
                    return CanCarry(EquipmentType.RightHand);
                }
                return false;
            }
            return CanCarry();
        }
    
        /// <summary>
        /// Applies an attack to one section: the section and its parts take the damage, the
        /// bleeding is summed again, and every ailment the hit brought on is described.
        /// </summary>
        public void Damage(Attack attack, BodySection section, ref List<string> hitEffects, ref List<string> statusEffects)
        {
            // The keys are copied before the hit so that the loop below can tell which ailments
            // the hit added.
            List<HealthStatusAilment> before = new List<HealthStatusAilment>(m_StatusEffects.Keys);
            section.Damage(attack, ref hitEffects);
            // The bleeding level is summed again after the section is damaged, because the hit can
            // change section bleed rates, and the blood-loss ailment is synced to the new level.
            m_BleedingLevel = TotalBloodLoss();
            ChangeBloodLossAlert(HealthStatusAilment.BloodLoss);
            foreach (HealthStatusAilment ailment in m_StatusEffects.Keys)
            {
                // Ailments present before the hit are skipped, and a null description is not
                // reported.
                string description = before.Contains(ailment) ? null : AilmentDescription(ailment);
                if (description != null)
                {
                    statusEffects.Add(description);
                }
            }
        }
}
}
