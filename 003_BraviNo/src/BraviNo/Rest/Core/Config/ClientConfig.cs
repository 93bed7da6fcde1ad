/*
 * Builds the connection settings for one request target from saved settings. The parameterless
 * constructor reads the global proxy entries into a ProxyConfig. The two-argument constructor
 * chains to it, then resolves timeout, redirects, authentication mode, basic and Windows accounts,
 * a client certificate and cookies for the given appliesTo name and url. Most values fall back
 * from the appliesTo name to the global settings when the target has none of its own, but the
 * certificate lookup has no such fallback. The pick helper does this two-step lookup for account
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dependencies;
using Microsoft.FSharp.Core;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Core.Config
{
    [Serializable]
    public class ProxyConfig
    {
        internal bool useProxy;
        internal System.Uri proxyUrl;
        internal bool useDefaultCred;
        /// <summary>
        /// Holds the password as given; ClientConfig passes it in already decrypted.
        /// </summary>
        internal string proxyUser;
        internal string proxyPassword;
        internal string proxyDomain;
        internal bool autoDetectProxy;

        public ProxyConfig()
        {
        }

        public ProxyConfig(bool useProxy, bool autoDetect, bool useDefaultCred, System.Uri url, string user, string password, string domain)
        {
            this.useProxy = useProxy;
            this.autoDetectProxy = autoDetect;
            this.useDefaultCred = useDefaultCred;
            this.proxyUrl = url;
            this.proxyUser = user;
            this.proxyPassword = password;
            this.proxyDomain = domain;
        }

        public bool UseProxy => useProxy;
        public bool AutoDetectProxy => autoDetectProxy;
        public System.Uri Url => proxyUrl;
        /// <summary>
        /// Builds a new UserAccount from the three credential fields on each read, so a change to
        /// those fields shows in the next read.
        /// </summary>
        public UserAccount UserAccount => new UserAccount(proxyUser, proxyPassword, proxyDomain);
        public bool UseDefaultCredentials => useDefaultCred;
    }

    [Serializable]
    public class ClientConfig
    {
        internal string targetUrl;
        /// <summary>
        /// The appliesTo name the settings were looked up under, not a url.
        /// </summary>
        internal string target;
        internal int timeout;
        internal ProxyConfig proxyConfig;
        internal bool enableProxy;
        internal AuthMode authMode;
        internal CookieDTO[] cookies;
        internal WindowsAuthDTO winAuth;
        internal BasicAuthDTO basicAuth;
        internal X509CertDTO x509Cert;
        /// <summary>
        /// Nullable; whatever RequestSettingResolver.GetMaxRedirects returns, null included, is
        /// stored as is.
        /// </summary>
        internal int? maxRedirect;
        internal bool followRedirect;

        public bool FollowRedirects { get { return this.followRedirect; } set { this.followRedirect = value; } }
        public int? MaxRedirects { get { return this.maxRedirect; } set { this.maxRedirect = value; } }
        public string Url { get { return this.targetUrl; } set { this.targetUrl = value; } }
        public string AppliesTo { get { return this.target; } set { this.target = value; } }
        public int Timeout { get { return this.timeout; } set { this.timeout = value; } }
        public bool EnableProxy { get { return this.enableProxy; } set { this.enableProxy = value; } }
        public ProxyConfig ProxyConfig { get { return this.proxyConfig; } set { this.proxyConfig = value; } }
        public CookieDTO[] Cookies { get { return this.cookies; } set { this.cookies = value; } }
        public BasicAuthDTO BasicAuthentication { get { return this.basicAuth; } set { this.basicAuth = value; } }
        public X509CertDTO X509Certificates { get { return this.x509Cert; } set { this.x509Cert = value; } }
        public WindowsAuthDTO WindowsAuthentication { get { return this.winAuth; } set { this.winAuth = value; } }
        public AuthMode AuthenticationMode { get { return this.authMode; } set { this.authMode = value; } }

        /// <summary>
        /// The saved proxy, which holds for every target.
        /// </summary>
        public ClientConfig()
        {
            // Reads a proxy setting from the global scope only, so the proxy is the same for every
            // target; a missing setting gives null through the ?. operator.
            string value(string key) => RequestSettingsCop.getSetting("Proxy." + key, AppConstants.AppliesToGlobal)?.ItemValue;
            // A missing or unparsable value counts as false: "True" gives true, while null or
            // "yes" gives false.
            bool flag(string key) => bool.TryParse(value(key), out var b) && b;
            var url = value("Url");
            // The same flag is stored here and again as the proxy's UseProxy.
            this.enableProxy = flag("EnableProxy");
            // An empty or missing url leaves Url null; any other value must be an absolute URI or
            // the Uri constructor throws. The password setting goes through Decrypt before it is
            // stored.
            this.proxyConfig = new ProxyConfig(this.enableProxy, flag("AutoDetect"), flag("Credentials.UseDefault"),
                string.IsNullOrEmpty(url) ? null : new Uri(url), value("Credentials.Username"),
                StringEncryptionOps.encryptor.Decrypt(value("Credentials.Password")), value("Credentials.Domain"));
        }

        /// <summary>
        /// What is saved for the target: each item for appliesTo, else the global one, and the
        /// accounts and authentication mode for the url's "host:port" scope.
        /// </summary>
        public ClientConfig(string appliesTo, string url) : this()
        {
            // The proxy fields are already set here, because this() runs first.
            this.target = appliesTo;
            this.targetUrl = url;
            // A null or relative url throws here, before any target setting is read.
            var uri = new Uri(url);
            // Account scope is host and port only: an https url with host h and no explicit port
            // gives "h:443", since Uri.Port fills in the scheme's default port.
            var scope = uri.Host + ":" + uri.Port;
            var global = AppConstants.AppliesToGlobal;
            // Gives the scope to read a key from, not the value: appliesTo when that target has
            // its own entry for the key, else the global scope.
            string own(string key) => RequestSettingsCop.getSetting(key, appliesTo) != null ? appliesTo : global;

            // Each of the three settings falls back on its own, so a target may own its timeout
            // but take its redirect settings from global.
            this.timeout = RequestSettingResolver.GetTimeout(own(SettingKeys.timeout));
            this.followRedirect = RequestSettingResolver.GetFollowRedirects(own(SettingKeys.followRedirects));
            this.maxRedirect = RequestSettingResolver.GetMaxRedirects(own(SettingKeys.maxRedirects));
            // Same fallback as own, but looked up under the host:port scope as well as the target.
            this.authMode = ClientAuthModeCop.getAuthMode(scope, appliesTo) != null
                ? ClientAuthModeCop.getAuthModeEnum(scope, appliesTo) : ClientAuthModeCop.getAuthModeEnum(scope, global);
            // Basic and Windows accounts share pick; the lambda builds a fresh appliesTo filter
            // for each scope name that pick tries.
            this.basicAuth = pick(BasicAuthServices.BasicAuthDao.FetchAll(), new RequestSettingResolver.BasicAuthUriFilter(uri),
                new RequestSettingResolver.BasicAuthDefaultFilter(), a => new RequestSettingResolver.BasicAuthAppliesToFilter(a), appliesTo);
            this.winAuth = pick(WindowsAuthServices.WindowsAuthDao.FetchAll(), new RequestSettingResolver.WindowsAuthUriFilter(uri),
                new RequestSettingResolver.WindowsAuthDefaultFilter(), a => new RequestSettingResolver.WindowsAuthAppliesToFilter(a), appliesTo);
            // The certificate is matched on appliesTo only, with no global fallback; it is null
            // when none matches.
            this.x509Cert = X509CertServices.X509CertDao.FetchBy(new RequestSettingResolver.X509CertAppliesToFilter(appliesTo).Invoke).FirstOrDefault();
            // This runs last because the filter is handed this object and reads the fields set
            // above, such as the url.
            this.cookies = CookieMonster.cookieDao.FetchBy(new RequestSettingResolver.CookieBaseUrlFilter { config = this }.Invoke).ToArray();
        }

        /// <summary>
        /// The account for the scope under appliesTo, else under the global settings; the one
        /// marked default wins.
        /// </summary>
        static T pick<T>(IEnumerable<T> all, FSharpFunc<T, bool> inScope, FSharpFunc<T, bool> isDefault, Func<string, FSharpFunc<T, bool>> appliesTo, string target) where T : class
        {
            // Tries the target first and the global scope second; the first scope with any match
            // decides, even if a later scope also has accounts.
            foreach (var a in new[] { target, AppConstants.AppliesToGlobal })
            {
                // ToList fixes the matches so they can be both searched and indexed; all is
                // enumerated again for the second scope.
                var found = all.Where(d => appliesTo(a).Invoke(d) && inScope.Invoke(d)).ToList();
                if (found.Count > 0)
                {
                    // Example: with two matches where the second is marked default, the second is
                    // returned; with no default, the first in FetchAll order wins.
                    return found.FirstOrDefault(isDefault.Invoke) ?? found[0];
                }
            }
            // With no account in either scope, the property stays null.
            return null;
        }
    }
}
