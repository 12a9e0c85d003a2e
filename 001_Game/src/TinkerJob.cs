using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Research at a tinker bench. The work done goes to the kingdom's blueprint research; each
    /// level gained announces its new blueprints.
    /// </summary>
    public sealed class TinkerJob : Job
    {
        public TinkerJob(Vector3 position, TinkerJobData data)
            : base(JobType.Tinker, position, false, 1f, 0, data, true)
        {
        }

        public TinkerJob(BinaryReader reader)
            : base(reader)
        {
            mData = new TinkerJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        /// <summary>
        /// The research gained is the work of this tick before it is divided by the difficulty.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            float before = mProgression;
            bool done = base.Progress(character, dt);
            BlueprintManager blueprints = GnomanEmpire.Instance.Fortress.BlueprintManager;
            if (blueprints.Tinker((mProgression - before) * mDifficulty))
                blueprints.AnnounceNewBlueprints(character.Name());
            return done;
        }

        public override void Complete(Character character)
        {
            base.Complete(character);
            TinkerBench bench = GnomanEmpire.Instance.EntityManager.Entity((Data as TinkerJobData).WorkshopID) as TinkerBench;
            if (bench != null)
                bench.JobComplete(this);
            IncreaseSkills(character);
        }
    }
}
