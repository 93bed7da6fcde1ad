/*
 * Keeps request configuration in three stores: default request headers, request settings whose
 * keys get a "Req." prefix, and a map from HTTP header names to IDs that is read once when the
 * class is first used. upsertHeaders turns header names into IDs through that map before writing
 * rows. saveProxySetting writes the proxy options as a batch of upsertReqSetting calls under the
 * "Global" scope. SettingKeys applies the same prefix rule, so getInternal("Timeout") gives
 * "Req.Timeout", the form GetRequestValueOrDefault looks up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.FS.BraviNoHost.Common;
using RestSharp;

namespace BraviNo.Rest.Core.Logic
{
    public static class RequestSettingsCop
    {
        internal static BraviNo.Rest.DataAccess.RequestSetupDAO setupDao = new BraviNo.Rest.DataAccess.RequestSetupDAO(AppConfig.connectionString);
        internal static BraviNo.Rest.DataAccess.RequestHeadersDAO defHeadersDao = new BraviNo.Rest.DataAccess.RequestHeadersDAO(AppConfig.connectionString);
        /// <summary>
        /// Loaded once at type initialization and matched ignoring case, so header names added to
        /// the table later are not in this map. Names that differ only by case make ToDictionary
        /// throw during that initialization.
        /// </summary>
        public static Dictionary<string, int> allHeaders = new BraviNo.Rest.DataAccess.HttpHeadersDAO(AppConfig.connectionString).FetchAll()
            .ToDictionary(h => h.Name, h => h.ID, StringComparer.CurrentCultureIgnoreCase);

        internal static BraviNo.Rest.DataAccess.HttpHeadersDAO HttpHeadersDao = new BraviNo.Rest.DataAccess.HttpHeadersDAO(AppConfig.connectionString);
        internal static Dictionary<string, int> HttpHeaderIds = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
        internal static IEnumerable<HttpHeadersDTO> HttpHeadersItems = HttpHeadersDao.FetchAll();
        internal static IEnumerator<HttpHeadersDTO> HttpHeadersEnumerator = HttpHeadersItems.SelectMany(d => new HttpHeadersDTO[] { d }).GetEnumerator();

        public static void upsertHeaders(Dictionary<string, string> headers)
        {
            // Upsert default header
            var reqHeaders = defHeadersDao.FetchAll().ToList();
            foreach (var header in headers)
            {
                // Only CR and LF are trimmed from the ends, so "gzip\r\n" becomes "gzip" while
                // surrounding spaces stay.
                var value = header.Value.Trim('\r', '\n');
                // The key is trimmed of whitespace before lookup. A name missing from allHeaders
                // throws KeyNotFoundException, and headers handled earlier in the loop stay
                // written.
                var newDto = new RequestHeadersDTO
                {
                    HttpHeaderID = allHeaders[header.Key.Trim()],
                    HttpHeaderValue = value
                };
                // Matches against the rows read before the loop and those inserted in it, so two
                // names of one header ("Accept", "accept ") keep one row.
                var existing = reqHeaders.Where(d => d.HttpHeaderID == newDto.HttpHeaderID);
                if (existing.Count() == 0)
                {
                    defHeadersDao.Insert(newDto);
                    reqHeaders.Add(newDto);
                }
                else
                {
                    // Only the first row for the header is updated, and extra rows with the same
                    // ID stay unchanged.
                    var ent = existing.First();
                    ent.HttpHeaderValue = value;
                    defHeadersDao.Update(ent);
                }
            }
        }

        public static IEnumerable<RequestHeadersDTO> getCurrentHeaders()
        {
            return defHeadersDao.FetchAll();
        }

        public static void deleteAllDefaultHeaders()
        {
            foreach (var d in defHeadersDao.FetchAll())
            {
                defHeadersDao.DeleteByID(d.ID);
            }
        }

        public static RequestSetupDTO getSetting(string keyName, string appliesTo)
        {
            // Callers pass the short name, for example "Timeout", and the row is found under
            // "Req.Timeout". The result is null when no row matches both key and scope.
            var internalKey = $"Req.{keyName}";
            return setupDao.FetchBy(d =>
                string.Equals(d.ItemKey, internalKey) &&
                string.Equals(d.AppliesTo, appliesTo)).FirstOrDefault();
        }

        internal static string GetRequestValueOrDefault(Dictionary<string, string> d, string keyName, string defaultValue)
        {
            var value = default(string);
            // The dictionary must already use prefixed keys. The default is returned only for a
            // missing key, so a stored null value comes back as null.
            var found = d.TryGetValue($"Req.{keyName}", out value);
            return found ? value : defaultValue;
        }

        public static int upsertReqSetting(string keyName, string value, string appliesTo)
        {
            var internalKey = $"Req.{keyName}";
            var matches = setupDao.FetchBy(d =>
                string.Equals(d.ItemKey, internalKey) &&
                string.Equals(d.AppliesTo, appliesTo));

            if (matches.Count() == 0)
            {
                return setupDao.Insert(new RequestSetupDTO
                {
                    ItemKey = internalKey,
                    ItemValue = value,
                    AppliesTo = appliesTo
                });
            }
            else
            {
                var ent = matches.First();
                ent.ItemValue = value;
                return setupDao.Update(ent);
            }
        }

        /// <summary>
        /// Writes every proxy option under the "Global" scope.
        /// </summary>
        public static void saveProxySetting(ProxyConfig cfg)
        {
            upsertReqSetting("Proxy.AutoDetect", cfg.autoDetectProxy.ToString(), "Global");
            // Stored as the negation of AutoDetect, so the two flags are always opposite.
            // bool.ToString writes "True" or "False".
            upsertReqSetting("Proxy.ManuallySpecify", (!cfg.autoDetectProxy).ToString(), "Global");
            upsertReqSetting("Proxy.Credentials.Username", cfg.UserAccount.user, "Global");
            // The password is encrypted before it is written, while the user name and domain are
            // stored as given.
            upsertReqSetting("Proxy.Credentials.Password", StringEncryptionOps.encryptor.Encrypt(cfg.UserAccount.password), "Global");
            upsertReqSetting("Proxy.Credentials.Domain", cfg.UserAccount.domain, "Global");
            // No proxy address is saved as an empty one.
            upsertReqSetting("Proxy.Url", cfg.proxyUrl?.AbsoluteUri ?? "", "Global");
            upsertReqSetting("Proxy.EnableProxy", cfg.useProxy.ToString(), "Global");
            // A blank or whitespace user name means default credentials: for user "", UseDefault
            // is "True" and Credentials.ManuallySpecify is "False".
            var useDefaultCreds = String.IsNullOrWhiteSpace(cfg.UserAccount.user);
            upsertReqSetting("Proxy.Credentials.UseDefault", useDefaultCreds.ToString(), "Global");
            upsertReqSetting("Proxy.Credentials.ManuallySpecify", (!useDefaultCreds).ToString(), "Global");
        }
    }

    public static class SettingKeys
    {
        public static readonly string timeout = "Timeout";
        public static readonly string followRedirects = "FollowRedirects";
        public static readonly string maxRedirects = "MaxRedirects";

        public static string getInternal(string keyName)
        {
            return $"Req.{keyName}";
        }
    }
}
