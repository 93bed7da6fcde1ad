namespace BraviNo.Rest.Entities.TestCase
{
    /// <summary>
    /// Test file types known to this app that are file extension specific and
    /// require specific features
    /// </summary>
    public enum TestFileType
    {
        /// <summary>
        /// FunctionalTest is 0, the default value of this enum.
        /// </summary>
        FunctionalTest,
        PerfTest,
        ValidationXml,
        Config
    }
}
