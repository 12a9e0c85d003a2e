/*
 * Holds the Character methods that look for work. Each method returns true only after it has
 * assigned a job to this character and claimed it, and false otherwise. The gather, construction,
 * outdoor and automaton searches first narrow a fixed list of job types through GetAllowedJobTypes
 * and the mind's per-type permissions. The gather and construction searches then test job-board
 * entries nearest first and claim the first one that passes every check. The other searches ask a
 * fortress manager for a job, then call AssignJob and claim the job through the Job property.
 * CheckForWork skips its stock search while mLastSeek is above the minimum delay, and after a
 * failed search it sets a new randomized delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;

namespace Game
{
    public partial class Character : GameEntity
    {
        #region Methods (11) 

        /// <summary>
        /// Gathers forage, mine and dig-hole jobs the mind permits, adds grouped mining jobs, and
        /// tries them from nearest to farthest. It returns false at once when no type is allowed,
        /// and also when no candidate passes every check.
        /// </summary>
        bool SeekGather()
        {
            // An empty result means the character may do none of these types, so the board is
            // never scanned.
            var allowedTypes = GetAllowedJobTypes(new JobType[]
            {
                JobType.Forage,
                JobType.Mine,
                JobType.DigHole,
            });

            if (allowedTypes.Count == 0)
                return false;

            // Suspended jobs are not filtered out here. The suspension test inside the loop
            // rejects them later.
            var activeFoodSources = from fs in GnomanEmpire.Instance.Fortress.JobBoard.Jobs
                where allowedTypes.Contains(fs.Type) && this.mMind.AllowedToPerformJobType(fs.Type)
                select fs;

            // Grouped mining jobs skip the type filter above and rely on the per-job checks. The
            // order uses straight-line distance, not path length: a job 3 tiles away is tried
            // before one 10 tiles away, even if walking to it takes longer.
            var availableJobs = activeFoodSources
                                .Concat(GnomanEmpire.Instance.Fortress.JobBoard.GetGroupedMiningJobs(this))
                                .OrderBy(fs => (fs.Position - this.Position).Length());

            foreach (var job in availableJobs)
            {
                // The checks are nested so PathTo runs only for a job that already passed
                // permission, suspension, tool, reach and component tests.
                if (this.mMind.AllowedToPerformJob(job))
                {
                    // A required tool counts as available if the character carries it, or if the
                    // stock manager reports one reachable from this position on any level
                    // (Map.ANY).
                    if (!job.IsSuspended() &&
                        (!job.ToolRequired() ||
                         this.mBody.HasItem(job.ToolID) ||
                         GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(this.Position, job.ToolID, Map.ANY)))
                    {
                        if (job.CanReach(this))
                        {
                            if (job.AllComponentsExist(this))
                            {
                                if (job.PathTo(this))
                                {
                                    // When ClaimJob returns false, the loop moves on to the next
                                    // nearest job instead of giving up.
                                    if (GnomanEmpire.Instance.Fortress.JobBoard.ClaimJob(job, this))
                                    {
                                        AssignJob(job);
                                        MaintainComponents(false);
                                        return true;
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
        /// Looks for tree felling and live-animal butchering through FindJob, limited to the types
        /// this character is allowed. Returns false without searching when neither type is allowed.
        /// </summary>
        bool SeekOutdoorWork()
        {
            var allowedTypes = GetAllowedJobTypes(new JobType[]
            {
                JobType.FellTree,
                JobType.ButcherLiveAnimal
            });

            if (allowedTypes.Count == 0)
                return false;

            return FindJob(j => allowedTypes.Contains(j.Type));
        }

        /// <summary>
        /// Follows the same nearest-first flow as SeekGather, but over building job types plus
        /// grouped build jobs.
        /// </summary>
        bool SeekConstruction()
        {
            var allowedTypes = GetAllowedJobTypes(new JobType[]
            {
                JobType.BuildConstruction,
                JobType.BuildWall,
                JobType.BuildWorkshop,
                JobType.BuildFloor,
                JobType.BuildDoor,
                JobType.BuildStairsUp,
                JobType.BuildRampUp,
                JobType.BuildMechanism,
                JobType.BuildContainer,
                JobType.BuildFurniture,
            });

            if (allowedTypes.Count == 0)
                return false;

            // Suspended jobs are left out here. Grouped build jobs are concatenated without that
            // filter.
            var activeMiningJobs = GnomanEmpire.Instance.Fortress.JobBoard.Jobs.Where(
                j => (!j.IsSuspended() && allowedTypes.Contains(j.Type)));


            var availableJobs = activeMiningJobs
                                        .Concat(GnomanEmpire.Instance.Fortress.JobBoard.GetGroupedBuildJobs(this))
                                        .OrderBy(fs => (fs.Position - this.Position).Length());

            foreach (var job in availableJobs)
            {
                if (this.mMind.AllowedToPerformJob(job))
                {
                    // Repeating the suspension test here matters because grouped build jobs bypass
                    // the filter above.
                    if (!job.IsSuspended() &&
                        (!job.ToolRequired() ||
                         this.mBody.HasItem(job.ToolID) ||
                         GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(this.Position, job.ToolID, Map.ANY)))
                    {

                        if (job.CanReach(this))
                        {
                            if (job.AllComponentsExist(this))
                            {
                                if (job.PathTo(this))
                                {
                                    if (GnomanEmpire.Instance.Fortress.JobBoard.ClaimJob(job, this))
                                    {
                                        AssignJob(job);
                                        MaintainComponents(false);
                                        return true;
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
        /// Tries stocking through FindAutomatonJob first, but only when either stock job type is
        /// permitted. If that returns null, the method falls through to the maintenance and
        /// mechanism types through FindJob.
        /// </summary>
        bool SeekAutomatonMentalJob()
        {
            if (this.mMind.AllowedToPerformJobType(JobType.StockItem) || this.mMind.AllowedToPerformJobType(JobType.StockMultiple))
            {
                var job = FindAutomatonJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    // The claim goes through the Job property after AssignJob, so the assignment
                    // must come first.
                    Job.Claim(this);
                    return true;
                }
            }

            var allowedTypes = GetAllowedJobTypes(new JobType[]
            {
                JobType.Deconstruct,
                JobType.RepairAutomaton,
                JobType.RefuelAutomaton,
                JobType.Refuel,
                JobType.DisassembleAutomaton,
                JobType.TurnCrank,
                JobType.ToggleEngine,
                JobType.FlipLever,
                JobType.ReversePressurePlate,
                JobType.ResetTrap,
                JobType.CreatePatrolRoute
            });

            if (allowedTypes.Count == 0)
                return false;

            return FindJob(j => allowedTypes.Contains(j.Type));
        }

        /// <summary>
        /// Checks heal, feed, install-limb and remove-limb jobs in that fixed order, each only if
        /// the mind permits that type. If both a heal job and a feed job exist, the heal job is
        /// taken.
        /// </summary>
        bool SeekHealing()
        {

            if (this.mMind.AllowedToPerformJobType(JobType.HealPatientJob))
            {
                var job = GnomanEmpire.Instance.Fortress.RoomManager.FindHealPatientJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            if (this.mMind.AllowedToPerformJobType(JobType.FeedPatientJob))
            {
                var job = GnomanEmpire.Instance.Fortress.RoomManager.FindFeedPatientJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            if (this.mMind.AllowedToPerformJobType(JobType.InstallLimb))
            {
                var job = GnomanEmpire.Instance.Fortress.RoomManager.FindInstallLimbJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            if (this.mMind.AllowedToPerformJobType(JobType.RemoveLimb))
            {
                var job = GnomanEmpire.Instance.Fortress.RoomManager.FindRemoveLimbJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Makes no permission check of its own. Any job the fortress returns is assigned and
        /// claimed.
        /// </summary>
        bool SeekWorkshop()
        {
            var job = GnomanEmpire.Instance.Fortress.FindWorkshopJob(this);

            if (job != null)
            {
                AssignJob(job);
                Job.Claim(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes whatever job the farm manager finds for this character. Returns false on null.
        /// </summary>
        bool SeekFarm()
        {
            var farmManager = GnomanEmpire.Instance.Fortress.FarmManager;
            var job = farmManager.FindJob(this);

            if (job != null)
            {
                AssignJob(job);
                Job.Claim(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes whatever job the grove manager finds for this character. Returns false on null.
        /// </summary>
        bool SeekGrove()
        {
            var job = GnomanEmpire.Instance.Fortress.GroveManager.FindGroveJob(this);

            if (job != null)
            {
                AssignJob(job);
                Job.Claim(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries pasturing, trough filling and farmable-animal jobs in that order. Each is searched
        /// only when its type is permitted.
        /// </summary>
        bool SeekFarmAnimal()
        {
            var pastureManager = GnomanEmpire.Instance.Fortress.PastureManager;

            if (mMind.AllowedToPerformJobType(JobType.PastureAnimal))
            {
                var job = pastureManager.FindPastureAnimalJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            if (mMind.AllowedToPerformJobType(JobType.FillTrough))
            {
                var job = pastureManager.FindFillTroughJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            if (mMind.AllowedToPerformJobType(JobType.FarmAnimal))
            {
                var job = pastureManager.FindFarmableAnimalJob(this);

                if (job != null)
                {
                    AssignJob(job);
                    Job.Claim(this);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the tinker benches in list order, not by distance. A bench qualifies if it has no
        /// assigned worker or if its worker is this character.
        /// </summary>
        bool SeekTinkering()
        {
            if (mMind.AllowedToPerformJobType(JobType.Tinker))
            {
                List<TinkerBench> Benches = GnomanEmpire.Instance.Fortress.BlueprintManager.TinkerBenches;

                foreach (TinkerBench bench in Benches)
                {
                    if (!bench.HasAssignedWorker || bench.Worker == this)
                    {
                        // A job that is not a TinkerJob becomes null through the as cast and is
                        // skipped, as are jobs already claimed.
                        TinkerJob job = bench.GetJob(this) as TinkerJob;

                        if (job != null && !job.Claimed)
                        {
                            // A bench whose job has no path is passed over, and the next bench is
                            // tried.
                            if (job.PathTo(this))
                            {
                                AssignJob(job);
                                Job.Claim(this);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the stock search that FindStockJob provides. On failure it restarts the wait that
        /// keeps the next search from running straight away.
        /// </summary>
        bool CheckForWork()
        {
            // While the delay set by the last search that found nothing runs (mLastSeek counts
            // down each update), no search is made and nothing is found.
            if (this.mLastSeek > MindConstants.MinSeekWorkDelay)
                return false;

            // Any one of four permissions opens the stock search, including crafting, floor
            // cleaning and animal farming, not only stocking.
            if (mMind.AllowedToPerformJobType(JobType.StockItem) || mMind.AllowedToPerformJobType(JobType.CraftItem) || mMind.AllowedToPerformJobType(JobType.CleanFloor) || mMind.AllowedToPerformJobType(JobType.FarmAnimal))
            {
                var currentMap = GnomanEmpire.Instance.Map;
                var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

                var job = stockManager.FindStockJob(this);

                if (job != null)
                {
                    AssignJob(job);

                    // The claim is skipped when the job already names this character as its
                    // claimant.
                    if (this.Job.ClaimedBy != this)
                        this.Job.Claim(this);

                    return true;
                }
            }

            // The new delay is BaseDelay plus a random fraction of Jitter, so it lies in
            // [BaseDelay, BaseDelay + Jitter). For example, a base of 2 and a jitter of 1 give a
            // delay from 2 up to, but not including, 3. Characters therefore resume searching at
            // different times.
            mLastSeek = (float)mRand.NextDouble() * MindConstants.SeekWorkJitter + MindConstants.SeekWorkBaseDelay;
            return false;
        }

        #endregion Methods 
    }
}
