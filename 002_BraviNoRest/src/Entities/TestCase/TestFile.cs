/*
 * The base test entry: the file name and type map to XML attributes, and XmlInclude lets
 * FunctionalTestFile be serialized in its place.
 */
using System.Xml.Serialization;

namespace BraviNo.Rest.Entities.TestCase
{
    [XmlInclude(typeof(FunctionalTestFile))]
    public class TestFile
    {
        public TestFile()
        {
        }

        [XmlAttribute("file")]
        public string FileName { get; set; }

        [XmlAttribute("type")]
        public TestFileType Type { get; set; }

    }
}
