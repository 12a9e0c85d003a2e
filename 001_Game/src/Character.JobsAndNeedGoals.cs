/*
 * Chooses, claims, advances and ends this character's jobs, and picks things to use for needs such
 * as sleep, food and seating. The job searches filter candidates from the fortress job board and
 * sort them nearest first. The first candidate that passes every check is stored in mActiveJob
 * through AssignJob, which only sets the field. The squad searches cast the squad's station to the
 * matching type and swap out any current job once a path is found. ProgressJob, CompleteJob,
 * CancelJob, JobIsCanceling and KillJob drive a job to its end, and MaintainComponents drops the
 * components claimed for it. FindEntity tries bedrooms and usable effects first, then ranks the
 * fortress entities that carry the wanted effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;

namespace Game
{
    public partial class Character : GameEntity
    {
        public bool FindAlarmJob()
        {
            // GetAllowedJobTypes may remove AlarmRepair, and an empty result means this worker may
            // not repair alarms at all.
            List<JobType> jobTypes = GetAllowedJobTypes(new JobType[] { JobType.SoundAlarm });

            // An empty list returns false before the job board is scanned at all.
            if (jobTypes.Count == 0)
            {
                return false;
            }
            // The predicate captures jobTypes, so only jobs whose type is in the filtered list
            // reach the checks in FindJob.
            return FindJob(job => jobTypes.Contains(job.Type));
        }

        /// <summary>
        /// Returns true once a job is claimed and assigned, and false if every candidate fails a
        /// check or the board has none.
        /// </summary>
        private bool FindJob(Func<Job, bool> pred)
        {
            // Candidates must pass both the caller's filter and AllowedToPerformJobType, and are tried
            // nearest first, so the nearest job that survives every check
            // below wins.
            var jobs = from job in GnomanEmpire.Instance.Fortress.JobBoard.Jobs 
                       where pred(job) && mMind.AllowedToPerformJobType(job.Type)
                       orderby this.GetJobDistance(job) ascending
                       select job;

            foreach (Job job in jobs)
            {
                // The per-job permission check is separate from the type check in the query. A job
                // that fails any check here is skipped and the next nearest one is tried.
                if (mMind.AllowedToPerformJob(job))
                {
                    if (!job.IsSuspended())
                    {
                        // A job that needs a tool is kept if the tool is held by
                        // mBody or if the stock manager reports it
                        // available from this position.
                        if (!job.ToolRequired() || mBody.HasItem(job.ToolID) || GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(Position, job.ToolID, Map.ANY))
                        {
                            // PathTo runs only after the reach and component checks pass, and
                            // claiming comes last.
                            if (job.CanReach(this))
                            {
                                if (job.AllComponentsExist(this))
                                {
                                    if (job.PathTo(this))
                                    {
                                        // If ClaimJob refuses, the loop moves on to the next job
                                        // without assigning this one.
                                        if (GnomanEmpire.Instance.Fortress.JobBoard.ClaimJob(job, this))
                                        {
                                            AssignJob(job);
                                            // This runs after AssignJob, so it acts on the newly
                                            // assigned job. With false it drops and clears any
                                            // components already claimed on that job.
                                            MaintainComponents(false);
                                            return true;
                                        }
                                    }
                                }
                            }
                        } 
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing for a null job or when no path exists. Otherwise the current job is
        /// canceled through the job board, and the new one is then assigned and claimed by this
        /// character.
        /// </summary>
        public void TakeJob(Job job)
        {
            if (job != null)
            {
                if (job.PathTo(this))
                {
                    if (mActiveJob != null)
                    {
                        CancelJob();
                    }
                    AssignJob(job);
                    // Claim is called after AssignJob, so it applies to the new job, not the
                    // canceled one.
                    mActiveJob.Claim(this);
                }
            }
        }

        /// <summary>
        /// Only sets mActiveJob. Paths, claims and components are left to the callers, and null
        /// clears the job.
        /// </summary>
        private void AssignJob(Job job)
        {
            mActiveJob = job;
        }

        /// <summary>
        /// Only workshops that are actively crafting and whose navigation neighbour is exactly the
        /// given character's position are considered, ordered by distance. Returns null when no
        /// automaton waiting there needs service.
        /// </summary>
        protected Job FindAutomatonJob(Character character)
        {
            Map map = GnomanEmpire.Instance.Map;
            AutomatonSettings automatonSettings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;

            // The query reads the map through the singleton, which is the same map held in the
            // local variable above.
            var workshops = from workshop in GnomanEmpire.Instance.Fortress.Workshops
                            where workshop.ActiveCrafting && GnomanEmpire.Instance.Map.NavGraph.GetNeighbor(workshop.Position) == character.Position
                            orderby this.GetEntityDistance(workshop) ascending
                            select workshop;

            foreach (Workshop workshop in workshops)
            {
                // Suspended workshops are left in the query and skipped here instead.
                if (workshop.Suspended)
                {
                    continue;
                }

                // Automata are searched for on the workshop's components cell, not on the
                // workshop's own position.
                MapCell cell = map.GetCell(workshop.ComponentsPos());
                foreach (Character worker in cell.Characters)
                {
                    if(worker is Automaton)
                    {
                        Automaton automaton = worker as Automaton;
                        if(automaton.CurrentNeedGoal == workshop)
                        {
                            if (!automaton.Claimed)
                            {
                                // Disassembly is checked before repair. If that job has no path,
                                // it is cleared and repair is still considered for the same
                                // automaton.
                                if(automaton.WaitingToDisassemble())
                                {
                                    DisassembleAutomatonJob disassemble = new DisassembleAutomatonJob(workshop.ComponentsPos(), automaton);
                                    if(disassemble.PathTo(character))
                                    {
                                        return disassemble;
                                    }
                                    disassemble.Clear();
                                }

                                if(automaton.Body.NeedsBandage())
                                {
                                    StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                                    // The search starts at the servicing character's position and
                                    // looks for the race's healing item, made of the material of
                                    // body section 0, at Average quality.
                                    Item repairCandidate = stockManager.FindClosestItem(character.Position,
                                                                                      automaton.RaceDef.HealingItemID,
                                                                                      automaton.Body.BodySections[0].MaterialID,
                                                                                      ItemQuality.Average, false, false,
                                                                                      false);
                                    if(repairCandidate != null)
                                    {
                                        RepairAutomatonJob repair = new RepairAutomatonJob(workshop.ComponentsPos(), automaton);
                                        if(repair.PathTo(character))
                                        {
                                            // The item is added as a required component only after
                                            // the path succeeds, so a cleared job never carries
                                            // it.
                                            repair.RequiredComponents.Add(new JobComponent(repairCandidate.ItemID, repairCandidate.MaterialID));
                                            return repair;
                                        }
                                        repair.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no workshop has an unclaimed automaton that needs a reachable
            // disassembly or a repair with an available item.
            return null;
        }

        /// <summary>
        /// Returns false when there is no squad, no station, or a station that is not a
        /// GuardStation.
        /// </summary>
        public bool FindGuardPost()
        {
            if (mSquad == null || mSquad.Station == null)
            {
                return false;
            }

            GuardStation guardStation = mSquad.Station as GuardStation;

            if (guardStation == null)
            {
                return false;
            }

            DefendOrder defendOrder = guardStation.FindGuardPost();

            if ( defendOrder != null)
            {
                // The path is checked before the current job is canceled, so an unreachable post
                // leaves the existing job in place.
                if (defendOrder.PathTo(this))
                {
                    if (mActiveJob != null)
                    {
                        CancelJob();
                    }
                    AssignJob(defendOrder);
                    mActiveJob.Claim(this);
                    return true;
                }
            }
            return false;
        }

        public bool FindPatrolWaypoint()
        {
            if (mSquad == null || mSquad.Station == null)
            {
                return false;
            }

            PatrolRoute patrolRoute = mSquad.Station as PatrolRoute;

            if (patrolRoute == null)
            {
                return false;
            }

            // The waypoint depends on this character's index within
            // mSquad, so members of one route can be given different
            // waypoints.
            DefendOrder defendOrder = patrolRoute.FindPatrolWaypoint(mSquad.PositionIndex(this));

            if (defendOrder != null)
            {
                if (defendOrder.PathTo(this))
                {
                    if (mActiveJob != null)
                    {
                        CancelJob();
                    }
                    AssignJob(defendOrder);
                    mActiveJob.Claim(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as FindGuardPost, but requires a TrainingStation and assigns a
        /// TrainOrder.
        /// </summary>
        public bool FindTrainingPost()
        {
            if (mSquad == null || mSquad.Station == null)
            {
                return false;
            }

            TrainingStation trainingStation = mSquad.Station as TrainingStation;

            if (trainingStation == null)
            {
                return false;
            }

            TrainOrder trainingPost = trainingStation.FindTrainingPost();

            if (trainingPost != null)
            {
                // As with guard posts, the current job is canceled only after a path to the
                // training post is found.
                if (trainingPost.PathTo(this))
                {
                    if (mActiveJob != null)
                    {
                        CancelJob();
                    }
                    AssignJob(trainingPost);
                    mActiveJob.Claim(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This needs a squad formation rather than a station. A target returned by the squad is
        /// engaged at once through EnterCombat.
        /// </summary>
        public bool FindAttackTarget()
        {
            if (mSquad == null || mSquad.Formation == null)
            {
                return false;
            }

            Character attackTarget = mSquad.FindAttackTarget(this);
            if(attackTarget != null)
            {
                EnterCombat(attackTarget);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only when the removed target is the one held, or when no target is held. Any other
        /// removal leaves combat state untouched.
        /// </summary>
        public void RemovingAttackTarget(Character target)
        {
            if (mCurrentTarget == target || mCurrentTarget == null)
            {
                // Combat ends only if the held target is not a member of
                // mSquad or there is none, so fighting a squad member's
                // target is not broken off here.
                if(mSquad == null || !mSquad.Members.Contains(mCurrentTarget))
                {
                    LeaveCombat();
                }
                // The target and tracking flag are cleared whether or not combat ended above.
                mCurrentTarget = null;
                mTrackEnemy = false;

                // The path is dropped only when it was heading for the position stored in
                // mLastEnemyLocation. The pathfinding cooldown is then reset so a
                // new search does not start at once.
                if(DesiredPosition == mLastEnemyLocation)
                {
                    mPathfinder.ClearPath();
                    mMoveProgress = Pathfinder.PATHFIND_COOLDOWN;
                }
            }
        }

        // -- Drops the components claimed for the current job, unless they are to be kept
        private void MaintainComponents(bool keepComponents)
        {
            // With no active job there are no claimed components, so nothing is dropped.
            if (mActiveJob == null)
            {
                return;
            }

            if (!keepComponents)
            {
                foreach (Item component in mActiveJob.ClaimedComponents)
                {
                    DropItem(component);
                }
                // The list is cleared after each item is dropped, so the job no longer refers to
                // items this character let go.
                mActiveJob.ClearClaimedComponents();
            }
        }

        /// <summary>
        /// mClaimedBy records the character that claimed this one, and Abandon sets it back to
        /// null.
        /// </summary>
        public void Claim(Character owner)
        {
            mClaimedBy = owner;
        }

        public void Abandon()
        {
            mClaimedBy = null;
        }

        // --Called when the gnome cannot locate a component he needs to complete his current task. Cancels the assigned job.
        public void ComponentMissing()
        {
            // No reason is passed, so no notification is raised.
            CancelJob();
        }

        // -- Returns true if the gnome has completed his current job.
        public bool ProgressJob(float dt)
        {
            // The factors multiply. For example, happiness 1.0, exhaustion 0.5, starvation 1.0 and
            // penalty 1.0 give 0.5, so a dt of 0.1 advances the job by 0.05. mActiveJob must be
            // set before this is called.
            float multiplier = mMind.HappinessModifier() * mBody.ExhaustionModifier() * mBody.StarvationModifier() * mBody.JobPenalty();
            return mActiveJob.Progress(this, multiplier * dt);
        }

        // -- Finishes the gnome's current task. Assumes the character has a job assigned.
        public void CompleteJob()
        {
            // The board completes the job first, and MaintainComponents runs while mActiveJob is
            // still set. Only after that is the job cleared.
            GnomanEmpire.Instance.Fortress.JobBoard.CompleteJob(mActiveJob, this);
            MaintainComponents(false);
            AssignJob(null);
        }


        // -- Optionally pass reason to notify user that job was canceled and why
        public void CancelJob(string reason = null)
        {
            // mActiveJob is not cleared in this method. Callers such as TakeJob overwrite it
            // afterwards through AssignJob.
            GnomanEmpire.Instance.Fortress.JobBoard.CancelJob(mActiveJob);
            if (reason != null)
            {
                // The message is the character's name, a space, and then the reason text.
                GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format("{0} {1}", Name(), reason));
            }
        }

        // -- Forgets the current job, clearing the path if it led there.
        public void JobIsCanceling()
        {
            if (mActiveJob == null)
            {
                return;
            }

            // The path is cleared only if it leads to the job's position, its component position
            // or the next component's position. A path to anywhere else is kept.
            if (DesiredPosition == mActiveJob.Position
                || DesiredPosition == mActiveJob.ComponentPosition
                || (mActiveJob.NextComponent() != null && DesiredPosition == mActiveJob.NextComponent().Position)
                )
            {
                mPathfinder.ClearPath();
            }

            // Components are dropped while mActiveJob is still set, and only then is the job
            // forgotten.
            MaintainComponents(false);
            AssignJob(null);
        }

        // -- Kills the job. Not just canceling it.
        public void KillJob()
        {
            if (mActiveJob != null)
            {
                // The job is removed from the board rather than canceled. mActiveJob itself is not
                // reset here.
                GnomanEmpire.Instance.Fortress.JobBoard.RemoveJob(mActiveJob);
            }

            if (mClaimedBy != null)
            {
                mClaimedBy.Abandon();
            }
        }

        // --Find the closest, most charged SuperStructure, piece of furniture, or food item that has type
        public bool FindEntity(ItemEffectType type)
        {
            // The sources are tried in a fixed order: owned bedrooms, usable effects with items,
            // unclaimed bedrooms, usable effects, and then ranked fortress entities. Once a helper
            // returns true, the later sources are not tried.
            if (FindBedForSleeping(type))
            {
                return true;
            }

            if (FindUsableEffectWithItem(type))
            {
                return true;
            }

            if (FindUnclaimedBedForSleeping(type))
            {
                return true;
            }

            if (FindUsableEffect(type))
            {
                return true;
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ItemDef itemDef;
            Item item = null;
            ConstructionDef constructionDef;
            Construction construction = null;
            List<GameEntity> entities = GnomanEmpire.Instance.Fortress.GetEntities(type);

            // A null list from GetEntities means the fortress has nothing registered for this
            // effect.
            if (entities == null)
            {
                return false;
            }

            MapCell input = Cell();
            if (input.NavGraphNode == null)
            {
                // we're at an unconnected point
                return false;
            }
            // Food and Sleep are sorted ascending by biased squared distance times effect amount.
            // For example, distance 100 with amount 2 scores 200, while distance 40 with amount 10
            // scores 400, so the first is tried first. Other effects put the highest amount first
            // and use distance as a tie-break.
            var things = (type == ItemEffectType.Food || type == ItemEffectType.Sleep) ?
                                from thing in entities
                                orderby Map.DistanceSquaredWithBias(Position, thing.Position) * thing.EffectAmount(type) ascending
                                select thing :
                                from thing in entities
                                orderby thing.EffectAmount(type) descending, Map.DistanceSquaredWithBias(Position, thing.Position) ascending
                                select thing;

            foreach (GameEntity thing in things)
            {
                item = thing as Item;
                if (item != null)
                {
                    itemDef = gameDefs.ItemDef(item.ItemID);
                    if (!itemDef.HasEffect(type))
                    {
                        continue;
                    }

                    MapCell cell = item.Cell();
                    // An item is used only if its cell has a nav node in the same nav graph as the
                    // character. An item on a cell without a node is skipped.
                    if (cell.NavGraphNode != null && cell.NavGraphNode.NavGraphID == input.NavGraphNode.NavGraphID)
                    {
                        if (TryToUseItem(item))
                        {
                            return true;
                        }
                    }
                    // A failed item goes straight to the next entity without the construction
                    // checks.
                    continue;
                }

                construction = thing as Construction;
                if (construction != null)
                {
                    constructionDef = gameDefs.ConstructionDef(construction.ConstructionID);
                    if (!constructionDef.HasEffect(type))
                    {
                        continue;
                    }

                    // A construction whose effect amount is zero or negative is skipped even
                    // though its definition has the effect.
                    if (construction.EffectAmount(type) <= 0)
                    {
                        continue;
                    }

                    MapCell cell = construction.Cell();
                    // Unlike items, a construction whose cell has no nav node is not skipped by
                    // this check.
                    if (cell.NavGraphNode != null && cell.NavGraphNode.NavGraphID != input.NavGraphNode.NavGraphID)
                    {
                        continue;
                    }

                    // Only bathing adds an explicit reach test before use.
                    if (type == ItemEffectType.Bathe && !CanReach(construction.Position, false))
                    {
                        continue;
                    }

                    if (UseConstruction(construction, type))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Squared distance is scaled by (1 + w²), where w is NutritionWeight divided by
        /// stackCharge. A term that shrinks as stackCharge grows is then added. For example,
        /// distance 10, NutritionWeight 2 and stackCharge 4 give w = 0.5, so the result is 12.5
        /// plus the radius times the cell size divided by 4. A stackCharge of zero yields infinite
        /// terms, because float division does not throw.
        /// </summary>
        private float FoodValueOfNutrientsAndStack(Microsoft.Xna.Framework.Vector3 entPosition, Microsoft.Xna.Framework.Vector3 position, float stackCharge)
        {
            float nutritionWeight = GnomanEmpire.Instance.Settings.NutritionWeight / stackCharge;
            float dist = Map.DistanceSquaredWithBias(entPosition, position);
            float calcDist = dist + dist * nutritionWeight * nutritionWeight + ((int)Constants.CHARACTER_SEARCH_RADIUS * Constants.CELL_SIZE) / stackCharge;   // bonus to the weight for larger food stacks
            return calcDist;
        }

        public bool FindRandomChairInGreatHall()
        {
            CommunityRoom greatHall = GnomanEmpire.Instance.Fortress.RoomManager.GreatHall;

            if (greatHall == null)
            {
                return false;
            }

            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef;

            // The furniture is copied so that chairs can be removed at random without changing the
            // room's own collection.
            List<Construction> chairs = new List<Construction>();
            foreach (Construction construction in greatHall.Furniture)
            {
                chairs.Add(construction);
            }

            while (chairs.Count > 0)
            {
                // Next(count) gives an index from 0 to count - 1, so each chair is tried once in
                // random order until one can be used.
                int index = GnomanEmpire.Instance.Rand.Next(chairs.Count);
                Construction chair = chairs[index];
                chairs.RemoveAt(index);

                constructionDef = gameDefs.ConstructionDef(chair.ConstructionID);
                // Furniture without the Sit effect is discarded without any use attempt.
                if (constructionDef.HasEffect(ItemEffectType.Sit))
                {
                    if (UseConstruction(chair, ItemEffectType.Sit))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if any reachable matching bed exists, even when every UseConstruction call
        /// fails. In that case FindEntity stops without trying its other sources.
        /// </summary>
        private bool FindBedForSleeping(ItemEffectType type)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef;

            bool foundPath = false;
            foreach (PersonalQuarters personalRoom in mBedrooms)
            {
                foreach (Construction construction in personalRoom.Furniture)
                {
                    constructionDef = gameDefs.ConstructionDef(construction.ConstructionID);
                    if (constructionDef.HasEffect(type))
                    {
                        // The reach check applies only to Sleep. For other effect types, every
                        // matching furniture piece counts as found.
                        if (type == ItemEffectType.Sleep && !CanReach(construction.Position, false))
                        {
                            continue;
                        }
                        foundPath = true;
                        if (UseConstruction(construction, type))
                        {
                            return true;
                        }
                    }
                }
            }
            return foundPath;
        }

        private bool FindUnclaimedBedForSleeping(ItemEffectType type)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef;

            List<PersonalQuarters> unclaimedPersonalRooms = GnomanEmpire.Instance.Fortress.RoomManager.UnclaimedBedrooms;
            foreach (PersonalQuarters personalRoom in unclaimedPersonalRooms)
            {
                // The room is checked for an owner again even though it comes from the unclaimed
                // list, so an owned room there is skipped.
                if (!personalRoom.Owned)
                {
                    foreach(Construction construction in personalRoom.Furniture)
                    {
                        constructionDef = gameDefs.ConstructionDef(construction.ConstructionID);
                        if (constructionDef.HasEffect(type))
                        {
                            if (type == ItemEffectType.Sleep && !CanReach(construction.Position, false))
                            {
                                continue;
                            }
                            if (UseConstruction(construction, type))
                            {
                                // Ownership is given only after the bed is in use, so a failed
                                // attempt leaves the room unowned.
                                personalRoom.SetOwner(this);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
