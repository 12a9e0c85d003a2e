/*
 * Decides how a character seeks hospital care. The first node succeeds when the character's
 * current need goal is already a healing construction inside a hospital, and it cancels any job
 * the character holds. Otherwise the second node asks the character to find a hospital bed. Both
 * nodes are added in order to a selector, so the bed search runs after the check fails.
 */
using Game.BehaviorTree;
using GameLibrary;

namespace Game.Behaviors
{
    public sealed class LookForHospitalBed : Selector<Character>
    {
        public LookForHospitalBed()
        {
            this.AddNode(new Condition<Character>((c, dt) =>
            {
                if (c.CurrentNeedGoal == null)
                {
                    return TaskResult.Failure;
                }

                Hospital hospital = c.CurrentNeedGoal.Cell().Designation as Hospital;

                if (hospital == null)
                {
                    return TaskResult.Failure;
                }

                // Only constructions are checked further; any other goal in a hospital cell fails
                // here and falls through to the bed search.
                Construction construction = c.CurrentNeedGoal as Construction;

                if (construction != null)
                {
                    ConstructionDef def = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);

                    if (def.HasEffect(ItemEffectType.Heal))
                    {
                        // The threshold is strict: a heal amount of exactly 1 fails, while 1.5
                        // passes.
                        if (construction.EffectAmount(ItemEffectType.Heal) > 1f)
                        {
                            if (c.Job != null)
                            {
                                c.CancelJob();
                            }

                            return TaskResult.Success;
                        }
                    }
                }  

                return TaskResult.Failure;
            }));
            this.AddNode(new Action<Character>((c, dt) => 
            {
                if (c.FindHospitalBed())
                {
                    return TaskResult.Success;
                }

                return TaskResult.Failure;
            }));
        }
    }
}
