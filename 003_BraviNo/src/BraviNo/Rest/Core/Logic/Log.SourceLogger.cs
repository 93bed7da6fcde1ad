/*
 * Builds a SourceLogger that keeps the source string it is given.
 */
namespace BraviNo.Rest.Core.Logic
{
    public static partial class Log
    {
        internal sealed partial class SourceLogger
        {
            internal SourceLogger(string source)
            {
                this.source = source;
            }
        }
    }
}
