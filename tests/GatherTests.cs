using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Behaviors;
using Game.BehaviorTree;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What a gnome gathers before it walks to its job site (PerformJob's GatherComponents and
    /// GatherCharacter), on PathfinderTests' map with GnomeWorkTests' gnome and fortress. Items read a
    /// pool when made, so a part and a wheelbarrow are shells holding an ID and a position; a part
    /// claimed from the stock reaches the pool (Item.Claimed), so it is put in the job's claimed list.
    /// </summary>
    [Collection("Game")]
    public class GatherTests
    {
        static T Entity<T>(uint id, Vector3 position) where T : GameEntity
        {
            var entity = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            typeof(GameEntity).GetField("m_id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(entity, id);
            entity.Position = position;
            return entity;
        }

        /// <summary>
        /// While a part is missing the gnome walks to it rather than to the site; once the job has a
        /// wheelbarrow the walk to the part is replaced by one to the wheelbarrow, which goes on.
        /// </summary>
        [Fact]
        public void AGnomeFetchesAMissingPartOrItsWheelbarrowBeforeWalkingToTheSite()
        {
            Fortress fortress = GnomeWorkTests.MakeFortress();
            var wall = new BuildWallJob(new Vector3(2, 3, 1), null);
            fortress.JobBoard.AddJob(wall);
            Character builder = GnomeWorkTests.Gnome();
            Assert.True(builder.FindJob());
            Item part = Entity<Item>(2500, new Vector3(1, 5, 1));
            wall.ClaimedComponents.Add(part);
            var work = new PerformJob();

            Assert.Equal(TaskResult.Running, work.Execute(builder, 0.1f));
            Assert.Equal(part.Position, builder.DesiredPosition);

            StorageContainer wheelbarrow = Entity<StorageContainer>(2501, new Vector3(5, 5, 1));
            GnomeWorkTests.Set(wall, "mWheelbarrow", wheelbarrow);
            Assert.Equal(TaskResult.Running, work.Execute(builder, 0.1f));
            Assert.Equal(wheelbarrow.Position, builder.DesiredPosition);
            builder.Position = builder.Pathfinder.NextPos();
            builder.Pathfinder.StepPath();
            Assert.Equal(TaskResult.Running, work.Execute(builder, 0.1f));
            Assert.Equal(wheelbarrow.Position, builder.DesiredPosition);
        }

        /// <summary>
        /// A gnome holding a job that leads an animal to a pasture walks to the animal.
        /// </summary>
        [Fact]
        public void AGnomeWithAPastureJobGoesToItsAnimal()
        {
            GnomeWorkTests.MakeFortress();
            Character gnome = GnomeWorkTests.Gnome(), animal = GnomeWorkTests.Gnome();
            animal.Position = new Vector3(2, 5, 1);
            var job = new PastureAnimalJob(new Vector3(5, 5, 1), animal, 1f, 0);
            // As Character.SeekFarmAnimal gives it (PastureManager.FindPastureAnimalJob reads a pool).
            typeof(Character).GetMethod("AssignJob", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gnome, new object[] { job });
            job.Claim(gnome);

            Assert.Equal(TaskResult.Running, new PerformJob().Execute(gnome, 0.1f));
            Assert.Equal(animal.Position, gnome.DesiredPosition);
        }
    }
}
