using System.IO;
using Game;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Gnome work as a profession orders it. Character.FindJob tries the profession's job groups in
    /// order, with one finder for each JobGroup. A gnome itself cannot be built here: its Body builds
    /// its main BodySection, which reads A.ConstantPool at BodySection.cs:61. A fortress cannot be
    /// built either: a new one stops in Military's default uniform (EquipmentSlot.cs:26, A.StringPool),
    /// and a loaded one stops in PastureManager (PastureManager.cs:21, A.ConstantPool). So the finders
    /// and behaviour trees that take a job stop there at run time.
    /// </summary>
    [Collection("Game")]
    public class GnomeWorkTests
    {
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
    }
}
