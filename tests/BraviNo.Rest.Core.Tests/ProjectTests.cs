/*
 * Writes a Project to a fresh temporary folder and reads it back with Utils.jsonDeserialize. The
 * project holds a two-level folder tree, and each level has a test file of a different type. The
 * saved text is checked for indentation, and the read-back copy is compared folder by folder, file
 * by file and by version.
 */
using System.IO;
using System.Linq;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Entities;
using BraviNo.Rest.Entities.TestCase;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void SavedProjectReadsBackWithItsFoldersAndFiles()
        {
            // A random folder name keeps one run's project file apart from any other; the folder
            // is deleted at the end.
            var dir = Path.Combine(Path.GetTempPath(), "bravino-project-" + Path.GetRandomFileName());
            var sub = new TestFolder { Name = "orders" };
            sub.TestItems.Add(new TestFile { FileName = "get-order.func", Type = TestFileType.FunctionalTest });
            var top = new TestFolder { Name = "api" };
            top.FolderItems.Add(sub);
            top.TestItems.Add(new TestFile { FileName = "load.perf", Type = TestFileType.PerfTest });
            var project = new Project { FileName = "shop.json", ProjectPath = dir };
            project.Folders.Add(top);

            project.Save();

            var text = File.ReadAllText(Path.Combine(dir, "shop.json"));
            // A newline followed by two spaces and a quote means the JSON was written indented,
            // not on one line.
            Assert.Contains("\n  \"", text);
            var back = Utils.jsonDeserialize<Project>(Utils.fileToString(Path.Combine(dir, "shop.json")));
            var api = Assert.Single(back.Folders);
            Assert.Equal("api", api.Name);
            // Comparing a tuple checks the file name and its test type in one assertion.
            Assert.Equal(("load.perf", TestFileType.PerfTest), api.TestItems.Select(t => (t.FileName, t.Type)).Single());
            var orders = Assert.Single(api.FolderItems);
            Assert.Equal("orders", orders.Name);
            Assert.Equal("get-order.func", orders.TestItems.Single().FileName);
            // The version must survive the round trip unchanged.
            Assert.Equal(project.Version, back.Version);
            Directory.Delete(dir, true);
        }
    }
}
