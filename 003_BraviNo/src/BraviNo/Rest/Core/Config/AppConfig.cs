/*
 * Loads the application's lookup data from the database once and exposes it through static
 * read-only members. Each AppConfig property forwards to a field of ConfigValues. The first time
 * any of them is read, the ConfigValues static constructor runs. It reads the connection string
 * and calls MainDatabase.ensure, then fetches HTTP headers, URI history, user agents and MIME
 * types. Those values stay fixed for the life of the process; only allSettings queries the store
 * again on each call. Several properties hand out shared DAO instances rather than data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dependencies;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Core.Config
{
    public static class AppConfig
    {
        /// <summary>
        /// Even this simple lookup runs the whole ConfigValues load on first use, including every
        /// table fetch in its static constructor.
        /// </summary>
        public static string connectionString
        {
            get
            {
                return ConfigValues.ConnectionString;
            }
        }
        /// <summary>
        /// The global settings, read anew on each call: key to value.
        /// </summary>
        public static Dictionary<string, string> allSettings()
        {
            var all = new Dictionary<string, string>();
            // A fresh DAO is built per call, and only rows whose AppliesTo equals the global
            // constant are kept.
            foreach (var s in new SettingsDAO(connectionString).FetchBy(s => s.AppliesTo == BraviNo.Rest.Constants.AppConstants.AppliesToGlobal))
            {
                // Indexer assignment rather than Add: if two rows share an ItemKey, the later one
                // in fetch order wins instead of throwing.
                all[s.ItemKey] = s.ItemValue;
            }
            return all;
        }
        public static Dictionary<string, string> allHttpRequestHeaders
        {
            get
            {
                return ConfigValues.HttpRequestHeaders;
            }
        }
        internal static HttpHeadersDAO HttpHeadersStore
        {
            get
            {
                return ConfigValues.HttpHeadersStore;
            }
        }
        internal static Dictionary<string, string> HttpHeaderIndex
        {
            get
            {
                return ConfigValues.HeaderIndex;
            }
        }
        internal static IOrderedEnumerable<HttpHeadersDTO> OrderedHttpHeaders
        {
            get
            {
                return ConfigValues.OrderedHttpHeaders;
            }
        }
        internal static IEnumerator<HttpHeadersDTO> HttpHeaderCursor
        {
            get
            {
                return ConfigValues.HttpHeaderCursor;
            }
        }
        public static IOrderedEnumerable<UriHistoryDTO> allUriHistory
        {
            get
            {
                return ConfigValues.OrderedUriHistory;
            }
        }
        internal static UriHistoryDAO UriHistoryStore
        {
            get
            {
                return ConfigValues.UriHistoryStore;
            }
        }
        public static Dictionary<string, string> allUserAgents
        {
            get
            {
                return ConfigValues.UserAgents;
            }
        }
        internal static UserAgentsDAO UserAgentsStore
        {
            get
            {
                return ConfigValues.UserAgentsStore;
            }
        }
        internal static Dictionary<string, string> UserAgentIndex
        {
            get
            {
                return ConfigValues.UserAgentIndex;
            }
        }
        internal static IOrderedEnumerable<UserAgentsDTO> OrderedUserAgents
        {
            get
            {
                return ConfigValues.OrderedUserAgents;
            }
        }
        internal static IEnumerator<UserAgentsDTO> UserAgentCursor
        {
            get
            {
                return ConfigValues.UserAgentCursor;
            }
        }
        public static Dictionary<string, string> allContentTypes
        {
            get
            {
                return ConfigValues.ContentTypes;
            }
        }
        internal static MimeTypesDAO MimeTypesStore
        {
            get
            {
                return ConfigValues.MimeTypesStore;
            }
        }
        internal static Tuple<string[], string[]> MimeTypePair
        {
            get
            {
                return ConfigValues.MimeTypePair;
            }
        }
        /// <summary>
        /// Sorted by ContentType, with MimeTypeCount entries; MimeContentTypes and MimeExtensions
        /// follow the same index order.
        /// </summary>
        internal static MimeTypesDTO[] MimeTypeEntries
        {
            get
            {
                return ConfigValues.MimeTypeEntries;
            }
        }
        internal static int MimeTypeCount
        {
            get
            {
                return ConfigValues.MimeTypeCount;
            }
        }
        internal static string[] MimeContentTypes
        {
            get
            {
                return ConfigValues.MimeContentTypes;
            }
        }
        internal static string[] MimeExtensions
        {
            get
            {
                return ConfigValues.MimeExtensions;
            }
        }
        internal static string[] IgnoredHeaders
        {
            get
            {
                return ConfigValues.IgnoredHeaders;
            }
        }
        internal static string[] HopByHopHeaders
        {
            get
            {
                return ConfigValues.HopByHopHeaders;
            }
        }
        internal static string[][] TextMimeTypes
        {
            get
            {
                return ConfigValues.TextMimeTypes;
            }
        }
        internal static int TextMimeTypeCount
        {
            get
            {
                return ConfigValues.TextMimeTypeCount;
            }
        }
        internal static string[][] BinaryMimeTypes
        {
            get
            {
                return ConfigValues.BinaryMimeTypes;
            }
        }
        internal static Dictionary<string, string> ContentTypeIndex
        {
            get
            {
                return ConfigValues.ContentTypeIndex;
            }
        }
        internal static IOrderedEnumerable<string> OrderedContentTypeNames
        {
            get
            {
                return ConfigValues.OrderedContentTypeNames;
            }
        }
        internal static IEnumerator<string> ContentTypeCursor
        {
            get
            {
                return ConfigValues.ContentTypeCursor;
            }
        }
    }
}

namespace Dependencies
{
    /// <summary>
    /// Holds every value AppConfig forwards; the fields are static readonly and are only assigned
    /// inside the static constructor, which the runtime runs once before first access.
    /// </summary>
    internal static class ConfigValues
    {
        internal static readonly string ConnectionString;
        internal static readonly Dictionary<string, string> HttpRequestHeaders;
        internal static readonly HttpHeadersDAO HttpHeadersStore;
        internal static readonly Dictionary<string, string> HeaderIndex;
        internal static readonly IOrderedEnumerable<HttpHeadersDTO> OrderedHttpHeaders;
        internal static readonly IEnumerator<HttpHeadersDTO> HttpHeaderCursor;
        internal static readonly IOrderedEnumerable<UriHistoryDTO> OrderedUriHistory;
        internal static readonly UriHistoryDAO UriHistoryStore;
        internal static readonly Dictionary<string, string> UserAgents;
        internal static readonly UserAgentsDAO UserAgentsStore;
        internal static readonly Dictionary<string, string> UserAgentIndex;
        internal static readonly IOrderedEnumerable<UserAgentsDTO> OrderedUserAgents;
        internal static readonly IEnumerator<UserAgentsDTO> UserAgentCursor;
        internal static readonly Dictionary<string, string> ContentTypes;
        internal static readonly MimeTypesDAO MimeTypesStore;
        internal static readonly Tuple<string[], string[]> MimeTypePair;
        internal static readonly MimeTypesDTO[] MimeTypeEntries;
        internal static readonly int MimeTypeCount;
        internal static readonly string[] MimeContentTypes;
        internal static readonly string[] MimeExtensions;
        internal static readonly string[] IgnoredHeaders;
        internal static readonly string[] HopByHopHeaders;
        internal static readonly string[][] TextMimeTypes;
        internal static readonly int TextMimeTypeCount;
        internal static readonly string[][] BinaryMimeTypes;
        internal static readonly Dictionary<string, string> ContentTypeIndex;
        internal static readonly IOrderedEnumerable<string> OrderedContentTypeNames;
        internal static readonly IEnumerator<string> ContentTypeCursor;

        /// <summary>
        /// The connection string must be read first because every DAO below uses it. If the
        /// "BraviNoDatabase" entry is absent, the indexer yields null and this constructor throws.
        /// Every later access to the type then throws TypeInitializationException.
        /// </summary>
        static ConfigValues()
        {
            ConnectionString = ConfigurationManager.ConnectionStrings["BraviNoDatabase"].ConnectionString;
            MainDatabase.ensure(ConnectionString);

            // Each header name maps to itself, so the dictionary works as a de-duplicated name
            // set: repeated names collapse into one entry.
            var headers = new HttpHeadersDAO(ConnectionString).FetchAll();
            HttpRequestHeaders = new Dictionary<string, string>();
            foreach (var header in headers)
            {
                HttpRequestHeaders[header.Name] = header.Name;
            }
            // This second DAO instance is the one published as HttpHeadersStore, and the ordered
            // list below is fetched through it, a second query of the same table.
            HttpHeadersStore = new HttpHeadersDAO(ConnectionString);
            var headerIndex = new Dictionary<string, string>();
            // Maps each entry's position in dictionary enumeration order, as a decimal string, to
            // its name: headers Accept and Host give {"0": "Accept", "1": "Host"}.
            HttpRequestHeaders.Select((v, i) => new { v.Key, i })
                .ToList()
                .ForEach(a => headerIndex[a.i.ToString()] = a.Key);
            HeaderIndex = headerIndex;
            OrderedHttpHeaders = HttpHeadersStore.FetchAll().OrderBy(c => c.Name);
            // GetEnumerator is called once here, so HttpHeaderCursor is one shared enumerator
            // starting before the first element; a reader must call MoveNext before Current, and
            // advancing it moves it for every reader.
            HttpHeaderCursor = OrderedHttpHeaders.GetEnumerator();

            var history = new UriHistoryDAO(ConnectionString).FetchAll();
            // OrderByDescending is deferred: the sort runs on every enumeration of
            // OrderedUriHistory, over the value FetchAll returned here, giving the highest ID
            // first.
            OrderedUriHistory = history.OrderByDescending(f => f.ID);
            UriHistoryStore = new UriHistoryDAO(ConnectionString);

            var agentRows = new UserAgentsDAO(ConnectionString).FetchAll();
            var agents = new Dictionary<string, string>();
            // Same name-to-itself de-duplication as the header dictionary.
            agentRows.ToList().ForEach(c => agents[c.Name] = c.Name);
            UserAgents = agents;
            UserAgentsStore = new UserAgentsDAO(ConnectionString);
            var agentIndex = new Dictionary<string, string>();
            // Same position-to-name index as HeaderIndex, here for user agent names;
            // UserAgentCursor below is likewise one shared enumerator.
            UserAgents.Select((v, i) => new { v.Key, i })
                .ToList()
                .ForEach(a => agentIndex[a.i.ToString()] = a.Key);
            UserAgentIndex = agentIndex;
            OrderedUserAgents = UserAgentsStore.FetchAll().OrderBy(c => c.Name);
            UserAgentCursor = OrderedUserAgents.GetEnumerator();

            // Only rows whose ContentType contains a slash, such as "text/plain", reach
            // ContentTypes; a row with a null ContentType would throw here.
            var mimeTypes = new MimeTypesDAO(ConnectionString).FetchAll().Where(l => l.ContentType.Contains("/"));
            var contentTypes = new Dictionary<string, string>();
            mimeTypes.ToList().ForEach(l => contentTypes[l.ContentType] = l.ContentType);
            ContentTypes = contentTypes;
            MimeTypesStore = new MimeTypesDAO(ConnectionString);

            // Unlike ContentTypes, this array keeps every row, slash or not, sorted by ContentType
            // and materialized so the arrays below share its order.
            MimeTypeEntries =
                MimeTypesStore.FetchAll()
                .OrderBy(item => item.ContentType)
                .ToArray();
            MimeTypeCount = MimeTypeEntries.Length;
            // Parallel arrays: index i in MimeContentTypes and in MimeExtensions describes
            // MimeTypeEntries[i].
            MimeContentTypes = MimeTypeEntries.Select(item => item.ContentType).ToArray();
            MimeExtensions = MimeTypeEntries.Select(item => item.Extension).ToArray();
            // Rows with Binary 0 become {ContentType, Encoding, CompressionType} triples here;
            // rows with Binary 1 go to BinaryMimeTypes, and any other Binary value lands in
            // neither.
            TextMimeTypes = MimeTypeEntries
                .Where(item => item.Binary == 0)
                .Select(item => new[] { item.ContentType, item.Encoding, item.CompressionType }).ToArray();
            TextMimeTypeCount = TextMimeTypes.Length;
            BinaryMimeTypes = MimeTypeEntries
                .Where(item => item.Binary == 1)
                .Select(item => new[] { item.ContentType, item.Encoding, item.CompressionType }).ToArray();
        }
    }
}
