/*
 * Wraps a floor-cleaning job around an optional stocking job that has to be done first. While a
 * child job is set, position, wheelbarrow, claiming, progress, components and completion all pass
 * to it, and the reach and site checks follow it through the Position override. Completing the
 * child drops it, cancels this job's own state and posts the job on the job board again, so the
 * cleaning runs on a later pass. Saving writes the child's type tag and data after the base data,
 * and loading reads them back in that order.
 */
#region Using Statements
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
#endregion

namespace Game
{
    public sealed class ClearTileJob : Job
    {
        /// <summary>
        /// Stocking job to finish before the tile is cleaned; null once it is completed, cancelled
        /// or cleared, after which the job works at its own position.
        /// </summary>
        private Job mChildJob;

        public ClearTileJob(Vector3 position)
            : base(JobType.CleanFloor, position, false, 1f, 0)
        {
        }

        public ClearTileJob(BinaryReader reader)
            : base(reader)
        {
            // Tag written by Serialize after the base data; 0 means no child, and any tag other
            // than the three stocking types leaves the child null.
            JobType type = (JobType)reader.ReadUInt32();
            switch (type)
            {
                case JobType.StockItem:
                    mChildJob = new StockItemJob(reader);
                    break;
                case JobType.StockMultiple:
                    mChildJob = new StockMultiple(reader);
                    break;
                case JobType.StockResourcePile:
                    mChildJob = new StockResourcePileJob(reader);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// CanReach, PathTo and AtSite below all read this property, so characters are sent to the
        /// child's site until the child is gone.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                if (mChildJob != null)
                {
                    return mChildJob.Position;
                }
                return base.Position;
            }
        }

        public override Vector3 ComponentPosition
        {
            get
            {
                return NextComponentPosition();
            }
        }

        public override StorageContainer Wheelbarrow
        {
            get
            {
                if (mChildJob != null)
                {
                    return mChildJob.Wheelbarrow;
                }
                return base.Wheelbarrow;
            }
        }

        public Job ChildJob
        {
            get
            {
                return mChildJob;
            }
            set
            {
                // Clearing the old child first means a child replaced here goes through the same
                // Clear as one removed by this job's own Clear.
                if (mChildJob != null)
                {
                    mChildJob.Clear();
                }
                mChildJob = value;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            if (mChildJob != null)
            {
                writer.Write((uint)mChildJob.Type);
                mChildJob.Serialize(writer);
            }
            else
            {
                // The zero tag is what the loading constructor reads as no child.
                writer.Write((uint)0);
            }
        }

        public override void Claim(Character character)
        {
            if (mChildJob != null)
            {
                mChildJob.Claim(character);
            }
            base.Claim(character);
        }

        public override bool Progress(Character character, float dt)
        {
            if (mChildJob != null)
            {
                // While a child exists only its progress counts; base progress, the cleaning
                // itself, starts once the child is gone.
                return mChildJob.Progress(character, dt);
            }
            return base.Progress(character, dt);
        }

        public override void Complete(Character character)
        {
            if (mChildJob != null)
            {
                mChildJob.Complete(character);
                mChildJob.ClearClaimedComponents();
                // The child is dropped before Cancel runs, so Cancel does not also cancel the job
                // that has just completed and only reaches base.Cancel before the job is reposted.
                mChildJob = null;
                Cancel();
                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(this);
                return;
            }
            base.Complete(character);
        }

        public override void Cancel()
        {
            if (mChildJob != null)
            {
                mChildJob.Cancel();
                mChildJob = null;
            }
            base.Cancel();
        }

        public override void Clear()
        {
            if (mChildJob != null)
            {
                mChildJob.Clear();
                mChildJob = null;
            }
            base.Clear();
        }

        public override Item NextComponent()
        {
            if (mChildJob != null)
            {
                return mChildJob.NextComponent();
            }
            return base.NextComponent();
        }

        private Vector3 NextComponentPosition()
        {
            if (mChildJob != null)
            {
                return mChildJob.ComponentPosition;
            }
            return base.ComponentPosition;
        }

        public override Item NextComponentToDrop()
        {
            if (mChildJob != null)
            {
                return mChildJob.NextComponentToDrop();
            }
            // Without a child the cleaning needs no components, so nothing is dropped and
            // AreComponentsGathered below reports true.
            return null;
        }

        public override bool AreComponentsGathered()
        {
            if (mChildJob != null)
            {
                return mChildJob.AreComponentsGathered();
            }
            return true;
        }

        public override bool CanReach(Character character)
        {
            return character.CanReach(Position, mAdjacent);
        }

        public override bool PathTo(Character character)
        {
            return character.PathTo(Position, mAdjacent);
        }

        public override bool AtSite(Vector3 position)
        {
            // With mAdjacent set, standing next to the target tile counts as being at the site;
            // otherwise the character must stand on it.
            if (mAdjacent)
            {
                return Pathfinder.IsAdjacent(position, Position);
            }
            return position == Position;
        }
    }
}
