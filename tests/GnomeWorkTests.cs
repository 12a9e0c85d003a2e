using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.Behaviors;
using Game.BehaviorTree;
using Game.Common;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Gnome work as a profession orders it. Character.FindJob tries the profession's job groups in
    /// order, with one finder for each JobGroup. A gnome itself cannot be built here: its Body builds
    /// its main BodySection, which reads A.ConstantPool at BodySection.cs:61. A fortress cannot be
    /// built either: a new one stops in Military's default uniform (EquipmentSlot.cs:26, A.StringPool),
    /// and a loaded one stops in PastureManager (PastureManager.cs:21, A.ConstantPool). So the finders
    /// and behaviour trees that take a job stop there at run time. Below, a gnome, its body, the
    /// fortress and a squad are made with RuntimeHelpers.GetUninitializedObject and only the fields
    /// the finders and trees read, on PathfinderTests' map (gnomes start at (1, 1, 1)). Doing the
    /// work itself stops at the pool: ProgressJob reads Body.JobPenalty (Body.UnequipBreedingAndCare.cs:341).
    /// </summary>
    [Collection("Game")]
    public class GnomeWorkTests
    {
        internal static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        /// <summary>Walks a character along its path: one step, or to the end.</summary>
        internal static void Walk(Character c, bool toTheEnd = true)
        {
            do
                c.Position = c.Pathfinder.NextPos();
            while (c.Pathfinder.StepPath() && toTheEnd);
        }

        /// <summary>The path stopped at A.ConstantPool, read by the named method.</summary>
        internal static void AssertStopsIn(string method, Exception stop)
        {
            Assert.Equal("A.ConstantPool", Assert.IsType<TypeInitializationException>(stop).TypeName);
            Assert.Contains(method, stop.StackTrace);
        }

        internal static Fortress MakeFortress()
        {
            GnomanEmpire game = GameStart.Game;
            game.GameDefs.ReadDefs();
            PathfinderTests.MakeMap(true);
            var fortress = (Fortress)RuntimeHelpers.GetUninitializedObject(typeof(Fortress));
            fortress.JobBoard = new JobBoard();
            fortress.LockDown = new GameProperty<bool>(false);
            Set(fortress, "stockManager", new StockManager());
            Set(fortress, "workshops", new List<Workshop>());
            Set(fortress, "farmManager", new FarmManager());
            Set(fortress, "groveManager", new GroveManager());
            Set(fortress, "pastureManager", new PastureManager());
            Set(fortress, "roomManager", new RoomManager());
            Set(fortress, "blueprintManager", new BlueprintManager());
            game.Fortress = fortress;
            return fortress;
        }

        internal static Character Gnome(Squad squad = null)
        {
            var gnome = (Character)RuntimeHelpers.GetUninitializedObject(typeof(Character));
            var body = (Body)RuntimeHelpers.GetUninitializedObject(typeof(Body));
            Set(body, "m_HeldItems", new List<Item>());
            Set(body, "m_Character", gnome);
            var history = RuntimeHelpers.GetUninitializedObject(typeof(CharacterHistory));
            Set(history, "mRaceDef", GameStart.Game.GameDefs.RaceDef("Settler"));
            Set(gnome, "mBody", body);
            Set(gnome, "mHistory", history);
            Set(gnome, "mMind", new Mind(gnome));
            Set(gnome, "mPathfinder", new Pathfinder());
            Set(gnome, "mRand", new Random(1));
            Set(gnome, "mSquad", squad);
            if (squad != null)
                Set(squad, "_members", new[] { gnome });
            gnome.Position = new Vector3(1, 1, 1);
            return gnome;
        }

        internal static Squad MakeSquad(MilitaryStation station, Formation formation, params Character[] targets)
        {
            var squad = (Squad)RuntimeHelpers.GetUninitializedObject(typeof(Squad));
            Set(squad, "_stations", new[] { station, station, station });
            Set(squad, "_formation", formation);
            Set(squad, "_attackTargets", new List<Character>(targets));
            return squad;
        }

        /// <summary>
        /// FindJob takes an alarm before any group, then the groups in the profession's order: Build
        /// (after Hauling, Mining and Agriculture) before Mechanic, whose Operate jobs include the
        /// lever flip. A rung bell's job sets the lockdown the fortress is not in, so it goes on.
        /// </summary>
        [Fact]
        public void GnomesTakeTheAlarmThenABuildJobThenALeverFlip()
        {
            Fortress fortress = MakeFortress();
            var bell = (AlarmBell)RuntimeHelpers.GetUninitializedObject(typeof(AlarmBell));
            bell.Position = new Vector3(2, 4, 1);
            bell.ToggleAlarm();
            var lever = new FlipLeverJob(new Vector3(1, 5, 1), null);
            var wall = new BuildWallJob(new Vector3(2, 2, 1), null);
            fortress.JobBoard.AddJob(lever);
            fortress.JobBoard.AddJob(wall);
            Character ringer = Gnome(), builder = Gnome(), mechanic = Gnome();

            Assert.True(ringer.FindJob());
            SoundAlarm alarm = Assert.IsType<SoundAlarm>(ringer.Job);
            Assert.Equal(TaskResult.Running, new PerformJob().Execute(ringer, 0.1f));  // walking to the bell
            Assert.Same(alarm, ringer.Job);
            Assert.True(builder.FindJob());
            Assert.Same(wall, builder.Job);
            Assert.True(mechanic.FindJob());
            Assert.Same(lever, mechanic.Job);
            Assert.Equal(new Vector3(1, 5, 1), mechanic.DesiredPosition);
        }

        /// <summary>
        /// A search that finds nothing in any group says so, and so does every call while the
        /// delay before the next search runs: the work tree then fails without touching a job.
        /// </summary>
        [Fact]
        public void AGnomeThatFindsNoJobTakesNoneAndDoesNone()
        {
            MakeFortress();
            Character idle = Gnome();
            var work = new TakeAndPerformJob();

            Assert.Equal(TaskResult.Failure, work.Execute(idle, 0.1f));
            Assert.Equal(TaskResult.Failure, work.Execute(idle, 0.1f));
            Assert.Null(idle.Job);
        }

        /// <summary>
        /// Military duties: a member hunts its squad's attack target, even with no station; a
        /// member on a patrol route takes its waypoint's defend order, walks there and then does
        /// it (which reads the pool).
        /// </summary>
        [Fact]
        public void ASquadHuntsItsTargetAndPatrolsItsRoute()
        {
            MakeFortress();
            var duties = new PerformMilitaryDuties();
            Character enemy = Gnome();
            enemy.Position = new Vector3(2, 2, 1);
            Character hunter = Gnome(MakeSquad(null, new Formation("Line"), enemy));
            Assert.Equal(TaskResult.Success, duties.Execute(hunter, 0.1f));
            Assert.Same(enemy, hunter.CurrentTarget);

            var route = new PatrolRoute(new List<Vector3> { new Vector3(2, 3, 1), new Vector3(5, 5, 1) });
            Character guard = Gnome(MakeSquad(route, null));
            Assert.Equal(TaskResult.Running, duties.Execute(guard, 0.1f));
            Assert.IsType<DefendOrder>(guard.Job);
            Assert.Equal(new Vector3(2, 3, 1), guard.DesiredPosition);
            Walk(guard);
            AssertStopsIn("Game.Body.JobPenalty", Record.Exception(() => duties.Execute(guard, 0.1f)));
        }

        [Fact]
        public void AProfessionNewOrFromASaveBeforeJobPrioritiesOrdersEveryJobGroupOnce()
        {
            GnomanEmpire game = GameStart.Game;
            game.GameDefs.ReadDefs();
            JobGroup[] expected =
            {
                JobGroup.Hauling, JobGroup.Mining, JobGroup.Agriculture, JobGroup.Build, JobGroup.Mechanic,
                JobGroup.Hospital, JobGroup.Workshop, JobGroup.Farm, JobGroup.Grove, JobGroup.Pasture, JobGroup.Tinker
            };
            Assert.Equal(expected, new Profession("Worker").JobGroupOrder);

            // Saves before 70114 hold no priorities: title, no skills, no uniform, not the default.
            var saved = new MemoryStream();
            var w = new BinaryWriter(saved);
            w.Write("Worker"); w.Write(0); w.Write(-1); w.Write(false);
            var reader = new BinaryReader(new MemoryStream(saved.ToArray()));
            uint version = game.LoadingSaveVersion;
            game.LoadingSaveVersion = 70113;
            try
            {
                Profession loaded = new Profession(reader);
                Assert.Equal(saved.Length, reader.BaseStream.Position);
                Assert.Equal(expected, loaded.JobGroupOrder);
            }
            finally
            {
                game.LoadingSaveVersion = version;
            }
        }

        /// <summary>
        /// A wall waits while someone on its cell is still walking off it: the builder's work
        /// gives no finished wall.
        /// </summary>
        [Fact]
        public void AWallWaitsWhileSomeoneWalksOffItsCell()
        {
            MakeFortress();
            var wall = new BuildWallJob(new Vector3(2, 3, 1), null);
            Character builder = Gnome(), walker = Gnome();
            builder.Position = new Vector3(2, 2, 1);
            walker.Position = wall.Position;
            GameStart.Game.Map.GetCell(wall.Position).AddCharacter(walker);
            Assert.True(walker.PathTo(new Vector3(5, 5, 1)));

            Assert.False(wall.Progress(builder, 0.1f));
        }
    }
}
