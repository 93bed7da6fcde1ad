/*
 * A node in a tree of tests, holding a named folder's test files and its subfolders; both lists
 * start empty.
 */
using System.Collections.Generic;

namespace BraviNo.Rest.Entities.TestCase
{
    public class TestFolder
    {
        public string Name { get; set; }

        public List<TestFile> TestItems { get; set; }

        public List<TestFolder> FolderItems { get; set; }

        public TestFolder()
        {
            TestItems = new List<TestFile>();
            FolderItems = new List<TestFolder>();
        }
    }
}
