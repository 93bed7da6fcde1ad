/*
 * Checks an actual XML response against a list of validation rules. Validate splits the rules by
 * MatchType into regex, constant and match-with-expected groups, runs each group on its own task,
 * waits for all three, and joins the checked rules in that group order. Each task writes the
 * Status of the rule objects in its group, so the caller's TestValidation instances are changed in
 * place. Every returned rule ends with either "Pass" or a failure message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace BraviNo.Rest.Entities.TestCase
{
    internal class TestValidator
    {
        private XmlDocument _actualResponse;
        private XmlDocument _expectedResponse;
        private List<TestValidation> _validations;

        public TestValidator(XmlDocument actualResponse, XmlDocument expectedResponse, List<TestValidation> conditions)
        {
            _actualResponse = actualResponse;
            _expectedResponse = expectedResponse;
            _validations = conditions;
        }

        public TestValidationResult Validate()
        {
            var isPass = false;

            // These deferred queries are evaluated inside the tasks. Rules with any other
            // MatchType fall into none of them and are left out of the result.
            var matchRegEx = _validations.Where(c => c.MatchType == MatchType.Regex);
            var matchExpected = _validations.Where(c => c.MatchType == MatchType.MatchWithExpected);
            var matchConstant = _validations.Where(c => c.MatchType == MatchType.Constant);

            var taskRegEx = Task.Factory.StartNew(() =>
            {
                var regexRules = new List<TestValidation>();
                foreach (var c in matchRegEx)
                {
                    // Status is set to "Pass" first and overwritten on failure; continue then
                    // moves on to the next rule.
                    c.Status = "Pass";
                    regexRules.Add(c);
                    var node = _actualResponse.SelectSingleNode(c.NodePath);

                    if (node == null)
                    {
                        c.Status = "Unable to find the specified node";
                        continue;
                    }
                    // MatchWith is the regex pattern, matched anywhere in the node's inner text
                    // unless the pattern anchors itself. The failure message puts the pattern
                    // first and the actual text second.
                    if (!Regex.IsMatch(node.InnerText, c.MatchWith))
                    {
                        c.Status = string.Format("\"{0}\" does not match \"{1}\"", c.MatchWith, node.InnerText);
                        continue;
                    }
                }
                return regexRules;
            });

            var taskConstant = Task.Factory.StartNew(() =>
            {
                var constantRules = new List<TestValidation>();
                foreach (var c in matchConstant)
                {
                    c.Status = "Pass";
                    constantRules.Add(c);
                    var node = _actualResponse.SelectSingleNode(c.NodePath);

                    if (node == null)
                    {
                        c.Status = "Unable to find the specified node";
                        continue;
                    }

                    // An exact, case-sensitive comparison with the node's whole inner text.
                    if (node.InnerText != c.MatchWith)
                    {
                        c.Status = string.Format("\"{0}\" does not match \"{1}\"", c.MatchWith, node.InnerText);
                        continue;
                    }
                }
                return constantRules;
            });

            var taskExpected = Task.Factory.StartNew(() =>
            {
                var expectedRules = new List<TestValidation>();
                // Without an expected document this group returns an empty list, so its rules are
                // dropped from the result and cannot fail the test.
                if (_expectedResponse != null)
                {
                    foreach (var c in matchExpected)
                    {
                        c.Status = "Pass";
                        expectedRules.Add(c);

                        var nodeActual = _actualResponse.SelectSingleNode(c.NodePath);
                        var nodeExpected = _expectedResponse.SelectSingleNode(c.NodePath);

                        if (nodeActual == null && nodeExpected != null)
                        {
                            c.Status = "Unable to find matching node in the Actual Response";
                            continue;
                        }

                        if (nodeExpected == null && nodeActual != null)
                        {
                            c.Status = "Unable to find matching node in the Expected Response";
                            continue;
                        }

                        // This is reached only when both nodes exist or both are missing; when
                        // both are missing, the rule keeps "Pass".
                        if (nodeExpected != null || nodeActual != null)
                        {
                            var iActual = nodeActual.InnerText;
                            var iExpected = nodeExpected.InnerText;
                            if (iActual != iExpected)
                            {
                                c.Status = string.Format("Actual value \"{0}\" does not match expected value \"{1}\"", iActual, iExpected);
                                continue;
                            }
                        }
                    }
                }
                return expectedRules;
            });

            // Task.WaitAll rethrows any exception from the tasks, such as an invalid XPath or
            // regex pattern, wrapped in an AggregateException.
            Task.WaitAll(taskRegEx, taskConstant, taskExpected);

            var validations = taskRegEx.Result.Concat(taskConstant.Result).Concat(taskExpected.Result).ToList();

            // The test passes only if every returned rule's Status is exactly "Pass", so an empty
            // rule list also passes.
            var failCondition = validations.FirstOrDefault(v => v.Status != "Pass");
            isPass = (failCondition == null);

            return new TestValidationResult { IsPass = isPass, ValidationRules = validations };
        }
    }
}
