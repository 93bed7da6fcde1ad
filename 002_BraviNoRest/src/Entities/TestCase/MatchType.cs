/*
 * Matching modes: regex, constant, or comparison with an expected value.
 */
namespace BraviNo.Rest.Entities.TestCase
{
    public enum MatchType
    {
        Regex,
        Constant,
        MatchWithExpected
    }
}
