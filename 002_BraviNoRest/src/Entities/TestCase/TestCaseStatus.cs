/*
 * States a test case can be in, from Unknown through Stopped.
 */
namespace BraviNo.Rest.Entities.TestCase
{
    public enum TestCaseStatus
    {
        Unknown,
        InProgress,
        CallCompleted,
        Passed,
        Failed,
        Stopped
    }
}
