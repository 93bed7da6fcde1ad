/*
 * Chooses where the autocomplete suggestions for a header come from. `create` trims and lowercases
 * the header name and matches it against a few known names. Each match returns a strategy whose
 * `Get` hands back one of the suggestion dictionaries from `AppConfig`. Any other name gets a
 * strategy with no suggestions. Every strategy reports its header through
 * `IAutoCompleteStrategy.Header`.
 */
using System;
using System.Collections.Generic;
using BraviNo.Rest.Core.Config;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class AutoCompleteStrategy
    {
        /// <summary>
        /// `header` must not be null, because `Trim` is called on it. Matching ignores case and
        /// surrounding spaces: "  Accept " becomes "accept" and picks `ContentTypeStrategy`, while
        /// "X-Custom" falls to `DefaultStrategy`. Each constructor receives the original, untrimmed
        /// header.
        /// </summary>
        public static IAutoCompleteStrategy create(string header)
        {
            string text = header.Trim().ToLowerInvariant(); IAutoCompleteStrategy result;
            if (string.Equals(text, "user-agent"))
            {
                result = new AutoCompleteStrategy.UserAgentStrategy(header);
            }
            else if (string.Equals(text, "content-type") || string.Equals(text, "accept"))
            {
                result = new AutoCompleteStrategy.ContentTypeStrategy(header);
            }
            else if (string.Equals(text, "request-header"))
            {
                result = new AutoCompleteStrategy.RequestHeaderStrategy(header);
            }
            else
            {
                result = new AutoCompleteStrategy.DefaultStrategy(header);
            }
            return result;
        }

        [Serializable]
        internal sealed partial class UserAgentStrategy : IAutoCompleteStrategy
        {
            public string header;

            string IAutoCompleteStrategy.Header
            {
                get
                {
                    return this.header;
                }
            }

            Dictionary<string, string> IAutoCompleteStrategy.Get()
            {
                return AppConfig.allUserAgents;
            }
        }

        [Serializable]
        internal sealed partial class ContentTypeStrategy : IAutoCompleteStrategy
        {
            public string header;

            string IAutoCompleteStrategy.Header
            {
                get
                {
                    return this.header;
                }
            }

            Dictionary<string, string> IAutoCompleteStrategy.Get()
            {
                return AppConfig.allContentTypes;
            }
        }

        [Serializable]
        internal sealed partial class RequestHeaderStrategy : IAutoCompleteStrategy
        {
            public string header;

            string IAutoCompleteStrategy.Header
            {
                get
                {
                    return this.header;
                }
            }

            Dictionary<string, string> IAutoCompleteStrategy.Get()
            {
                return AppConfig.allHttpRequestHeaders;
            }
        }

        [Serializable]
        internal sealed partial class DefaultStrategy : IAutoCompleteStrategy
        {
            public string header;

            string IAutoCompleteStrategy.Header
            {
                get
                {
                    return this.header;
                }
            }

            /// <summary>
            /// Builds a new empty dictionary on every call, so unknown headers yield no suggestions
            /// and callers never share an instance.
            /// </summary>
            Dictionary<string, string> IAutoCompleteStrategy.Get()
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
