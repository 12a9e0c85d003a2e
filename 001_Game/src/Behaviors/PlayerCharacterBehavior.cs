using System.Collections.Generic;
using System.Text;
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{

    /// <summary>
    /// Behavior Tree for Player Characters.
    /// </summary>
    public sealed class PlayerCharacterBehavior : Selector<Character>
    {

        public PlayerCharacterBehavior()
        {
            // Nodes are tried in the order added, so earlier entries take priority over everything
            // after them. Unconsciousness therefore comes before every other need.
            AddNode(new UnconsciousThought());

            // Life threatening
            AddNode(new SatisfyBreathing());
            // Falling yields Success and otherwise Failure. The same result convention is used by
            // all the conditions below.
            AddNode(new Condition<Character>((c, dt) => c.IsFalling ? TaskResult.Success : TaskResult.Failure));
            // Retreating to heal, equip or reload is placed ahead of threat handling, so a squad
            // member set to retreat does so before engaging.
            AddNode(new RetreatToWork());
            // Threats are handled before the wound, thirst, hunger and exhaustion emergencies, and
            // long before ordinary jobs and needs.
            AddNode(new SenseThreats());
            AddNode(new SatisfyWounds());
            AddNode(new SatisfyDyingOfThirst());
            AddNode(new SatisfyStarvation());
            AddNode(new SatisfyExhaustion());

            // Jobs and needs
            AddNode(new SeekMedicalHelp());
            // Military duties are placed ahead of regular work and the non-critical needs.
            AddNode(new PerformMilitaryDuties());
            AddNode(new DoWork());
            AddNode(new SatisfyThirst());
            AddNode(new SatisfyHunger());
            AddNode(new SatisfyTiredness());

            // Idle actions
            AddNode(new IdleAtGreatHall());
            // This is the last entry, tried when nothing above takes priority.
            AddNode(new WanderInGeneral());
        }

    }

    /// <summary>
    /// Handles the ability to retreat before doing work.
    /// </summary>
    public sealed class RetreatToWork : Selector<Character>
    {

        public RetreatToWork()
        {
            // Healing is checked before equipping, and equipping before ammo.
            AddNode(new RetreatAndHeal());
            AddNode(new RetreatAndEquip());
            AddNode(new RetreatToRefillAmmo());
        }

    }

    /// <summary>
    /// Handles the ability to retreat and heal before doing work.
    /// </summary>
    public sealed class RetreatAndHeal : Sequence<Character>
    {

        public RetreatAndHeal()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // Ignore unscathed
                if (c.Body.IsBleeding == false)
                    return TaskResult.Failure;

                // A character with no squad position counts as set to retreat when bleeding, so
                // unassigned characters always go to treat wounds.
                SquadPosition squadPos = c.SquadPosition();
                // This is the one point where a null squad position means "retreat". The equip and
                // ammo checks below treat null as "do not retreat".
                if (squadPos == null || squadPos.RetreatWhenBleeding)
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
            AddNode(new SatisfyWounds());
        }

    }

    /// <summary>
    /// Handles the ability to retreat and equip before doing work.
    /// </summary>
    public sealed class RetreatAndEquip : Sequence<Character>
    {

        public RetreatAndEquip()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                SquadPosition squadPos = c.SquadPosition();
                // Only squad positions that opt in to retreating for equipment go on. Characters
                // without a position never do.
                if (squadPos == null || squadPos.RetreatToEquip == false)
                    return TaskResult.Failure;

                // With a target present, the check only goes on if the character should be running
                // from it. Otherwise it keeps fighting.
                if (c.CurrentTarget != null)
                {
                    // Flee from enemy
                    if (c.ShouldRunFromTarget() == false)
                        return TaskResult.Failure;
                }

                // Already retreating to equip
                if (c.IsRetreatingToEquip())
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
            AddNode(new ForceEquipItems());
        }

    }

    /// <summary>
    /// Handles the ability to retreat and refill ammo before doing work.
    /// </summary>
    public sealed class RetreatToRefillAmmo : Sequence<Character>
    {

        /// <summary>
        /// This mirrors RetreatAndEquip, but uses the ammo flag and the ammo-retreat state.
        /// </summary>
        public RetreatToRefillAmmo()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                SquadPosition squadPos = c.SquadPosition();
                if (squadPos == null || squadPos.RetreatToFillAmmo == false)
                    return TaskResult.Failure;

                if (c.CurrentTarget != null)
                {
                    // Flee from enemy
                    if (c.ShouldRunFromTarget() == false)
                        return TaskResult.Failure;
                }

                // Already retreating to refill ammo
                if (c.IsRetreatingToRefillAmmo())
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
            AddNode(new RefillAmmoIfEmpty());
        }

    }

    /// <summary>
    /// Handles the ability to perceive and react to a threatening situation.
    /// </summary>
    public sealed class SenseThreats : Selector<Character>
    {

        public SenseThreats()
        {
            // Threat responses in priority order: draw, pick up, attack, then track. The trailing
            // action tidies held items once none of these take over.
            AddNode(new DrawWeapon());
            AddNode(new PickupWeapon());
            AddNode(new AttackEnemy());
            AddNode(new TrackEnemy());

            AddNode(new Action<Character>((c, dt) => 
            {
                // Non-player characters, and characters pursuing a need, keep whatever they are
                // holding.
                if (c.FactionID != Faction.PlayerFactionID || c.CurrentNeedGoal != null)
                    return TaskResult.Failure;

                ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                List<Item> dropItems = new List<Item>();
                // Every equipment slot is scanned, using the enum values as indices into the
                // uniform's slot array. The enum order therefore has to match the layout of
                // EquipmentSlots.
                foreach (EquipmentType slot in (EquipmentType[])System.Enum.GetValues(typeof(EquipmentType)))
                {
                    // Items are collected first and dropped after the loop. This keeps the
                    // held-item collections from changing while they are being enumerated.
                    foreach (Item item in c.Body.HeldItemsInSlot(slot))
                    {
                        // Exclude tools
                        if (itemSettings.IsTool(item.ItemID))
                            continue;

                        // Exclude current job item
                        if (c.Job != null && (c.Job.NextComponent() == item || c.Job.Wheelbarrow == item))
                            continue;

                        // The squad position's uniform takes precedence. The profession uniform is
                        // the fallback when there is no position or its uniform is null.
                        Uniform uniform = c.SquadPosition()?.Uniform;
                        if (uniform == null)
                            uniform = c.Mind.Profession.Uniform;

                        if (uniform != null)
                        {
                            string uniformItemID = uniform.EquipmentSlots[(int)slot].mItemID;
                            string uniformItemMatID = uniform.EquipmentSlots[(int)slot].mMaterialID;

                            // Exclude uniform items
                            if (uniformItemID == item.ItemID || uniformItemID == "Null" || uniformItemID == "Trash")
                                continue;

                            // Drop otherwise
                            dropItems.Add(item);
                        }

                        // Drop otherwise
                        dropItems.Add(item);
                    }
                }

                // Unequip undesired items
                foreach (Item item in dropItems)
                {
                    c.DropItem(item);
                }

                return TaskResult.Failure;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to draw a weapon.
    /// </summary>
    public sealed class DrawWeapon : Sequence<Character>
    {

        public DrawWeapon()
        {
            AddNode(new Action<Character>((c, dt) => 
            {
                // Ignore NPC and needy characters
                if (c.FactionID != Faction.PlayerFactionID)
                    return TaskResult.Failure;

                if (c.CurrentNeedGoal != null)
                    return TaskResult.Failure;


                // Draw item
                if (c.Body.DrawItem())
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to pickup a weapon.
    /// </summary>
    public sealed class PickupWeapon : Sequence<Character>
    {

        public PickupWeapon()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // A character with no target yields Failure here. With a target, the check only
                // goes on when the character is not fleeing it.
                if (c.CurrentTarget != null)
                {
                    // Only while engaging a target
                    if (c.ShouldRunFromTarget() == false)
                        return TaskResult.Success;
                }

                return TaskResult.Failure;
            }));

            AddNode(new Condition<Character>((c, dt) =>
            {
                // Ignore full inventory
                if (c.Body.CanPickupWeapon == false)
                    return TaskResult.Failure;

                // Floor containts items
                if (c.Cell().Objects.Count > 0)
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));

            AddNode(new Action<Character>((c, dt) => 
            {
                // Select pickup item
                MapCell cell = c.Cell();
                // Rand.Next(n) returns a value in 0..n-1, so with 3 objects the index is 0, 1 or
                // 2. The cast yields null for non-item objects, and those are skipped.
                Item pickupItem = cell.Objects[GnomanEmpire.Instance.Rand.Next(cell.Objects.Count)] as Item;
                if (pickupItem != null && c.Body.CanCarry(pickupItem))
                {
                    ItemDef pickupItemDef = GnomanEmpire.Instance.GameDefs.ItemDef(pickupItem.ItemID);
                    // Only items with WeaponSize above 1 are picked up. Smaller items leave the
                    // character as it is.
                    if (pickupItemDef.WeaponSize > 1)
                    {
                        // Prefer holding a better weapon than a tool
                        if (c.Body.HeldItems.Count == 0)
                        {
                            foreach (Weapon weapon in c.Body.NaturalWeapons)
                            {
                                if (c.SkillLevel(weapon.WeaponDef.Skill) > c.SkillLevel(pickupItemDef.WeaponDef.Skill))
                                    return TaskResult.Failure;
                            }
                        }

                        // Log pickup
                        var allCombatMessages = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(c.History, c.CurrentTarget.History);
                        StringBuilder pickupMessage = new StringBuilder();
                        if (c.HasUniqueName() == false) pickupMessage.Append("The ");
                        pickupMessage.AppendFormat("{0} ", c.Name());
                        if (pickupItem.HasUniqueName())
                            pickupMessage.AppendFormat("drops {0}", pickupItem.Name());
                        else
                            pickupMessage.AppendFormat("picks up {0}.", pickupItem.Name());
                        allCombatMessages.Add(new CombatMessage(CombatMessageType.Status, pickupMessage.ToString()));

                        // Pickup item
                        c.PickupItem(pickupItem);
                        return TaskResult.Success;
                    }
                }

                return TaskResult.Failure;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to attack an enemy.
    /// </summary>
    public sealed class AttackEnemy : Sequence<Character>
    {

        public AttackEnemy()
        {
            // Attacking means either fleeing or engaging, as decided by HandleTarget.
            AddNode(new HandleTarget());
        }

    }

    /// <summary>
    /// Handles the ability to handle an enemy.
    /// </summary>
    public sealed class HandleTarget : Selector<Character>
    {

        public HandleTarget()
        {
            // Running away is considered before engaging, so a character that should flee never
            // closes in first.
            AddNode(new RunFromTarget());
            AddNode(new EngageTarget());
        }

    }

    /// <summary>
    /// Handles the ability to run from an enemy.
    /// </summary>
    public sealed class RunFromTarget : Sequence<Character>
    {

        public RunFromTarget()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // A character keeps fleeing only until ShouldStopRunning reports true, even if
                // ShouldRunFromTarget still holds.
                if (c.ShouldRunFromTarget() && c.ShouldStopRunning() == false)
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
            AddNode(new Action<Character>((c, dt) => 
            {
                if (c.RunAwayFromTarget())
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to engage an enemy.
    /// </summary>
    public sealed class EngageTarget : Sequence<Character>
    {

        public EngageTarget()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // Without a target there is nothing to position for or attack.
                if (c.CurrentTarget == null)
                    return TaskResult.Failure;

                return TaskResult.Success;
            }));
            AddNode(new GetInPosition());

            AddNode(new Condition<Character>((c, dt) =>
            {
                // Attacks happen only while stationary. While a path is being followed, this step
                // still reports Success without attacking.
                if (c.Pathfinder.Pathing == false)
                    c.AttackTarget(dt);

                return TaskResult.Success;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to get in position against an enemy.
    /// </summary>
    public sealed class GetInPosition : Selector<Character>
    {

        public GetInPosition()
        {
            AddNode(new Action<Character>((c, dt) =>
            {
                // Characters that prefer range move out to maximum range. This always yields
                // Failure, so PathToEnemy is still consulted afterwards.
                if (c.ShouldMoveToMaxRange())
                {
                    c.MoveToMaxRange();

                    // Continue into position or while idle
                    return TaskResult.Failure;
                }

                return TaskResult.Failure;
            }));
            AddNode(new PathToEnemy());
        }

    }

    /// <summary>
    /// Handles the ability to path to an unreachable or reachable enemy.
    /// </summary>
    public sealed class PathToEnemy : Selector<Character>
    {

        public PathToEnemy()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // Being within range of the target yields Success here. Out of range yields
                // Failure.
                if (c.WithinTargetRange())
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));

            AddNode(new Condition<Character>((c, dt) =>
            {
                if (c.Pathfinder.Pathing)
                {
                    // The current path stays valid only while its destination equals the target's
                    // present position. A moved target forces a new path.
                    if (c.CurrentTarget.Position == c.DesiredPosition)
                        return TaskResult.Success;

                    // Target changed
                    return TaskResult.Failure;
                }
                else if (c.AtEndPosition())
                {
                    // Having arrived where the target was is accepted only if the target is still
                    // there.
                    if (c.CurrentTarget.Position == c.DesiredPosition)
                        return TaskResult.Success;
                }

                // Path to end of line of sight
                return TaskResult.Failure;
            }));

            AddNode(new Action<Character>((c, dt) =>
            {
                // The path goes to the target's current position. Failing to find one yields
                // Failure.
                if (c.PathTo(c.CurrentTarget.Position, false))
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
        }

    }

    /// <summary>
    /// Handles the ability to track down an enemy.
    /// </summary>
    public sealed class TrackEnemy : Sequence<Character>
    {

        public TrackEnemy()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                // Tracking only happens while the TrackEnemy flag is set. The nodes below clear it
                // once tracking ends.
                if (c.TrackEnemy)
                    return TaskResult.Success;

                return TaskResult.Failure;
            }));
            AddNode(new PathToLastEnemyLocation());
        }

    }

    /// <summary>
    /// Handles the ability to path to the last known enemy location.
    /// </summary>
    public sealed class PathToLastEnemyLocation : Selector<Character>
    {

        public PathToLastEnemyLocation()
        {
            AddNode(new Condition<Character>((c, dt) =>
            {
                if (c.Pathfinder.Pathing)
                {
                    // An ongoing path is kept only while it still leads to the last known enemy
                    // location.
                    if (c.LastEnemyLocation == c.DesiredPosition)
                        return TaskResult.Success;

                    // Target location changed
                    return TaskResult.Failure;
                }
                else if (c.AtEndPosition())
                {
                    if (c.LastEnemyLocation == c.DesiredPosition)
                    {
                        // Reaching the last known location without meeting the enemy ends
                        // tracking.
                        c.TrackEnemy = false;
                        return TaskResult.Failure;
                    }
                }

                // Path towards last known enemy location
                return TaskResult.Failure;
            }));
            AddNode(new Action<Character>((c, dt) =>
            {
                // An unreachable last location also ends tracking, so the character does not retry
                // the same path forever.
                if (c.PathTo(c.LastEnemyLocation, false))
                    return TaskResult.Success;

                // Did not path to last location
                c.TrackEnemy = false;
                return TaskResult.Failure;
            }));
        }

    }

}
