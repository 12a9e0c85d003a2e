/*
 * Applies environmental harm to a character: lava, falling, being landed on, and trap hits. Each
 * hazard builds a Weapon and Attack for itself, passes them to mBody.Damage, and writes the
 * resulting lines to the combat log that NotificationManager keeps for this character's history.
 * After each hazard the character leaves combat if it has no current target, and on death the code
 * logs a Death message, posts a notification and calls Killed. LandFromFall can call
 * EntityLandedOnCharacter on another character in the same cell, so one fall can harm two
 * characters. DefendAttack is used only by the trap path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace Game
{
    public partial class Character : GameEntity
    {
        /// <summary>
        /// Builds one status line naming the character and the entries in its mBody.ItemsToDrop,
        /// and calls DropItem on those entries. Nothing is logged and no sound plays when the list
        /// is empty.
        /// </summary>
        private void DropCarriedItems(Character character)
        {
            if (character.mBody.ItemsToDrop.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Characters without a unique name get a leading article, as in "The goblin".
                if (!character.HasUniqueName())
                {
                    stringBuilder.Append("The ");
                }
                stringBuilder.AppendFormat("{0} ", character.Name());
                if (character.mBody.ItemsToDrop[0].HasUniqueName())
                {
                    stringBuilder.Append(character.mBody.ItemsToDrop[0].Name());
                }
                else
                {
                    stringBuilder.AppendFormat("{0}", character.mBody.ItemsToDrop[0].Name());
                }
                character.DropItem(character.mBody.ItemsToDrop[0]);
                for (int i = 0; i < character.mBody.ItemsToDrop.Count; i++)
                {
                    // The separator depends on the index: ", " while i is below Count - 2,
                    // otherwise " and ". With four entries, indexes 0 and 1 get ", " and indexes 2
                    // and 3 get " and ".
                    if (i < character.mBody.ItemsToDrop.Count - 2)
                    {
                        stringBuilder.Append(", ");
                    }
                    else
                    {
                        stringBuilder.Append(" and ");
                    }
                    if (!character.mBody.ItemsToDrop[i].HasUniqueName())
                    {
                        stringBuilder.Append("the ");
                    }
                    stringBuilder.Append(character.mBody.ItemsToDrop[i].Name());
                    character.DropItem(character.mBody.ItemsToDrop[i]);
                }
                mCombatLog.Add(new CombatMessage(CombatMessageType.Status, stringBuilder.ToString()));
                stringBuilder.Clear();
                // The sound plays at this character's Position, not the argument's. Every caller
                // here passes this.
                GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("PawnDrop", Position);
            }
        }

        /// <summary>
        /// Called with the seconds elapsed since the last update. It deals one lava hit per second
        /// while the cell has lava. Leaving lava sets the timer to zero, so the first update back
        /// on lava hits at once. With elapsed = 0.25, later hits come every fourth update.
        /// </summary>
        private void UpdateLava(float elapsed)
        {
            MapCell mapCell = Cell();
            if (!mapCell.HasLava())
            {
                mLavaTimer = 0f;
                return;
            }
            mLavaTimer -= elapsed;
            if (mLavaTimer > 0f)
            {
                return;
            }
            mLavaTimer = 1f;
            Weapon weapon = new Weapon(GameLibrary.NaturalWeaponDef.LavaWeapon);
            weapon.MaterialID = GnomanEmpire.Instance.GameDefs.TerrainSettings.LavaMaterialID;
            // Force grows with the depth of the lava: a liquid amount of 3 gives 3 * 50 = 150. The
            // last argument is zero.
            Attack attack = new Attack(weapon, weapon.AttackMoves[0], mapCell.Liquid.Amount * 50f, 0f);
            List<string> hitEffects = new List<string>();
            List<string> statusEffects = new List<string>();
            StringBuilder stringBuilder = new StringBuilder();
            if (!HasUniqueName())
            {
                stringBuilder.Append("The ");
            }
            stringBuilder.AppendFormat("{0} falls into the lava!", Name());
            // Lava picks any random section, with no preference for the legs.
            BodySection bodySection = mBody.RandomSection(null);
            mBody.Damage(attack, bodySection, ref hitEffects, ref statusEffects);
            List<CombatMessage> collection = CombatMessages(stringBuilder.ToString(), hitEffects, statusEffects);
            // Replaces the cached log with this character's own log, with no opponent history.
            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);
            foreach (CombatMessage item in collection)
            {
                mCombatLog.Add(item);
            }
            // Only a character with no current target leaves combat; one that is fighting stays in
            // it.
            if (mCurrentTarget == null)
            {
                GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(mHistory);
            }
            stringBuilder.Clear();
            // Runs after every lava hit, whether or not the hit killed, and drops whatever
            // ItemsToDrop holds after the damage.
            DropCarriedItems(this);
            if (mBody.IsDead)
            {
                if (!HasUniqueName())
                {
                    stringBuilder.Append("The ");
                }
                stringBuilder.AppendFormat("{0} is dead!", Name());
                mCombatLog.Add(new CombatMessage(CombatMessageType.Death, stringBuilder.ToString()));
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
                Killed();
            }
        }

        /// <summary>
        /// Fall height is the whole number of levels between the current Z and mFallTarget.Z,
        /// truncated. Above 7 the character dies with no damage roll. From 3 to 7 the ground hits
        /// it. At 2 or less it takes no harm. For example, Z 12 with target 5 gives 7 and takes the
        /// damage branch, while Z 13 gives 8 and is fatal.
        /// </summary>
        private void LandFromFall()
        {
            MapCell mapCell = Cell();
            float z = Position.Z;
            int fallHeight = (int)(z - mFallTarget.Z);
            if (fallHeight > 7)
            {
                // A count above one leaves at least one other character in the cell, so the retry
                // loop below can end.
                if (mapCell.Characters.Count > 1)
                {
                    List<Character> characters = mapCell.Characters;
                    Character entLandedOn;
                    // Draws random occupants again until it gets one that is not this character.
                    for (entLandedOn = characters[mRand.Next(characters.Count)]; entLandedOn == this; entLandedOn = characters[mRand.Next(characters.Count)])
                    {
                    }
                    entLandedOn.EntityLandedOnCharacter(this, fallHeight);
                }
                StringBuilder stringBuilder = new StringBuilder();
                if (!HasUniqueName())
                {
                    stringBuilder.Append("The ");
                }
                stringBuilder.Append(Name());
                string text = string.Format("{0} collapsed onto {1}!", stringBuilder.ToString(), History.PossessivePronoun());
                mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);
                mCombatLog.Add(new CombatMessage(CombatMessageType.Status, text));
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(text, Position, true);
                // A fatal fall calls Killed directly, without Damage or a Death-type message.
                Killed();
            }
            else if (fallHeight > 2)
            {
                if (mapCell.Characters.Count > 1)
                {
                    List<Character> characters2 = mapCell.Characters;
                    Character entLandedOn2;
                    for (entLandedOn2 = characters2[mRand.Next(characters2.Count)]; entLandedOn2 == this; entLandedOn2 = characters2[mRand.Next(characters2.Count)])
                    {
                    }
                    entLandedOn2.EntityLandedOnCharacter(this, fallHeight);
                }
                Weapon weapon = new Weapon(GameLibrary.NaturalWeaponDef.GroundWeapon);
                // The ground weapon takes its material from the natural floor, else from a
                // constructed embedded floor, else from dirt.
                if (mapCell.HasNaturalFloor())
                {
                    weapon.MaterialID = mapCell.GetFloorMaterialID();
                }
                else if (mapCell.HasEmbeddedFloor() && mapCell.EmbeddedFloor is Construction)
                {
                    weapon.MaterialID = (mapCell.EmbeddedFloor as Construction).MaterialID;
                }
                else
                {
                    weapon.MaterialID = GnomanEmpire.Instance.GameDefs.TerrainSettings.DirtMaterialID;
                }
                // Force is fixed at 50 and the last argument scales with height: a 5-level fall
                // gives 5 * 10 = 50.
                Attack attack = new Attack(weapon, weapon.AttackMoves[0], 50f, fallHeight * 10f);
                List<string> hitEffects = new List<string>();
                List<string> statusEffects = new List<string>();
                List<BodySection> landingSections = new List<BodySection>();
                // Collects unsevered sections joined to an unsevered Motor section, together with
                // those Motor sections. A Motor neighbour is added again each time it is reached,
                // so one reached from several sections is likelier to be picked below.
                foreach (BodySection bodySection in mBody.BodySections)
                {
                    if ((bodySection.Status & BodySectionStatus.Severed) == 0)
                    {
                        foreach (BodySection neighbour in bodySection.ConnectsTo)
                        {
                            if ((neighbour.Status & BodySectionStatus.Severed) == 0 && neighbour.HasFunction(GameLibrary.BodyFunction.Motor))
                            {
                                landingSections.Add(neighbour);
                                if (!landingSections.Contains(bodySection))
                                {
                                    landingSections.Add(bodySection);
                                }
                            }
                        }
                    }
                }
                StringBuilder stringBuilder = new StringBuilder();
                if (!HasUniqueName())
                {
                    stringBuilder.Append("The ");
                }
                stringBuilder.AppendFormat("{0} collapsed on top of it!", Name());
                // When no section qualifies, the first body section takes the hit.
                BodySection landingSection = (landingSections.Count <= 0) ? mBody.BodySections[0] : landingSections[mRand.Next(landingSections.Count)];
                mBody.Damage(attack, landingSection, ref hitEffects, ref statusEffects);
                List<CombatMessage> collection = CombatMessages(stringBuilder.ToString(), hitEffects, statusEffects);
                mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);
                foreach (CombatMessage item in collection)
                {
                    mCombatLog.Add(item);
                }
                if (mCurrentTarget == null)
                {
                    GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(mHistory);
                }
                stringBuilder.Clear();
                if (mBody.IsDead)
                {
                    if (!HasUniqueName())
                    {
                        stringBuilder.Append("The ");
                    }
                    stringBuilder.AppendFormat("{0} is dead!", Name());
                    mCombatLog.Add(new CombatMessage(CombatMessageType.Death, stringBuilder.ToString()));
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
                    Killed();
                }
            }
            // Runs for every fall height, including after Killed. A natural wall in the cell is
            // removed, or a constructed wall that blocks movement is deconstructed.
            if (Cell().HasNaturalWall())
            {
                GnomanEmpire.Instance.Map.RemoveWall(Position);
            }
            else if (Cell().EmbeddedWall is Construction && (Cell().EmbeddedWall as Construction).Properties.HasFlag(GameLibrary.ConstructionProperty.BlocksMovement))
            {
                (Cell().EmbeddedWall as Construction).Deconstruct();
            }
            // -Vector3.One marks that no fall target is pending.
            mFallTarget = -Vector3.One;
        }

        /// <summary>
        /// The falling entity acts as the weapon. An Item or Character becomes a Weapon, and any
        /// other entity leaves the weapon null. The hit is blunt with force 50, and the last
        /// argument is fallHeight * 50, so a 4-level fall gives 200.
        /// </summary>
        public void EntityLandedOnCharacter(GameEntity entWeapon, int fallHeight)
        {
            Weapon weapon = null;
            if (entWeapon is Item)
            {
                weapon = new Weapon(entWeapon as Item);
            }
            else if (entWeapon is Character)
            {
                weapon = new Weapon(entWeapon as Character);
            }
            // A one-off AttackDef whose only damage type is Blunt, in place of a weapon's own
            // attack moves.
            GameLibrary.AttackDef attackDef = new GameLibrary.AttackDef
            {
                DamageTypes = new GameLibrary.DamageType[1]
            };
            attackDef.DamageTypes[0] = GameLibrary.DamageType.Blunt;
            Attack attack = new Attack(weapon, attackDef, 50f, fallHeight * 50f);
            List<string> hitEffects = new List<string>();
            List<string> statusEffects = new List<string>();
            // The section is random, like a lava hit.
            BodySection bodySection = mBody.RandomSection(null);
            mBody.Damage(attack, bodySection, ref hitEffects, ref statusEffects);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("{0} fell on ", weapon.Name);
            if (!HasUniqueName())
            {
                stringBuilder.Append("the ");
            }
            stringBuilder.AppendFormat("{0}!", Name());
            List<CombatMessage> collection = CombatMessages(stringBuilder.ToString(), hitEffects, statusEffects);
            Character character = entWeapon as Character;
            // When a character fell, its history is passed with this one's, linking both to the
            // log.
            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, (character == null) ? null : character.mHistory);
            foreach (CombatMessage item in collection)
            {
                mCombatLog.Add(item);
            }
            if (mCurrentTarget == null)
            {
                GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(mHistory);
            }
            stringBuilder.Clear();
            // Items drop after the hit whether or not it killed.
            DropCarriedItems(this);
            if (mBody.IsDead)
            {
                if (!HasUniqueName())
                {
                    stringBuilder.Append("The ");
                }
                stringBuilder.AppendFormat("{0} is dead!", Name());
                mCombatLog.Add(new CombatMessage(CombatMessageType.Death, stringBuilder.ToString()));
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
                Killed();
            }
        }

        /// <summary>
        /// Returns false unless the player faction is hostile to this character's faction. Hostile
        /// neutral animals then trigger the trap about half the time. Every other hostile character
        /// returns false.
        /// </summary>
        public bool ShouldTriggerTrap(Trap trap)
        {
            AIDirector aIDirector = GnomanEmpire.Instance.World.AIDirector;
            if (!aIDirector.Faction(Faction.PlayerFactionID).IsHostile(FactionID))
            {
                return false;
            }
            if (mBehaviorType == BehaviorType.ComputerNeutralAnimal && GnomanEmpire.Instance.RandomInRange(0f, 1f) < 0.5f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The trap acts as the weapon, using a random attack move with force 50 and the trap's
        /// AttackSpeed. The defence roll against the trap's AttackSkill comes first. A successful
        /// defence logs a Defended line and no damage, and a failed one applies damage as the other
        /// hazards do.
        /// </summary>
        public void TrapHitCharacter(Trap trap)
        {
            Weapon weapon = new Weapon(trap);
            Attack attack = new Attack(weapon, weapon.AttackMoves[mRand.Next(weapon.AttackMoves.Length)], 50f, trap.AttackSpeed());
            List<string> hitEffects = new List<string>();
            List<string> statusEffects = new List<string>();
            BodySection bodySection = mBody.RandomSection(null);
            StringBuilder stringBuilder = new StringBuilder();
            if (!HasUniqueName())
            {
                stringBuilder.Append("The ");
            }
            // Builds the opening "<Name> <verb>s for <weapon>". A successful block extends it;
            // otherwise CombatMessages appends the hit locations.
            stringBuilder.AppendFormat("{0} {1}s for {2}", Name(), attack.AttackDef.Verb, weapon.Name);
            mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(mHistory, null);
            // DefendAttack fills hitEffects with the defence details used in the message that follows.
            if (DefendAttack(trap.AttackSkill(), attack, bodySection, ref hitEffects))
            {
                stringBuilder.Append(", but ");
                if (!HasUniqueName())
                {
                    stringBuilder.Append("the ");
                }
                stringBuilder.AppendFormat("{0} block{1} it", Name(), hitEffects[0]);
                if (hitEffects.Count > 0)
                {
                    stringBuilder.AppendFormat(" with {0}", hitEffects[0]);
                }
                stringBuilder.Append(".");
                mCombatLog.Add(new CombatMessage(CombatMessageType.Defended, stringBuilder.ToString()));
                if (mCurrentTarget == null)
                {
                    GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(mHistory);
                }
            }
            else
            {
                // The damage branch runs only when DefendAttack returned false.
                mBody.Damage(attack, bodySection, ref hitEffects, ref statusEffects);
                List<CombatMessage> collection = CombatMessages(stringBuilder.ToString(), hitEffects, statusEffects);
                foreach (CombatMessage item in collection)
                {
                    mCombatLog.Add(item);
                }
                stringBuilder.Clear();
                if (mCurrentTarget == null)
                {
                    GnomanEmpire.Instance.World.NotificationManager.LeaveCombat(mHistory);
                }
                if (mBody.IsDead)
                {
                    if (!HasUniqueName())
                    {
                        stringBuilder.Append("The ");
                    }
                    stringBuilder.AppendFormat("{0} is dead!", Name());
                    mCombatLog.Add(new CombatMessage(CombatMessageType.Death, stringBuilder.ToString()));
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(stringBuilder.ToString(), Position, true);
                    Killed();
                }
            }
        }
    
        /// <summary>
        /// Tries each weapon free to defend whose moves cover the attack's type; the chance grows
        /// with this character's skill against the attacker's. A successful defence is described
        /// in attackString.
        /// </summary>
        protected virtual bool DefendAttack(float attackerWeaponSkill, Attack attack, BodySection sectionHit, ref List<string> attackString)
        {
            // Only weapons whose CanDefend is true are tried.
            foreach (Weapon weapon in mBody.Weapons())
            {
                if (!weapon.CanDefend())
                {
                    continue;
                }
                float defendSkill = SkillLevel(weapon.WeaponDef.Skill);
                foreach (GameLibrary.DefendDef defendDef in weapon.DefendMoves)
                {
                    // Skips defend moves whose DefendTypes lack the attack's type. The first
                    // matching move gets the single roll for this weapon.
                    if (Array.IndexOf(defendDef.DefendTypes, attack.AttackDef.AttackType) < 0)
                    {
                        continue;
                    }
                    // Succeeds with chance defendSkill / (defendSkill + attackerWeaponSkill + 1).
                    // Skill 4 against 3 gives 4 / 8 = 50%, and a defender with skill 0 never
                    // succeeds.
                    if (mRand.NextDouble() * (defendSkill + attackerWeaponSkill + 1f) < defendSkill)
                    {
                        weapon.Defend(defendDef);
                        attackString.Add(string.Format("{0} with {1} {2}", defendDef.Verb, History.PossessivePronoun(), weapon.Name));
                        return true;
                    }
                    // A failed roll ends this weapon's moves and moves on to the next weapon, so
                    // each weapon gets at most one roll.
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// One hit line holding the opening text and every hit location, then one status line
        /// per status effect.
        /// </summary>
        private List<CombatMessage> CombatMessages(string text, List<string> hitEffects, List<string> statusEffects)
        {
            // The hit line is added even when hitEffects is empty, so the list always holds at
            // least one message.
            List<CombatMessage> messages = new List<CombatMessage>();
            StringBuilder stringBuilder = new StringBuilder(text);
            foreach (string hitEffect in hitEffects)
            {
                // Each hit location follows the text after a single space.
                stringBuilder.Append(" ").Append(hitEffect);
            }
            messages.Add(new CombatMessage(CombatMessageType.Hit, stringBuilder.ToString()));
            foreach (string statusEffect in statusEffects)
            {
                messages.Add(new CombatMessage(CombatMessageType.Status, statusEffect));
            }
            return messages;
        }
}
}
