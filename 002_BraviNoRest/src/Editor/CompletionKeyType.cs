namespace BraviNo.Rest.Editor
{
    /// <summary>
    /// Show a different type of auto complete box
    /// </summary>
    public enum CompletionKeyType
    {
        /// <summary>
        /// Method is 0, the default value of this enum.
        /// </summary>
        Method,
        Property,
        Http
    }
}
