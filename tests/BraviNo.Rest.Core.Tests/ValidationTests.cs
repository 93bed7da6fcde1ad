/*
 * Runs TestValidator over an actual and an expected response XML, with one passing and one failing
 * rule for each MatchType. It checks that each rule gets a Status of "Pass" or a message naming
 * both values. The overall result fails when any rule fails and passes when every rule passes.
 */
using System.Collections.Generic;
using System.Xml;
using BraviNo.Rest.Entities.TestCase;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// LoadXml throws XmlException on malformed text, so a bad literal fails the test here.
        /// </summary>
        static XmlDocument Xml(string s) { var d = new XmlDocument(); d.LoadXml(s); return d; }

        [Fact]
        public void EachMatchTypePassesAndFails()
        {
            var actual = Xml("<Response><Status>HTTP 200 OK</Status><Body><id>42</id><name>bob</name></Body></Response>");
            var expected = Xml("<Response><Status>HTTP 200 OK</Status><Body><id>42</id><name>alice</name></Body></Response>");
            // The rules are regex pass and fail, then constant pass and fail, then
            // compare-with-expected pass and fail. The constant "Bob" fails against "bob", so
            // constant matching is case-sensitive. The id is 42 in both documents, while name
            // differs, bob against alice.
            var rules = new List<TestValidation>
            {
                new TestValidation { NodePath = "//Status", MatchType = MatchType.Regex, MatchWith = "^HTTP 2\\d\\d" },
                new TestValidation { NodePath = "//id", MatchType = MatchType.Regex, MatchWith = "^x" },
                new TestValidation { NodePath = "//id", MatchType = MatchType.Constant, MatchWith = "42" },
                new TestValidation { NodePath = "//name", MatchType = MatchType.Constant, MatchWith = "Bob" },
                new TestValidation { NodePath = "//id", MatchType = MatchType.MatchWithExpected },
                new TestValidation { NodePath = "//name", MatchType = MatchType.MatchWithExpected },
            };
            var result = new TestValidator(actual, expected, rules).Validate();

            Assert.False(result.IsPass);
            Assert.Equal(6, result.ValidationRules.Count);
            // Validate writes each Status back onto the rule objects that were passed in.
            Assert.Equal("Pass", rules[0].Status);
            Assert.Equal("\"^x\" does not match \"42\"", rules[1].Status);
            Assert.Equal("Pass", rules[2].Status);
            Assert.Equal("\"Bob\" does not match \"bob\"", rules[3].Status);
            Assert.Equal("Pass", rules[4].Status);
            Assert.Equal("Actual value \"bob\" does not match expected value \"alice\"", rules[5].Status);

            // Reuses only the three passing rules, so the overall result must now pass.
            var passing = new TestValidator(actual, expected, new List<TestValidation> { rules[0], rules[2], rules[4] }).Validate();
            Assert.True(passing.IsPass);
        }
    }
}
