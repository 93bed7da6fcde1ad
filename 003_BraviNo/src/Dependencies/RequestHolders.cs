/*
 * Holds shared request-related DAOs, two empty count dictionaries and a header list fetched once,
 * all created when the class is first touched.
 */
using System.Linq;
using System.Collections.Generic;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class RequestHolders
    {
        internal static readonly RequestSetupDAO RequestSetupStore = new RequestSetupDAO(AppConfig.connectionString);
        internal static readonly RequestHeadersDAO RequestHeadersStore = new RequestHeadersDAO(AppConfig.connectionString);
        internal static readonly Dictionary<string, int> RequestCounts = new Dictionary<string, int>();
        internal static readonly HttpHeadersDAO HttpHeadersCache = new HttpHeadersDAO(AppConfig.connectionString);
        internal static readonly Dictionary<string, int> HttpHeaderCounts = new Dictionary<string, int>();
        /// <summary>
        /// Field initializers run in declaration order, so HttpHeadersCache exists before this line
        /// calls FetchAll; ToList fixes the rows at that moment.
        /// </summary>
        internal static readonly IEnumerable<HttpHeadersDTO> HttpHeaderEntries = HttpHeadersCache.FetchAll().ToList();
        /// <summary>
        /// One enumerator shared by all readers, positioned before the first row.
        /// </summary>
        internal static readonly IEnumerator<HttpHeadersDTO> HttpHeaderEntryCursor = HttpHeaderEntries.GetEnumerator();
    }
}
