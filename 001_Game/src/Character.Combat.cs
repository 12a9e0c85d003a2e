/*
 * Gives a character its combat behaviour: choosing the hostile to fight, pulling other hostiles
 * into a fight already under way, tracing line of sight through map cells, tracking the visibility
 * it adds to cells it sees, and attacking characters or constructions. Target search and the pull
 * both walk every member of every faction hostile to the character's own, behind the same
 * awareness and line-of-sight gates. Both attack paths share one step that picks a weapon, spends
 * ammunition, trains the attacker and writes log text up to the target; each caller then finishes
 * that text and writes it to the shared combat log field. The visibility added to cells is
 * recorded per cell, so it can be taken back exactly.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    public partial class Character : GameEntity
    {
		#region Combat

		/// <summary>
		/// Returns the hostile this character should fight, or null when none passes every test.
		/// Candidates are filtered by squared distance and compared with the current pick first,
		/// and only then checked for awareness, line of sight and reach. A nearer candidate that
		/// fails those later checks therefore never displaces an earlier pick. Ties in distance go
		/// to the later candidate.
		/// </summary>
		private Character checkForHostileCharacters()
        {
            Map theMap = GnomanEmpire.Instance.Map;
            
            AIDirector director = GnomanEmpire.Instance.World.AIDirector;
            
            // A character whose faction the director does not know has no hostiles to look for.
            if (null == director.Faction(FactionID))
            {
                return null;
            }

            Character closestTarget = null;

            SquadPosition sp = this.SquadPosition();

            // Squared, so it compares directly with DistanceSquared below, and the desire factor
            // is at least 1. Example: a sight radius of 10 and a factor of 1.5 give 150, so
            // hostiles up to about 12.2 cells away pass.
            float maxSightDistance = RaceDef.SightRadius * RaceDef.SightRadius * sightRadiusDesire();

            foreach (KeyValuePair<uint, Faction> kvpf in director.Factions)
            {
                if (director.Faction(FactionID).IsHostile(kvpf.Key))
                {
                    foreach (var c in kvpf.Value.Members)
                    {                        
                        // Skips this character itself and any member that is off the map.
                        if (c.Key != ID && !c.Value.IsOffMap)
                        {
                            // Squared distance, used as is by both range tests below. The second
                            // test compares it with the candidate's own range, which is 0 or 12.
                            // With a squared distance of 9, a candidate with range 12 passes,
                            // while one with range 0 is skipped at any distance.
                            float distance = Vector3.DistanceSquared(c.Value.Position, Position);

                            // If the target is outside our maximum sight desire distance, skip it
                            if (distance > maxSightDistance)
                                continue;

                            // If this target is outside of their weapon's range to begin with, skip it
                            if (distance >= c.Value.targetWeaponRange())
                                continue;

                            // With a pick already held, a Marksgnome prefers targets carrying the
                            // MarksmanTarget ailment over nearer unmarked ones. When both or
                            // neither are marked, the nearer one wins.
                            if (closestTarget != null)
                            {
                                bool canSwapTarget = false; // Asserting that no target swap should occur by default

                                if (sp != null && sp.Perk == SquadPositionPerk.Marksgnome)
                                {
                                    if (closestTarget.Body.StatusEffects.ContainsKey(HealthStatusAilment.MarksmanTarget) &&
                                        !c.Value.Body.StatusEffects.ContainsKey(HealthStatusAilment.MarksmanTarget))
                                        continue;

                                    // A marked candidate set against an unmarked pick bypasses the
                                    // distance comparison entirely, even when it is farther away.
                                    if (!closestTarget.Body.StatusEffects.ContainsKey(HealthStatusAilment.MarksmanTarget) &&
                                        c.Value.Body.StatusEffects.ContainsKey(HealthStatusAilment.MarksmanTarget))
                                        canSwapTarget = true;
                                }

                                // If we're not swapping for the marksman effect, we should just do a general distance comparison
                                if (!canSwapTarget && distance > Vector3.DistanceSquared(closestTarget.Position, Position))
                                    continue;
                            }

                            // The player's faction only considers enemies standing in cells whose
                            // enemies are visible; other factions consider every candidate.
                            MapCell rootCell = theMap.GetCell(c.Value.Position); 

                            // Only bother to check for targets if we're aware of the enemy
                            if (director.Faction(FactionID).ID != Faction.PlayerFactionID || rootCell.AreEnemiesVisible())
                            {
                                if (HasLOSTo(Position, c.Value.Position))
                                {
                                    // Player characters mark the enemy as spotted once it is in
                                    // line of sight, even if it is then out of reach and not
                                    // picked.
                                    if (FactionID == Faction.PlayerFactionID)
                                        c.Value.Spotted();

                                    // A candidate is picked if a path reaches it or a weapon
                                    // already covers its squared distance, so a character with a
                                    // long enough weapon can take a target it cannot walk to.
                                    if (CanReach(c.Value.Position, true) || mBody.HasWeaponInRange((Position - c.Value.Position).LengthSquared()))
                                        closestTarget = c.Value;
                                }
                            }
                        }
                    }
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// While this character has a target, gives each hostile within range a chance to be pulled
        /// into the fight against it, and logs a status line for each one pulled. Hostiles already
        /// targeting this character are left alone, as are those whose own target holds the Taunt
        /// perk.
        /// </summary>
        private void checkForHostileSummoners()
        {
            Map theMap = GnomanEmpire.Instance.Map;

            AIDirector director = GnomanEmpire.Instance.World.AIDirector;

            if (null == director.Faction(FactionID))
            {
                return;
            }

            // Pulling only happens during a fight; without a current target nothing is done.
            if (mCurrentTarget == null)
            {
                return;
            }

            // Don't bother checking beyond the automatic call-in range for summoners
            float maxSummonerDistance = maxSummoningRange;

            foreach (KeyValuePair<uint, Faction> kvpf in director.Factions)
            {
                if (director.Faction(FactionID).IsHostile(kvpf.Key))
                {
                    foreach (var c in kvpf.Value.Members)
                    {
                        if (c.Key != ID)
                        {
                            if (c.Value.CurrentTarget == this)
                                continue;

                            SquadPosition targetSquadPosition = c.Value.CurrentTarget == null ? null : c.Value.CurrentTarget.SquadPosition();

                            if (targetSquadPosition != null && targetSquadPosition.Perk == SquadPositionPerk.Taunt)
                                continue;

                            // Squared distance is compared with the squared combat sight radius.
                            // Example: a radius of 8 gives 64, so a hostile 7 cells away (49) is
                            // considered and one 9 cells away (81) is not.
                            float distance = Vector3.DistanceSquared(c.Value.Position, Position);

                            if (distance > maxSummonerDistance)
                                continue;

                            MapCell rootCell = theMap.GetCell(c.Value.Position);

                            // Only bother to check for targets if we're aware of the enemy
                            if (director.Faction(FactionID).ID != Faction.PlayerFactionID || rootCell.AreEnemiesVisible())
                            {
                                if (HasLOSTo(Position, c.Value.Position))
                                {
                                    if (CanReach(c.Value.Position, true))
                                    {
                                        // Each hostile that passes every check gets its own
                                        // independent roll. NextDouble is below 1, so with the 0.5
                                        // threshold about half the rolls pull.
                                        if(mRand.NextDouble() > summon_proficiency_desire)
                                        {
                                            // The log is fetched for this character's history
                                            // only; the pulled hostile's history is not passed.
                                            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);

                                            StringBuilder createString = new StringBuilder();

                                            // A name that is not unique gets the article from
                                            // PronounSubject first, and the same is done for the
                                            // pulled hostile's name.
                                            if (!HasUniqueName())
                                                createString.Append(PronounSubject());

                                            createString.AppendFormat(Localization.Get("GrabSeek"), Name());

                                            if (!c.Value.HasUniqueName())
                                                createString.Append(c.Value.PronounSubject());

                                            createString.AppendFormat(" {0}.", c.Value.Name());

                                            mCombatLog.Add(new CombatMessage(CombatMessageType.Status, createString.ToString()));

                                            // The pulled hostile enters combat with this character
                                            // as its opponent.
                                            c.Value.EnterCombat(this);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when isNonProjectileWeapon is true and 12 otherwise; the caller compares the
        /// result with a squared distance.
        /// </summary>
        private float targetWeaponRange()
        {
            if (isNonProjectileWeapon())
            {
                return 0.0f;
            }

            return 12.0f;
        }

        private bool isNonProjectileWeapon()
        {
            GameDefs GD = GnomanEmpire.Instance.GameDefs;

            SquadPosition sp = this.SquadPosition();

            // Only a character holding the Marksgnome squad position can get true; every other
            // character falls through to false.
            if (sp != null && sp.Perk == SquadPositionPerk.Marksgnome)
            {
                // A maximum range above short.MaxValue, or any equipped item whose material type
                // is Metal (a blade), counts as a non-projectile marksman.
                if(Body.MaxRange() > short.MaxValue)
                {
                    return true;
                }

                // The first equipped item made of a Metal material ends the search; each item's
                // material is looked up in the game definitions.
                foreach(Item I in Body.EquippedItems)
                {
                    string MaterialID = I.MaterialID;

                    GameLibrary.MaterialProperty MP = GD.MaterialDef(MaterialID);

                    if (MP.Type == MaterialType.Metal)
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Walks the grid cells on the straight line from the cell of rootCell to the cell of
        /// destCell, one axis step at a time. It returns false at the first cell that blocks sight
        /// and true on reaching the goal cell. Positions are truncated to whole cells.
        /// </summary>
        private bool HasLOSTo(Vector3 rootCell, Vector3 destCell)
        {
            if (rootCell == destCell)
                return true;

            int currentX = (int)rootCell.X;
            int currentY = (int)rootCell.Y;
            int currentZ = (int)rootCell.Z;

            int goalX = (int)destCell.X;
            int goalY = (int)destCell.Y;
            int goalZ = (int)destCell.Z;

            int incX = goalX - currentX;
            int incY = goalY - currentY;
            int incZ = goalZ - currentZ;

            int stepX, stepY, stepZ;
            float percentageX, percentageY, percentageZ, percentageStepX;

            // For each axis, percentage is the fraction of the whole line walked when that axis
            // next steps, and percentageStep is 1 over the cell count on that axis. An axis that
            // does not move gets float.MaxValue, so it is never the smallest and never steps.
            if (incX == 0)
            {
                stepX = 0;
                percentageX = float.MaxValue;
                percentageStepX = 0.0f;
            }
            else
            {
                stepX = incX > 0 ? 1 : -1;
                percentageX = 1.0f / incX;
                percentageStepX = 1.0f / incX;
            }

            float percentageStepY;

            if (incY == 0)
            {
                stepY = 0;
                percentageY = float.MaxValue;
                percentageStepY = 0.0f;
            }
            else
            {
                stepY = incY > 0 ? 1 : -1;
                percentageY = 1.0f / incY;
                percentageStepY = 1.0f / incY;
            }

            float percentageStepZ;

            if (incZ == 0)
            {
                stepZ = 0;
                percentageZ = float.MaxValue;
                percentageStepZ = 0.0f;
            }
            else
            {
                stepZ = incZ > 0 ? 1 : -1;
                percentageZ = 1.0f / incZ;
                percentageStepZ = 1.0f / incZ;
            }

            // Negative increments give negative fractions, so the signs are dropped here; the
            // direction of travel is kept in stepX, stepY and stepZ.
            percentageX = Math.Abs(percentageX);
            percentageY = Math.Abs(percentageY);
            percentageZ = Math.Abs(percentageZ);
            percentageStepX = Math.Abs(percentageStepX);
            percentageStepY = Math.Abs(percentageStepY);
            percentageStepZ = Math.Abs(percentageStepZ);

            Map theMap = GnomanEmpire.Instance.Map;
            MapCell currentCell;
            bool zAltered = true;

            // Runs while no moving axis has passed its goal. Positions that differ but truncate to
            // the same cell make every increment zero, so the loop is skipped and false is
            // returned.
            while ((((currentX <= goalX && incX > 0) || (currentX >= goalX && incX < 0) || incX == 0))
                && (((currentY <= goalY && incY > 0) || (currentY >= goalY && incY < 0) || incY == 0))
                && (((currentZ <= goalZ && incZ > 0) || (currentZ >= goalZ && incZ < 0) || incZ == 0))
                && (incX != 0 || incY != 0 || incZ != 0))
            {
                zAltered = false;

                // The axis with the smallest fraction steps next. Ties between X and Y go to X,
                // and ties with Z go to Z. Example, from (0,0,0) to (2,1,0): the X fractions are
                // 0.5 then 1 and Y's is 1, so the walk enters (1,0,0), then (2,0,0) on the X tie,
                // then (2,1,0), and returns true at the goal.
                if (percentageY < percentageX)
                {
                    if (percentageY < percentageZ)
                    {
                        percentageY += percentageStepY;
                        currentY += stepY;
                    }
                    else
                    {
                        zAltered = true;

                        percentageZ += percentageStepZ;
                        currentZ += stepZ;
                    }
                }
                else
                {
                    if (percentageX < percentageZ)
                    {
                        percentageX += percentageStepX;
                        currentX += stepX;
                    }
                    else
                    {
                        zAltered = true;

                        percentageZ += percentageStepZ;
                        currentZ += stepZ;
                    }
                }

                // Going down, the cell one level below the newly entered cell is tested for
                // blocking vertical sight. Going up, the entered cell itself is tested in the
                // check below.
                if (zAltered && stepZ == -1)
                {
                    currentCell = theMap.GetCell(new Vector3(currentX, currentY, currentZ - 1));

                    if (currentCell.BlocksVerticalLOS())
                        return false;
                }

                currentCell = theMap.GetCell(new Vector3(currentX, currentY, currentZ));

                // Every entered cell is tested, the goal included, so a goal cell that blocks
                // sight gives false. The starting cell is never tested.
                if (currentCell.BlocksLOS() || (zAltered && stepZ == 1 && currentCell.BlocksVerticalLOS()))
                    return false;

                if (currentX == goalX && currentY == goalY && currentZ == goalZ)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// In this function we manage which cells this unit can see.
        /// </summary>
        protected override void VisibleCell(MapCell cell, Vector3 position)
        {
            if (cell == null)
                return;

			// Only characters of the player's faction change cell visibility; for any other
			// character the call does nothing.
			if (FactionID == Faction.PlayerFactionID)
			{
				// Each cell gets this character's visibility added once. The amount is recorded,
				// so removeRoomVisibility subtracts exactly what was added, even if
				// CastLightRadius has changed since.
				if (!mAttachedMapCells.ContainsKey(cell))
				{
					float visibility = CalculateVisibility(position, CastLightRadius());

					mAttachedMapCells.Add(cell, visibility);
					cell.Visibility += visibility;
				}

				// IsVisible is set on every call, including for cells already recorded.
				cell.IsVisible = true;
			}
		}

		/// <summary>
		/// Takes back every visibility amount this character added and empties the record. Later
		/// VisibleCell calls then add to those cells again instead of skipping them as already
		/// attached.
		/// </summary>
		private void removeRoomVisibility()
		{
			foreach (KeyValuePair<MapCell, float> visibility in mAttachedMapCells)
			{
				visibility.Key.Visibility -= visibility.Value;
			}

			mAttachedMapCells.Clear();
		}

		public bool WithinTargetRange()
		{
			if (mCurrentTarget == null)
				return false;

			// HasWeaponInRange is given the squared distance, as are the other weapon range calls
			// in this file.
			bool result = mBody.HasWeaponInRange((Position - mCurrentTarget.Position).LengthSquared());

			return result;
		}

        /// <summary>
        /// Attacks a construction, taking every weapon in range as a candidate; unlike
        /// AttackTarget, it does not drop weapons that cannot attack yet.
        /// </summary>
        private void checkForPlayerAttack(Construction playerConstruction)
        {
            if (playerConstruction == null)
            {
                return;
            }

			float squareDistToTarget = (Position - playerConstruction.Position).LengthSquared();

			List<Weapon> weapons = mBody.Weapons(squareDistToTarget);

			if (weapons.Count == 0)
			{
				return;
			}

            // The log is fetched with a null second history.
            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);
            
            Attack attack;
            StringBuilder combatLogString = MakeAttack(weapons, squareDistToTarget, out attack);

            combatLogString.AppendFormat(" at {0}.", playerConstruction.Name());

            List<string> hitLocations = new List<string>();

            playerConstruction.Damage(attack, ref hitLocations);

            // Hit locations are joined so the last one follows " and " and the others follow ", ".
            // Example: head, arm and leg gives " Hit their head, arm and leg".
            if (hitLocations.Count > 0)
            {
                combatLogString.Append(" Hit their ");
                combatLogString.Append(hitLocations[0]);

                for (int i = 1; i < hitLocations.Count;++i)
                {
                    if(i < hitLocations.Count-1)
                        combatLogString.Append(", ");
                    else
                        combatLogString.Append(" and ");

                    combatLogString.Append(hitLocations[i]);
                }

                mCombatLog.Add(new CombatMessage(CombatMessageType.Hit, combatLogString.ToString()));

                combatLogString.Clear();
            }
            else
            {
                combatLogString.Append(", but missed.");

                mCombatLog.Add(new CombatMessage(CombatMessageType.Hit, combatLogString.ToString()));

                combatLogString.Clear();
            }

            // A construction that is no longer valid after the hit gets an extra log line.
            if (!playerConstruction.IsValid())
            {
                mCombatLog.Add(new CombatMessage(CombatMessageType.Hit, String.Format("{0} is now just a worthless pile of materials.", playerConstruction.Name())));
            }
        }

        /// <summary>
        /// Makes one attack with the weapons in range, for an attack on a construction or on a
        /// character: picks the weapon, uses its ammunition, trains the attacker and gives the
        /// combat log's text up to the target's name.
        /// </summary>
        private StringBuilder MakeAttack(List<Weapon> weapons, float squareDistToTarget, out Attack attack)
        {
            // weapons must not be empty, because indexing an empty list throws; both callers
            // return early on an empty list.
            Weapon weapon = weapons[mRand.Next(weapons.Count)];

            // Every weapon not chosen waits the race's base attack delay, so one call strikes with
            // one weapon only.
            foreach (Weapon w in weapons)
            {
                if (w != weapon)
                {
                    w.DelayAttack(RaceDef.BaseAttackDelay);
                }
            }

            // The Focus level sets the attack's power, raised by half when the mind is upset and
            // then scaled by the combat bonuses for this weapon and attack. The Nimbleness level
            // sets its skill.
            float attributePower = AttributeLevel(CharacterAttributeType.Focus);

            if (mMind.IsUpset)
                attributePower *= 1.5f;

            float skillPower = AttributeLevel(CharacterAttributeType.Nimbleness);

            AttackDef preferredAttack = weapon.RandomAttackInRange(squareDistToTarget, mRand, this);

            attributePower *= CalculateCombatBonuses(weapon, preferredAttack);

            attack = new Attack(weapon, preferredAttack, attributePower, skillPower);

            // Training scales with how long the attack takes. Example: an AttackTime of 20 gives
            // 2, so Nimbleness and Focus each gain 0.006506 and the weapon skill gains 0.185018.
            float skillLevelIncrease = preferredAttack.AttackTime / 10.0f;

			Item ammunition = null;

            // The weapon records the attack before any ammunition is consumed. Ammunition is drawn
            // only when the chosen attack requires it, and the result may be null.
            weapon.Attack(attack.AttackDef);

			if (attack.AttackDef.RequiresAmmo)
            {
				ammunition = Body.ConsumeAmmo(weapon.WeaponDef.AmmoItemID, true);
            }

            IncreaseAttribute(CharacterAttributeType.Nimbleness, 0.003253f * skillLevelIncrease);

            // All of the outputs from the attack are rolled into a stringbuilder for log wrangling
            StringBuilder combatLogString = new StringBuilder();

            if (!HasUniqueName())
                combatLogString.Append(PronounSubject());

            combatLogString.AppendFormat(Localization.Get("Perform"), Name(), attack.AttackDef.Verb);

            GnomanEmpire.Instance.AudioManager.FireSFXEvent3D(attack.AttackDef.SFXEventName, Position);

			string and = Localization.Get("And");

			if (ammunition != null)
			{
                string ammoName = ammunition.Name();

                // Chooses "an" or "a" from the first letter of the ammunition name, so the name
                // must not be empty.
                combatLogString.AppendFormat(" {0} {1}", (LanguageSettings.IsLowerCaseVowel(ammoName[0]) ? "an" : "a"), ammoName);

				// When ammunition is listed, the weapon clause is joined with a comma instead of
				// the localized conjunction.
				and = ", ";
			}

            // Make sure the weapon has a name attached before we announce if the attack was armed
            if (weapon.Name != "")
            {
                // A weapon with an empty name adds no clause. A uniquely named item is named
                // alone; any other weapon gets the possessive pronoun first.
                if(weapon.Item != null && weapon.Item.HasUniqueName())
                {
                    combatLogString.AppendFormat("{0} with {1},", and, weapon.Name);
                }
                else
                {
                    combatLogString.AppendFormat("{0} with {1} {2},", and, History.PossessivePronoun(), weapon.Name);
                }
            }

            IncreaseAttribute(CharacterAttributeType.Focus, 0.003253f * skillLevelIncrease);

            IncreaseSkill(weapon.WeaponDef.Skill, 0.092509f * skillLevelIncrease);

            // The text stops before the target; each caller appends " at " and the target's name.
            return combatLogString;
        }

        /// <summary>
        /// One attack on the current target, made like the attack on a construction: one ready
        /// weapon in range is picked at random and the others wait the base attack delay. The
        /// target may defend with its own weapons; otherwise a random section of its body takes
        /// the hit. The outcome goes to the combat log.
        /// </summary>
        public void AttackTarget(float dt)
        {
            Character target = mCurrentTarget;

            // No attack is made on a missing or dead target.
            if (target == null || target.Body.IsDead)
                return;

            float squareDistToTarget = (Position - target.Position).LengthSquared();

            // Weapons still cooling down from their last move cannot strike this tick.
            List<Weapon> weapons = mBody.Weapons(squareDistToTarget).FindAll(w => w.CanAttack());

            if (weapons.Count == 0)
                return;

            // Unlike the construction attack, the log is fetched for both the attacker's and the
            // target's histories.
            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, target.History);

            Attack attack;
            StringBuilder combatLogString = MakeAttack(weapons, squareDistToTarget, out attack);

            // The article is lower-cased here, so a target without a unique name reads "the "
            // followed by its name.
            combatLogString.AppendFormat(" at {0}{1}.", target.HasUniqueName() ? "" : target.PronounSubject().ToLower(), target.Name());

            // Being attacked draws the target into the fight if it was not in one.
            if (target.CurrentTarget == null)
                target.EnterCombat(this);

            // The section is chosen before the defence roll, so the defence is made against that
            // specific section.
            BodySection section = target.Body.RandomSection(this);

            List<string> defence = new List<string>();

            // The attacker's level in the weapon's skill is passed to the defence. On success, the
            // first defence entry completes the message and no damage is dealt.
            if (target.DefendAttack(SkillLevel(attack.Weapon.WeaponDef.Skill), attack, section, ref defence))
            {
                combatLogString.AppendFormat(" {0} {1}.", target.Name(), defence[0]);

                mCombatLog.Add(new CombatMessage(CombatMessageType.Defended, combatLogString.ToString()));

                return;
            }

            List<string> hitEffects = new List<string>();
            List<string> statusEffects = new List<string>();

            target.Body.Damage(attack, section, ref hitEffects, ref statusEffects);

            // When the damage produced no hit effects, the section name alone records the hit. The
            // combined text and the effect lists are then turned into messages by CombatMessages.
            if (hitEffects.Count == 0)
                combatLogString.Append(" Hit their ").Append(section.Name).Append(".");

            foreach (CombatMessage message in CombatMessages(combatLogString.ToString(), hitEffects, statusEffects))
                mCombatLog.Add(message);
        }

        #endregion
    
        /// <summary>
        /// The share of the squared sight radius within which hostiles are looked for: the whole
        /// of it, widened by the squad's formation vision the way the cast light is.
        /// </summary>
        private float sightRadiusDesire()
        {
            // Without a squad the factor is 1. With one, the formation vision bonus is used but
            // never below 1, so being in a squad never shortens sight.
            return mSquad == null ? 1f : Math.Max(1f, FormationVisionBonus());
        }

        /// <summary>
        /// Squared range within which hostiles are pulled into this character's fight: the
        /// race's combat sight radius.
        /// </summary>
        private float maxSummoningRange
        {
            // Squared, so it compares directly with DistanceSquared in checkForHostileSummoners.
            get { return RaceDef.CombatSightRadius * RaceDef.CombatSightRadius; }
        }

        /// <summary>
        /// The chance that a pull fails.
        /// </summary>
        private const float summon_proficiency_desire = 0.5f;

        /// <summary>
        /// The article put before a name that is not unique.
        /// </summary>
        private string PronounSubject()
        {
            // The trailing space lets the name follow directly; AttackTarget lower-cases this
            // article for targets.
            return "The ";
        }
}
}
