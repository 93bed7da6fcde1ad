/*
 * A single check on a response node: NodePath is an XPath query, MatchType picks the comparison
 * and MatchWith gives the value. Status holds the run outcome and is not serialized.
 */
using System.Xml.Serialization;

namespace BraviNo.Rest.Entities.TestCase
{
    /// <summary>
    /// Test Condition
    /// </summary>
    public class TestValidation
    {
        public TestValidation()
        {

        }

        public string NodePath { get; set; }
        public MatchType MatchType { get; set; }

        public string MatchWith { get; set; }

        [XmlIgnore]
        public string Status { get; set; }
    }
}
