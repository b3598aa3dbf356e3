/*
 * Round-trips a project ini through Project.WriteProjectIni and the read methods, in a temporary
 * directory that Dispose deletes recursively; xUnit builds a new instance per test, so the tests
 * never share a file.
 */
using SyviZa.ViewModel;
using Xunit;

namespace SyviZa.Tests
{
    public class ProjectIniTests : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory("syviza-project-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ProjectIniKeepsItsSessionsInOrderAndItsDescription()
        {
            string path = Path.Combine(_dir, "Project.ini");
            var values = new[]
            {
                ("INI", "FileVersion", "1.3"),
                (CC.Project, CC.Description, "Mail of 2024\r\nsecond line"),
                (CC.Bates, CC.BatesNumber, "1200"),
            };
            // Sessions are given out of alphabetical order and one name holds brackets, so the
            // read-back checks that order is kept and that a section-like name survives.
            Assert.True(Project.WriteProjectIni(path, values, new[] { "Session 2", "Session 1", "[odd] name" }));

            var sessionNames = new List<string>();
            IniFileReader reader = Project.ReadProjectIni(path, sessionNames);
            Assert.NotNull(reader);
            Assert.Equal(new[] { "Session 2", "Session 1", "[odd] name" }, sessionNames);
            Assert.True(reader.Read(CC.Bates, CC.BatesNumber, out string bates));
            Assert.Equal("1200", IniFileIOBase.RemoveQuotes(bates));

            // The stored CRLF comes back as a single space on one line.
            Assert.Equal("Mail of 2024 second line", Project.ReadProjectDescription(path));
        }

        [Fact]
        public void ProjectWithoutIniOrDescriptionHasNoDescription()
        {
            string path = Path.Combine(_dir, "Project.ini");
            Assert.Null(Project.ReadProjectDescription(path));

            // An empty description counts as none, just like a missing file.
            Project.WriteProjectIni(path, new[] { (CC.Project, CC.Description, "") }, new[] { "Session 1" });
            Assert.Null(Project.ReadProjectDescription(path));
        }
    }
}
