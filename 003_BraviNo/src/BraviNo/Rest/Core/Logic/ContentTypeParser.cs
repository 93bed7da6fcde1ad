/*
 * Splits an HTTP Content-Type value into type, subtype and parameters. `ParseContentType` does the
 * splitting, and `create` wraps its result together with the raw string in a `ParsedContentType`,
 * which exposes the parts through `IContentTypeParser`.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class ContentTypeParser
    {
        /// <summary>
        /// Example: "text/html; charset=utf-8" gives type "text", subtype "html", and key "
        /// charset" (leading space kept, nothing is trimmed) with value "utf-8". Null or blank
        /// input gives empty strings and an empty dictionary. A first segment without '/' or a
        /// parameter without '=' throws on indexing. A repeated parameter key throws from `Add`.
        /// </summary>
        internal static Tuple<string, string, Dictionary<string, string>> ParseContentType(string httpContentType, Unit unitVar0)
        {
            if (!string.IsNullOrWhiteSpace(httpContentType))
            {
                var parsed = httpContentType.Split(new char[]
                {
                    ';'
                }).Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
                // Limit 2 keeps any further slashes in the subtype: "a/b/c" gives subtype "b/c".
                var typeParts = parsed[0].Split(new char[]
                {
                    '/'
                }, 2);
                string type = typeParts[0];
                string subtype = typeParts[1];
                Dictionary<string, string> dictionary = new Dictionary<string, string>();

                foreach(var p in parsed.Skip(1))
                {
                    // Limit 2 keeps '=' inside values: "boundary=x=y" gives value "x=y".
                    var pair = p.Split(new char[] { '=' }, 2);
                    dictionary.Add(pair[0], pair[1]);
                }
                return new Tuple<string, string, Dictionary<string, string>>(type, subtype, dictionary);
            }
            return new Tuple<string, string, Dictionary<string, string>>("", "", new Dictionary<string, string>());
        }
        public static IContentTypeParser create(string httpContentType)
        {
            Tuple<string, string, Dictionary<string, string>> tuple = ContentTypeParser.ParseContentType(httpContentType, default(Unit));
            // The raw input is stored as given, before any splitting.
            return new ContentTypeParser.ParsedContentType(httpContentType, tuple.Item1, tuple.Item2, tuple.Item3);
        }
        [Serializable]
        internal sealed partial class ParsedContentType : IContentTypeParser
        {
#pragma warning disable 0649
            public string httpContentType;

            public string type;
            public string subtype;
            public Dictionary<string, string> optionalparams;

            string IContentTypeParser.Type
            {
                get
                {
                    return this.type;
                }
            }

            string IContentTypeParser.Subtype
            {
                get
                {
                    return this.subtype;
                }
            }

            Dictionary<string, string> IContentTypeParser.Parameters
            {
                get
                {
                    return this.optionalparams;
                }
            }

            string IContentTypeParser.Raw
            {
                get
                {
                    return this.httpContentType;
                }
            }
        }
    }
}
