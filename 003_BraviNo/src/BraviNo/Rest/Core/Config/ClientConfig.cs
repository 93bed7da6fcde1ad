using System;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Core.Config
{
    /// <summary>
    /// Marked serializable so a whole ClientConfig, which holds one of these, can be serialized
    /// with it.
    /// </summary>
    [Serializable]
    public class ProxyConfig
    {
        internal bool useProxy;
        internal System.Uri proxyUrl;
        internal bool useDefaultCred;
        internal string proxyUser;
        internal string proxyPassword;
        internal string proxyDomain;
        internal bool autoDetectProxy;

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
        /// Builds a new UserAccount on every read, so changes to the returned object are not kept
        /// in this config.
        /// </summary>
        public UserAccount UserAccount => new UserAccount(proxyUser, proxyPassword, proxyDomain);
        public bool UseDefaultCredentials => useDefaultCred;
    }

    /// <summary>
    /// Settings for one client target; every property reads and writes its field directly, with no
    /// validation.
    /// </summary>
    [Serializable]
    public class ClientConfig
    {
        internal string targetUrl;
        internal string target;
        internal int timeout;
        /// <summary>
        /// Kept separate from enableProxy; a proxy can be configured here while EnableProxy stays
        /// false.
        /// </summary>
        internal ProxyConfig proxyConfig;
        internal bool enableProxy;
        internal AuthMode authMode;
        /// <summary>
        /// May be null or empty; consumers should handle both.
        /// </summary>
        internal CookieDTO[] cookies;
        internal WindowsAuthDTO winAuth;
        internal BasicAuthDTO basicAuth;
        internal X509CertDTO x509Cert;
        /// <summary>
        /// Null means no redirect limit was set, which is different from a limit of zero.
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
    }
}
