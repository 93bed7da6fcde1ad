/*
 * These xUnit facts run the data-access helpers against the database at AppConfig.connectionString
 * and check what they return. The project, snippet and perf tests take a name from Wait.Unique for
 * the directory or key they use. The project test also writes and then deletes a temporary file.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void ProjectIsStoredOnceForBothSlashFormsAndDroppedWhenItsFileIsGone()
        {
            var dir = Path.Combine(Path.GetTempPath(), Wait.Unique("proj"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "p.json");
            File.WriteAllText(file, "{}");

            ProjectCop.insert(new ProjectDTO { ProjectFile = file });
            // On Windows, Path.Combine already joins with backslashes, so both inserts may pass
            // the same text. The assertion still requires exactly one stored entry in backslash
            // form.
            ProjectCop.insert(new ProjectDTO { ProjectFile = file.Replace("/", "\\") });
            Assert.Single(ProjectCop.getAllValid(), p => p.ProjectFile == file.Replace("/", "\\"));

            // Deleting the directory removes p.json, so getAllValid is expected to stop listing
            // the project.
            Directory.Delete(dir, true);
            Assert.DoesNotContain(ProjectCop.getAllValid(), p => p.ProjectFile == file.Replace("/", "\\"));
        }

        [Fact]
        public void SnippetUpsertUpdatesByNameAndInsertsNewOnes()
        {
            var type = Wait.Unique("type");
            SnippetCop.upsert(type, new SnippetDTO { Name = "a", SnippetType = type, Snippet = "one" });
            SnippetCop.upsert(type, new SnippetDTO { Name = "a", SnippetType = type, Snippet = "two" });
            SnippetCop.upsert(type, new SnippetDTO { Name = "b", SnippetType = type, Snippet = "three" });

            // OrderBy makes the check independent of the order getAll returns rows in; the tuples
            // compare by value.
            Assert.Equal(new[] { ("a", "two"), ("b", "three") }, SnippetCop.getAll(type).Select(s => (s.Name, s.Snippet)).OrderBy(s => s.Name));
        }

        [Fact]
        public void PerfRunStatsAndMedianFollowTheStoredRows()
        {
            var proc = Process.GetCurrentProcess().Id;
            // The batch size of 10 is above the four inserts, yet the stats are read right after
            // Insert, so the test expects the rows to be visible at once.
            var dao = new PerfRunDAO(AppConfig.connectionString, "k", proc, 10);
            dao.CreateTable();
            var appliesTo = Wait.Unique("perf");
            foreach (var ms in new[] { 40, 10, 30 })
            {
                dao.Insert(new PerfRunDTO { AppliesTo = appliesTo, ProcessID = proc, Elapsed = ms, ResponseLength = 100 });
            }
            // Sorted, 10, 30, 40 has the middle value 30. After 20 is added the count is even, so
            // the median is the mean of 20 and 30, which is 25.
            Assert.Equal(30, dao.GetMedianRespTime(appliesTo));
            dao.Insert(new PerfRunDTO { AppliesTo = appliesTo, ProcessID = proc, Elapsed = 20, ResponseLength = 100 });
            Assert.Equal(25, dao.GetMedianRespTime(appliesTo));

            Assert.Equal(4, dao.GetResponseCount());
            Assert.Equal(10, dao.GetMinRespTime(appliesTo));
            Assert.Equal(40, dao.GetMaxRespTime(appliesTo));
            // The average is (40+10+30+20)/4 = 25.0 and the total length is 4 × 100 = 400.
            Assert.Equal(25.0, dao.GetAveRespTime(appliesTo));
            Assert.Equal(400.0, dao.GetTotalRespLength());

            dao.ClearPerfTable(appliesTo, proc);
            // SQLite's COUNT yields a 64-bit integer, so the expected value is 0L. Assert.Equal
            // compares the boxed values here, and an int 0 would not equal it.
            Assert.Equal(0L, dao.Table.Scalar("SELECT COUNT(*) FROM PerfRun WHERE AppliesTo=@0", appliesTo));
        }

        [Fact]
        public void AppConfigListsTheSeededHeadersAgentsAndContentTypes()
        {
            Assert.Contains("User-Agent", AppConfig.allHttpRequestHeaders.Keys);
            Assert.Contains("Accept", AppConfig.allHttpRequestHeaders.Keys);
            Assert.NotEmpty(AppConfig.allUserAgents);
            Assert.Contains("application/json", AppConfig.allContentTypes.Keys);
            // Each entry of BinaryMimeTypes and TextMimeTypes is indexed, with its first element
            // compared to the content type; image/png must be in the binary list only.
            Assert.Contains(AppConfig.BinaryMimeTypes, p => p[0] == "image/png");
            Assert.DoesNotContain(AppConfig.TextMimeTypes, p => p[0] == "image/png");
        }
    }
}
