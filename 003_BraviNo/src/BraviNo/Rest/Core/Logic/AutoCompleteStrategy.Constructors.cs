/*
 * Each of the four nested strategy types gets a constructor that only keeps the header string it
 * is given in its header field, with no check or change.
 */
namespace BraviNo.Rest.Core.Logic
{
    public static partial class AutoCompleteStrategy
    {
        internal sealed partial class UserAgentStrategy
        {
            internal UserAgentStrategy(string header) { this.header = header; }
        }

        internal sealed partial class ContentTypeStrategy
        {
            internal ContentTypeStrategy(string header) { this.header = header; }
        }

        internal sealed partial class RequestHeaderStrategy
        {
            internal RequestHeaderStrategy(string header) { this.header = header; }
        }

        internal sealed partial class DefaultStrategy
        {
            internal DefaultStrategy(string header) { this.header = header; }
        }
    }
}
