/*
 * Holds one functional test case's expected-result test file.
 */
namespace BraviNo.Rest.Entities.TestCase {
    public class FunctionalTestCase {
        public FunctionalTestCase() {
        }

        public TestFile TestExpectedResultFile { get; set; }
    }
}
