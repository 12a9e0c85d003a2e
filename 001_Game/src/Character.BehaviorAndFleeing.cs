/*
 * Runs a character's per-frame body and job updates and decides how it reacts to enemies: whether
 * to flee, where to run and when to stop. UpdateBody reports death causes and ended ailments into
 * a combat log shared with the notification manager, and returns true once the character has died.
 * The flee path runs from ShouldRunFromTarget through ShouldFlee, which compares combat values, to
 * RunAwayFromTarget, which picks a neighbouring cell and hands it to PathTo. PathTo wraps the
 * pathfinder and refuses routes that would end in lava or suffocation. mNoTargetTime,
 * mCurrentTarget and mCombatLog are read and written across several of these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Behaviors;
using GameLibrary;
using Microsoft.Xna.Framework;
using Math = System.Math;
namespace Game
{
    public partial class Character : GameEntity
    {
        /// <summary>
        /// Returns true only when the body update killed the character, after death notifications
        /// have been posted and Killed() has run; otherwise it logs each ailment that ended during
        /// this update and returns false.
        /// </summary>
        private bool UpdateBody(float elapsed)
        {
            // Copies the ailment keys before mBody.Update runs, so the loop after it can find
            // ailments the update removed from StatusEffects.
            List<HealthStatusAilment> preUpdateAilments = new List<HealthStatusAilment>();
            foreach (HealthStatusAilment ailment in this.mBody.StatusEffects.Keys)
            {
                preUpdateAilments.Add(ailment);
            }
            // Holds the name prefix put into every message below: characters without a unique name
            // get an extra leading string before Name().
            StringBuilder log = new StringBuilder();
            if (!HasUniqueName())
            {
                log.Append(A.StringPool.GetString(10863));
            }
            log.Append(Name());
            // Each threshold check below runs on its own, so a death with several causes (for
            // example both low blood and low hunger) posts one notification per cause.
            if (this.mBody.Update(elapsed))
            {
                // Killed
                NotificationManager notify = GnomanEmpire.Instance.World.NotificationManager;
                // Only a blood-loss death creates a combat log when none exists and credits the
                // death to the current target's history; the other causes log to an existing log
                // only while a target is set.
                if (this.mBody.BloodLevel < A.ConstantPool.GetSingle(9756))
                {
                    string text = string.Format(A.StringPool.GetString(10872), log.ToString());
                    notify.AddNotification(text, Position, false);
                    if (this.mCombatLog == null)
                    {
                        // Reuses the last log for this history if there is one, and otherwise
                        // starts a new log that pairs this history with the current target's
                        // history, or null when there is no target.
                        this.mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetLastlog(this.mHistory);
                        if (this.mCombatLog == null)
                        {
                            this.mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(this.mHistory, mCurrentTarget == null ? null : mCurrentTarget.History);
                        }
                    }
                    this.mCombatLog.Add(new CombatMessage(CombatMessageType.Death, text));
                    // mCurrentTargetHistory may be set while mCurrentTarget is null, so this is
                    // checked on its own.
                    if (this.mCurrentTargetHistory != null)
                    {
                        this.mCurrentTargetHistory.Killed(this); 
                    }
                }
                if (this.mBody.HungerLevel < A.ConstantPool.GetSingle(9768))
                {
                    string text = string.Format(A.StringPool.GetString(10917), log.ToString());
                    notify.AddNotification(text, Position, false);
                    if (this.mCurrentTarget != null && this.mCombatLog != null)
                    {
                        this.mCombatLog.Add(new CombatMessage(CombatMessageType.Death, text));
                    }
                }
                if (this.mBody.ThirstLevel < A.ConstantPool.GetSingle(9780))
                {
                    string text = string.Format(A.StringPool.GetString(10968), log.ToString());
                    notify.AddNotification(text, Position, false);
                    if (this.mCurrentTarget != null && this.mCombatLog != null)
                    {
                        this.mCombatLog.Add(new CombatMessage(CombatMessageType.Death, text));
                    }
                }
                if (this.mBody.LungCapacity < A.ConstantPool.GetSingle(9792))
                {
                    string text = string.Format(A.StringPool.GetString(11015), log.ToString());
                    notify.AddNotification(text, Position, false);
                    if (this.mCurrentTarget != null && this.mCombatLog != null)
                    {
                        this.mCombatLog.Add(new CombatMessage(CombatMessageType.Death, text));
                    }
                }
                // Killed() runs after every death message has been built, so the messages still
                // use the character's current name and position.
                Killed();
                return true;
            }
            else
            {
                if (this.mCombatLog == null)
                {
                    // A log is only fetched or created when ailments were present before the
                    // update, since only those can produce the status messages below.
                    if (preUpdateAilments.Count > 0)
                    {
                        this.mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetLastlog(this.mHistory);
                        if (this.mCombatLog == null)
                        {
                            this.mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetCombatLog(this.mHistory, mCurrentTarget == null ? null : mCurrentTarget.History);
                        }
                    }
                }
                Dictionary<HealthStatusAilment, HealthStatusEffect> Ailments = this.mBody.StatusEffects;
                foreach (HealthStatusAilment ailment in preUpdateAilments)
                {
                    // An ailment present before the update but missing from StatusEffects has
                    // ended in this update; ailments that are still active, or that first appeared
                    // now, add nothing.
                    if (Ailments.ContainsKey(ailment) == false)
                    {
                        switch (ailment)
                        {
                            case HealthStatusAilment.Unconcious:
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11048), log.ToString())));
                                break;
                            case HealthStatusAilment.Dazed:
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11099), log.ToString())));
                                break;
                            case HealthStatusAilment.Faint:
                                // Automatons get a different Faint message from other characters.
                                if (this is Automaton)
                                {
                                    this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11146), log.ToString())));
                                }
                                else
                                {
                                    this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11193), log.ToString())));
                                }
                                break;
                            case HealthStatusAilment.Winded:
                                // Winded is the only message that takes a second argument, the
                                // character's possessive pronoun.
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11240), log.ToString(), History.PossessivePronoun())));
                                break;
                            case HealthStatusAilment.Dizzy:
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11287), log.ToString())));
                                break;
                            case HealthStatusAilment.FallenOver:
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11334), log.ToString())));
                                break;
                            case HealthStatusAilment.Blind:
                                this.mCombatLog.Add(new CombatMessage(CombatMessageType.Status, string.Format(A.StringPool.GetString(11359), log.ToString())));
                                break;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Advances the active job by elapsed and completes it as soon as ProgressJob reports it
        /// finished; without an active job this does nothing.
        /// </summary>
        private void UpdateJob(float elapsed)
        {
            if (this.mActiveJob != null)
            {
                if (ProgressJob(elapsed))
                {
                    CompleteJob();
                }
            }
        }
        /// <summary>
        /// Replaces the current behavior with a new instance chosen by type; mBehavior is cleared
        /// first, so a type with no case here leaves the character with no behavior.
        /// </summary>
        public void SetBehavior(BehaviorType type)
        {
            mBehaviorType = type;
            mBehavior = null;
            switch (mBehaviorType)
            {
                case BehaviorType.PlayerCharacter:
                    mBehavior = new PlayerCharacterBehavior();
                    break;
                case BehaviorType.Default:
                    RaceDef def = GnomanEmpire.Instance.GameDefs.RaceDef(RaceID);
                    // The livestock check comes before the Merchant check, so a merchant of a
                    // livestock race gets LivestockBehavior.
                    if (def.Livestock)
                    {
                        mBehavior = new LivestockBehavior();
                    }
                    else if (this is Merchant)
                    {
                        mBehavior = new MerchantBehavior();
                    }
                    else
                    mBehavior = new CharacterBehavior();
                    break;
                case BehaviorType.ComputerNeutralAnimal:
                    mBehavior = new WildAnimalBehavior();
                    break;
                case BehaviorType.CreepyCrawlyNeutral:
                    mBehavior = new BeetleBehavior();
                    break;
                case BehaviorType.Mantscout:
                    mBehavior = new MantScoutBehavior();
                    break;
                case BehaviorType.Termanoobtani:
                    mBehavior = new MantWorkerBehavior();
                    break;
                case BehaviorType.Ambassador:
                    mBehavior = new AmbassadorBehavior();
                    break;
                case BehaviorType.Gobraider:
                    mBehavior = new GoblinRaiderBehavior();
                    break;
                case BehaviorType.Gobsoldier:
                    mBehavior = new GoblinSoldierBehavior();
                    break;
                case BehaviorType.Goblinmachinegunner:
                    mBehavior = new GoblinTunnelerBehavior();
                    break;
                case BehaviorType.Automaton:
                    mBehavior = new AutomatonBehavior();
                    break;
            }
        }
        /// <summary>
        /// Asks the pathfinder whether position can be reached from the current position,
        /// optionally only to an adjacent cell, without storing a path.
        /// </summary>
        public bool CanReach(Vector3 position, bool adjacent = false)
        {
            return mPathfinder.CanReach(Position, position, adjacent);
        }
        /// <summary>
        /// Builds a path and keeps it only if it passes the safety check below; returns false, with
        /// any found path cleared, when no path exists or it is rejected.
        /// </summary>
        public bool PathTo(Vector3 position, bool adjacent = false)
        {
            if (mPathfinder.FindNavPath(Position, position, adjacent))
            {
                MapCell myCell = GnomanEmpire.Instance.Map.GetCell(Position);
                // Uses the pathfinder's EndPosition rather than the requested position, because
                // with adjacent set the path may end next to the target.
                MapCell targetCell = GnomanEmpire.Instance.Map.GetCell(mPathfinder.EndPosition);
                // Rejects a path that would take a character from a cell without suffocation or
                // lava into one with either; a character already in such a cell may still path
                // into another.
                if (!myCell.WillSuffocate() && !myCell.HasLava() && (targetCell.WillSuffocate() || targetCell.HasLava()))
                {
                    // Clears the path so that a rejected route is not followed later.
                    mPathfinder.ClearPath();
                    return false;
                }
                return true;
            }
            return false;
        }
        public bool FindDryLand()
        {
            return mPathfinder.FindDryLand(Position);
        }
        /// <summary>
        /// Uses mCurrentTarget; with no target the result depends only on how long the character
        /// has been without one.
        /// </summary>
        public bool ShouldRunFromTarget()
        {
            return ShouldRunFromTarget(this.mCurrentTarget);
        }
        public bool ShouldRunFromTarget(Character target)
        {
            if (target == null || target.mBody == null)
            {
                // With no live target the character keeps running only after more than 10 units of
                // mNoTargetTime have built up.
                return mNoTargetTime > 10;
            }
            Military military = GnomanEmpire.Instance.Fortress.Military;
            // A target that is not tracked, not a squad attack target, not the squad leader's
            // target and farther away than the combat sight radius is ignored and never causes
            // fleeing; any of these exceptions sends the decision to ShouldFlee.
            if (!this.mTrackEnemy && !IsAttackTargetMember(target) && target != GetSquadLeaderTarget() && (target.Position - Position).Length() > GetCombatSightRadius())
            {
                return false;
            }
            else
            {
                return ShouldFlee(target);
            }
        }

        /// <summary>
        /// Running stops only once the character is within target range and none of the reasons to
        /// keep moving apply: staying at max range, or retreating to refill, equip or refill ammo.
        /// </summary>
        public bool ShouldStopRunning()
        {
            if (WithinTargetRange())
            {
                return !ShouldMoveToMaxRange() && !IsRetreatingToRefill() && !IsRetreatingToEquip() && !IsRetreatingToRefillAmmo();
            }
            return false;
        }

        /// <summary>
        /// Gives how far an enemy can be and still count for fleeing: 1024 for squads whose
        /// formation avoids enemies, 12 for player-faction characters outside a squad, otherwise
        /// the race's CombatSightRadius.
        /// </summary>
        private int GetCombatSightRadius()
        {
            if (this.mSquad != null)
            {
                if (this.mSquad.Formation != null)
                {
                    if (this.mSquad.Formation.AvoidEnemies)
                    {
                        return 1024;
                    }
                }
            }
            if (FactionID == Faction.PlayerFactionID && mSquad == null)
            {
                return 12;
            }
            return this.mHistory.RaceDef.CombatSightRadius;
        }
        /// <summary>
        /// Returns true when the character should flee. Guard squad
        /// positions never flee. Otherwise it flees when the target is worth more than twice this
        /// character's value plus the other combat value. For example, 2 × (3 + 2) = 10 &lt; 11
        /// means flee.
        /// </summary>
        private bool ShouldFlee(Character target)
        {
            SquadPosition squadPosition = this.SquadPosition();
            if (squadPosition != null)
            {
                if (squadPosition.Perk == SquadPositionPerk.Guard)
                {
                    return false;
                }
            }
            
            // mMind's combat value is added to the body-based CombatValue before doubling; a
            // target exactly equal to twice that sum does not cause fleeing.
            return 2 * (this.CombatValue() + this.mMind.CombatValue()) < target.CombatValue();
        }

        /// <summary>
        /// Only members of a squad with a formation can have attack targets; otherwise this returns
        /// false.
        /// </summary>
        private bool IsAttackTargetMember(Character t)
        {
            if (mSquad == null)
            {
                return false;
            }
            if (mSquad.Formation == null)
            {
                return false;
            }
            return mSquad.IsAttackTarget(t);
        }

        /// <summary>
        /// Returns the squad leader's target only for positions set to attack it, and never for the
        /// leader itself; otherwise returns null.
        /// </summary>
        private Character GetSquadLeaderTarget()
        {
            SquadPosition squadPosition = this.SquadPosition();
            if (squadPosition != null)
            {
                if (squadPosition.AttackSquadLeaderTarget)
                {
                    if (this.Squad.SquadLeader != this)
                    {
                        return this.Squad.SquadLeaderTarget();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Adds the class base value, or 1 when there is no RaceClassDef, to the body's value; for
        /// example base 3 plus body 2 gives 5.
        /// </summary>
        public float CombatValue()
        {
            float defValue = this.RaceClassDef == null ? 1f : this.RaceClassDef.BaseCombatValue;
            float bodyValue = this.mBody.CombatValue();
            return  defValue + bodyValue;
        }

        /// <summary>
        /// Returns true either when no flight is needed or when a flight path was started, and
        /// false when no escape cell could be pathed to.
        /// </summary>
        public bool RunAwayFromTarget()
        {
            if (this.mCurrentTarget == null)
            {
                // With no current target, reaching target range or a no-target time of 10 or less
                // ends the flight without moving.
                if (this.WithinTargetRange())
                {
                    return true;
                }
                if (this.mNoTargetTime <= 10f)
                {
                    return true;
                }
            }
            else
            {
                if (this.mNoTargetTime <= 10f)
                {
                    // Adjusts happiness by 30 each time this runs with a target worth fleeing from
                    // while mNoTargetTime is at most 10.
                    if (this.ShouldFlee(this.mCurrentTarget))
                    {
                        this.mMind.AdjustHappiness(30);
                    }
                }
                // Having a target resets the no-target timer, so running continues until the
                // target has been gone for more than 10 again.
                this.mNoTargetTime = 0f;
            }
            if (mActiveJob != null)
            {
                // Cancels any active job before moving, so the job does not go on while the
                // character runs.
                CancelJob(null);
            }
            Stairs stair = Cell().GetStairs();
            if (stair != null)
            {
                // On a stair cell the flight goes along Z instead: offset -2 when the stair's
                // position equals the character's own, otherwise -1, always to an adjacent cell.
                if (stair.Position == Position)
                {
                    return PathTo(Position + new Vector3(0f, 0f, -2f), true);
                }
                else
                {
                    return PathTo(Position + new Vector3(0f, 0f, -1f), true);
                }
            }
            else
            {
                // Points directly away from the current target or, when there is none, from the
                // last known enemy location.
                Vector3 source = ((mCurrentTarget != null) ? mCurrentTarget.Position : mLastEnemyLocation);
                Vector2 forward = new Vector2(Position.X - source.X, Position.Y - source.Y);
                // Directly away (angle 0) is always tried first; the rest are rotations of that
                // direction whose set and order are picked at random, two at a time, so fleeing
                // characters do not all take the same turn.
                List<float> angles = new List<float>();
                angles.Add(0f);
                if (mRand.NextDouble() < 0.5)
                {
                    angles.Add((float)Math.PI / 2f);
                    angles.Add((float)Math.PI * 3f / 2f);
                }
                else
                {
                    angles.Add(-(float)Math.PI / 2f);
                    angles.Add((float)Math.PI * 3f / 4f);
                }
                if (mRand.NextDouble() < 0.5)
                {
                    angles.Add((float)Math.PI / 4f);
                    angles.Add(-(float)Math.PI / 4f);
                }
                else
                {
                    angles.Add((float)Math.PI * 3f / 2f);
                    angles.Add(-(float)Math.PI * 3f / 4f);
                }
                Ramp ramp = Cell().Ramp;
                Map map = GnomanEmpire.Instance.Map;
                foreach (float angle in angles)
                {
                    Matrix rotate = Matrix.CreateRotationZ(angle);
                    // Normalizing then rounding each component gives a step of -1, 0 or 1 per
                    // axis, which is one of the eight neighbouring cells: for example, away
                    // direction (3, 4) normalizes to (0.6, 0.8) and rounds to (1, 1).
                    Vector2 rayDir = Vector2.Transform(forward, rotate);
                    rayDir.Normalize();
                    rayDir.X = (float)Math.Round(rayDir.X);
                    rayDir.Y = (float)Math.Round(rayDir.Y);
                    // On a ramp the neighbouring cell on the same level is tried first, and its
                    // PathTo result is returned even when that result is false.
                    if (ramp != null)
                    {
                        Vector3 down = Position + new Vector3(rayDir, 0f);
                        if (map.IsWalkable(down))
                        {
                            return PathTo(down, true);
                        }
                    }
                    // A ramp in the neighbouring cell at Z + 1 likewise ends the search with that
                    // PathTo result.
                    Vector3 target = Position + new Vector3(rayDir, 1f);
                    MapCell targetCell = map.GetCell(target);
                    if (targetCell != null)
                    {
                        if (targetCell.HasRamp())
                        {
                            return PathTo(target, true);
                        }
                    }
                    // Only this plain same-level move lets the loop go on to the next angle when
                    // pathing fails.
                    if (PathTo(Position + new Vector3(rayDir, 0f), true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a character with a target whose squad position has StayAtMaxRange set,
        /// when the target belongs to its own squad or is far enough away.
        /// </summary>
        public bool ShouldMoveToMaxRange()
        {
            if (mCurrentTarget != null)
            {
                SquadPosition squadPosition = this.SquadPosition();
                if (squadPosition == null || !squadPosition.StayAtMaxRange)
                {
                    return false;
                }
                else
                {
                    if (this.mSquad != null)
                    {
                        if (this.mSquad.Members.Contains(mCurrentTarget))
                        {
                            return true;
                        }
                    }
                    // The squared distance is compared with MaxRange - 1; for example, distance 3
                    // gives 9, and with MaxRange 10 that meets 9, so the result is true.
                    float Distance = (Position - mCurrentTarget.Position).LengthSquared();
                    float MaxRange = this.mBody.MaxRange();
                    if (Distance >= (MaxRange - 1f))
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
