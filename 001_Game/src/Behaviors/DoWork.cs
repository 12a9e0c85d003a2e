/*
 * Builds the behavior tree that picks a character's work. The root DoWork tries three branches in
 * order: a lockdown branch, item equipping, and taking and performing a job. During a fortress
 * lockdown, a character that is not sounding an alarm drops its job, calls FindJob, and then idles
 * at the great hall or wanders. Otherwise TakeJob keeps or finds a job. PerformJob then checks
 * that the job is still valid, gathers what it needs, walks to the site, advances the job each
 * update and completes it.
 */
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors {
    public sealed class DoWork : Selector<Character> {
        public DoWork() {
            AddNode(new ObserveLockdown());
            AddNode(new EquipItems());
            AddNode(new TakeAndPerformJob());
        }
    }
    public sealed class ObserveLockdown : Sequence<Character> {
        public ObserveLockdown() {
            // Only a locked-down fortress goes on into the lockdown branch; otherwise the
            // selector falls through to normal work.
            AddNode(new Condition<Character>((c, t) => {
                if (GnomanEmpire.Instance.Fortress.LockDown) {
                    return TaskResult.Success;
                }
                return TaskResult.Failure;
            }));
            // A character whose job is a SoundAlarm fails here, so it is kept out of the lockdown
            // branch.
            AddNode(new Condition<Character>((c, t) => {
                if (c.Job == null || c.Job is SoundAlarm == false) {
                    return TaskResult.Success;
                }
                return TaskResult.Failure;
            }));
            AddNode(new Action<Character>((c, t) => {
                if (c.Job != null) {
                    c.CancelJob();
                }
                return TaskResult.Success;
            }));
            // If FindJob finds nothing, the whole sequence fails and HandleLockdown is not
            // reached.
            AddNode(new Action<Character>((c, t) => {
                if (c.FindJob()) {
                    return TaskResult.Success;
                }
                return TaskResult.Failure;
            }));
            AddNode(new HandleLockdown());
        }
    }
    public sealed class HandleLockdown : Selector<Character> {
        public HandleLockdown() {
            AddNode(new IdleAtGreatHall());
            AddNode(new WanderInGeneral());
        }
    }
    public sealed class TakeAndPerformJob : Sequence<Character> {
        public TakeAndPerformJob() {
            AddNode(new TakeJob());
            AddNode(new PerformJob());
            AddNode(new TakeJob());
        }
    }
    public sealed class TakeJob : Selector<Character> {
        public TakeJob() {
            // A character that already has a job succeeds here, so FindJob is tried only when Job
            // is null.
            AddNode(new Condition<Character>((c, t) => {
                if (c.Job == null) {
                    return TaskResult.Failure;
                }
                return TaskResult.Success;
            }));
            AddNode(new Action<Character>((c, t) => {
                if (c.FindJob()) {
                    return TaskResult.Success;
                }
                return TaskResult.Failure;
            }));
        }
    }
    public sealed class PerformJob : Sequence<Character> {
        public PerformJob() {
            // These checks read Job without a null check, so they rely on TakeJob having succeeded
            // before PerformJob runs.
            AddNode(new Condition<Character>((c, t) => {
                if (c.Job.IsSuspended()) {
                    c.CancelJob();
                    return TaskResult.Failure;
                }
                return TaskResult.Success;
            }));
            AddNode(new Condition<Character>((c, t) => {
                if (c.Mind.IsSkillAllowed(c.Job.SkillUsed) == false) {
                    c.CancelJob();
                    return TaskResult.Failure;
                }
                else if (c.Job.Type == JobType.SoundAlarm) {
                    var alarmJob = (c.Job as SoundAlarm);
                    // An alarm job whose AlarmStatus already equals the fortress LockDown flag is
                    // killed and the sequence fails. For example, AlarmStatus true while LockDown
                    // is true ends the job instead of performing it.
                    if (alarmJob.AlarmStatus == GnomanEmpire.Instance.Fortress.LockDown) {
                        c.KillJob();
                        return TaskResult.Failure;
                    }
                }
                return TaskResult.Success;
            }));
            AddNode(new Condition<Character>((c, t) => {
                // A need goal that is not an Item passes. An Item goal passes only when the job
                // requires a tool and its ToolID equals that item's ItemID; otherwise the job is
                // cancelled.
                if (c.CurrentNeedGoal is Item == false) {
                    return TaskResult.Success;
                }
                var tool = (c.CurrentNeedGoal as Item);
                if (c.Job.ToolRequired() == false || c.Job.ToolID != tool.ItemID) {
                    c.CancelJob();
                    return TaskResult.Failure;
                }
                return TaskResult.Success;
            }));
            AddNode(new GatherTools());
            AddNode(new GatherComponents());
            AddNode(new GatherCharacter());
            AddNode(new PathToJobSite());
            // Until the job is done, the work goes on here next update.
            AddNode(new Action<Character>((c, t) => {
                if (c.ProgressJob(t)) {
                    return TaskResult.Success;
                }
                return TaskResult.Running;
            }));
            AddNode(new Action<Character>((c, t) => {
                // This is reached only after ProgressJob has returned true.
                c.CompleteJob();
                return TaskResult.Success;
            }));
        }
    }
    public sealed class PathToJobSite : Selector<Character> {
        public PathToJobSite() {
            AddNode(new Condition<Character>((c, t) => {
                // While a path is in progress it is kept (the walk goes on) only if it leads to
                // the job position; a stale path forces a new PathTo.
                if (c.Pathfinder.Pathing) {
                    if (c.Job.Position == c.DesiredPosition) {
                        return TaskResult.Running;
                    }
                }else if (c.AtEndPosition()) {
                    if (c.Job.Position == c.DesiredPosition) {
                        if (c.AtJobSite()) {
                            return TaskResult.Success;
                        }
                    }
                }
                return TaskResult.Failure;
            }));
            AddNode(new Action<Character>((c, t) => {
                // A started path returns Running, so the walk is checked again on the next update.
                // If no path is found, the job is cancelled with a reason.
                if (c.Job.PathTo(c)) {
                    return TaskResult.Running;
                }
                c.CancelJob("Cannot find job site");
                return TaskResult.Failure;
            }));
        }
    }
}
