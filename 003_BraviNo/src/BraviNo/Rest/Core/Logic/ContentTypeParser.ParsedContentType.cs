/*
 * Builds a parsed content type from the full header text, type, subtype and parameter map, storing
 * each as given; the dictionary is kept by reference, not copied.
 */
using System.Collections.Generic;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class ContentTypeParser
    {
        internal sealed partial class ParsedContentType
        {
            internal ParsedContentType(string httpContentType, string type, string subtype, Dictionary<string, string> optionalparams)
            {
                this.httpContentType = httpContentType;
                this.type = type;
                this.subtype = subtype;
                this.optionalparams = optionalparams;
            }
        }
    }
}
