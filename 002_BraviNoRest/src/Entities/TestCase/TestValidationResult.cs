/*
 * The outcome of TestValidator.Validate: the checked rules, each with its Status, and whether all
 * of them passed.
 */
using System.Collections.Generic;

namespace BraviNo.Rest.Entities.TestCase
{
    public class TestValidationResult
    {
        public TestValidationResult()
        {

        }
        public bool IsPass { get; set; }
        public List<TestValidation> ValidationRules { get; set; }
    }
}
