/*
 * Holds extra per-job data behind a save hook; the training variant keeps a training grounds and
 * saves only its entity ID, resolving it through the entity manager on load.
 */
using System.IO;

using GameLibrary;

namespace Game
{
    /// <summary>
    /// This class contains additional data to jobs.
    /// </summary>
    public class JobData
    {
        public JobData()
        {

        }

        /// <summary>
        /// The base writes nothing; subclasses append their fields here, and their reader
        /// constructor must read them in the same order.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {

        }
    }

    /// <summary>
    /// This contains the training grounds to train at.
    /// </summary>
    public sealed class TrainJobData : JobData
    {
        private TrainingGrounds trainingGrounds = null;

        public TrainJobData(TrainingGrounds trainingGrounds)
        {
            this.trainingGrounds = trainingGrounds;
        }

        public TrainJobData(BinaryReader reader)
        {
            var entityManager = GnomanEmpire.Instance.EntityManager;
            // Reads the ID written by Serialize; if the entity is not a TrainingGrounds, the cast
            // leaves the field null.
            trainingGrounds = entityManager.Entity(reader.ReadUInt32()) as TrainingGrounds;
        }

        public TrainingGrounds TrainingGrounds
        {
            get { return trainingGrounds; }
        }

        public override void Serialize(BinaryWriter writer)
        {
            // A missing training grounds is saved as ID 0.
            writer.Write(trainingGrounds == null ? 0u : trainingGrounds.ID);
        }
    }
}
