/*
 * Turns a completed trough job into a Trough entity. On completion, the claimed components leave
 * the map and the fortress stock and go into a new Trough at the job position, with the
 * construction ID and orientation from the job data. Saving writes the base job fields and then
 * the job data, and the reader constructor reads them in that order.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Builds a trough of the construction in the job data from the gathered components.
    /// </summary>
    public sealed class BuildTroughJob : Job
    {
        public BuildTroughJob(Vector3 position, BuildConstructionJobData data)
            : base(JobType.BuildTrough, position, false, 1f, 0, data, true)
        {
        }

        public BuildTroughJob(BinaryReader reader)
            : base(reader)
        {
            mData = new BuildConstructionJobData(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            // A wall, a missing floor or ungathered components end the job without a trough or
            // skill gain, though base.Complete has already run.
            if (cell.HasWall() || !cell.HasFloor() || !AreComponentsGathered())
                return;

            Fortress fortress = GnomanEmpire.Instance.Fortress;
            foreach (Item component in ClaimedComponents)
            {
                component.Cell().RemoveObject(component);
                fortress.RemoveItem(component);
            }
            // The trough gets its own list of the items just removed from the map and fortress.
            List<Item> components = new List<Item>(ClaimedComponents);
            Trough trough = new Trough(Position, (Data as BuildConstructionJobData).ConstructionID, components);
            trough.Orientation = (Data as BuildConstructionJobData).Orientation;
            GnomanEmpire.Instance.EntityManager.SpawnEntity(trough);
            IncreaseSkills(character);
        }
    }
}
