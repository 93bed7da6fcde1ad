/*
 * Checks that saved settings reach outgoing requests. This covers default headers, timeout, max
 * redirects, basic accounts with their auth mode, proxy, response cookies and client certificate
 * criteria, plus the settings grid and URI history. Each test gets its own LocalServer and a
 * unique tab name that serves as the AppliesTo scope, so rows saved under one tab do not match
 * another test's. Send builds a ClientConfig from that tab and the target URL, which is how
 * tab-scoped settings are picked up. Dispose stops the server after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BraviNo.Core.Extensions;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Run;
using RestSharp;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test has its own server and tab.
        /// </summary>
        readonly LocalServer server = new LocalServer();
        readonly string tab = Wait.Unique("tab");

        public SettingsTests()
        {
            Initialization.exec();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Sends a GET to the path, with no headers when none are given, under this test's tab, and
        /// returns the response from the finished call.
        /// </summary>
        IRestResponse Send(string path, Dictionary<string, string> headers = null)
        {
            var url = server.Url(path);
            var call = new RestCop.RestCall(url, headers ?? new Dictionary<string, string>(), "", false, Method.GET,
                new ClientConfig(tab, url.AbsoluteUri), new List<Tuple<string, string>>(), "");
            call.Run();
            return call.Response;
        }

        [Fact]
        public void SavedDefaultHeaderAndTimeoutAreUsed()
        {
            // The saved value ends in CR LF, yet the server is expected to receive it without
            // them.
            RequestSettingsCop.upsertHeaders(new Dictionary<string, string> { { "Accept", "application/x-" + tab + "\r\n" } });
            RequestSettingsCop.upsertReqSetting(SettingKeys.timeout, "400", tab);
            // allHeaders maps names to IDs; inverting it turns the saved rows, which hold only
            // IDs, back into header names.
            var names = RequestSettingsCop.allHeaders.ToDictionary(h => h.Value, h => h.Key);
            var defaults = RequestSettingsCop.getCurrentHeaders().ToDictionary(h => names[h.HttpHeaderID], h => h.HttpHeaderValue);

            Send("/defaults", defaults);
            Assert.Equal("application/x-" + tab, server.Last.Headers["Accept"]);

            // The server now waits 1500 ms, well past the 400 ms timeout saved above, so the call
            // must time out.
            server.Respond = r => { Thread.Sleep(1500); return (200, "late", new string[0]); };
            Assert.Equal(400, new ClientConfig(tab, server.Url("/").AbsoluteUri).Timeout);
            Assert.Equal(ResponseStatus.TimedOut, Send("/slow").ResponseStatus);
        }

        [Fact]
        public void BlankMaxRedirectsSendsAsWithNoSetting()
        {
            // A blank max-redirects value reads back as null, and a request still completes with
            // it.
            RequestSettingsCop.upsertReqSetting(SettingKeys.maxRedirects, "", tab);
            Assert.Null(new ClientConfig(tab, server.Url("/").AbsoluteUri).MaxRedirects);
            Assert.Equal(ResponseStatus.Completed, Send("/redirects").ResponseStatus);
        }

        [Fact]
        public void DeletingDefaultHeadersRemovesEverySavedOne()
        {
            RequestSettingsCop.upsertHeaders(new Dictionary<string, string> { { "Accept", "text/plain" }, { "User-Agent", tab } });
            RequestSettingsCop.deleteAllDefaultHeaders();
            Assert.Empty(RequestSettingsCop.getCurrentHeaders());
        }

        [Fact]
        public void SavedBasicAccountIsUsedInBasicMode()
        {
            // Accounts and auth mode are scoped to the server's host and port.
            var scope = "127.0.0.1:" + server.Port;
            // Saving a second time for the same user, scope and tab leaves one row, and that row
            // has the later password.
            BasicAuthCop.upsertAccount("ann", "first", false, scope, tab);
            BasicAuthCop.upsertAccount("ann", "s3cret", true, scope, tab);
            // A saved account alone adds no Authorization header until the auth mode is set to
            // Basic.
            Send("/anonymous");
            Assert.False(server.Last.Headers.ContainsKey("Authorization"));

            ClientAuthModeCop.upsertAuthMode(AuthMode.Basic, scope, tab);
            Send("/basic");

            // Basic auth is the Base64 of the UTF-8 text "user:password".
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("ann:s3cret")), server.Last.Headers["Authorization"]);
            Assert.Single(BasicAuthCop.getAllUsersRaw(), a => a.AppliesTo == tab);
        }

        [Fact]
        public void SavedProxyReceivesTheRequest()
        {
            using (var proxy = new LocalServer())
            {
                try
                {
                    // The proxy address is the second server, and the credentials must read back
                    // unchanged.
                    RequestSettingsCop.saveProxySetting(new ProxyConfig(true, false, false, proxy.Url("/"), "pu", "pp", "dom"));
                    var saved = new ClientConfig().ProxyConfig;
                    Assert.Equal(("pu", "pp", "dom"), (saved.UserAccount.Username, saved.UserAccount.Password, saved.UserAccount.Domain));

                    Send("/proxied");

                    // The proxy receives the full absolute URI of the real target as its request
                    // target.
                    Assert.Equal(server.Url("/proxied").AbsoluteUri, proxy.Last.Target);
                    Assert.Empty(server.Requests);
                }
                finally
                {
                    // The proxy setting is read without a tab, so it affects every later test.
                    // This resets it using the same arguments that ProxyOffWithNoAddressIsSaved
                    // shows read back with EnableProxy false.
                    RequestSettingsCop.saveProxySetting(new ProxyConfig(false, false, true, proxy.Url("/"), "", "", ""));
                }
            }
        }

        [Fact]
        public void SettingsGridListsOneGlobalRowPerKey()
        {
            // The same key is saved once globally and once for the tab, and the grid shows a
            // single row holding the global value.
            SettingsCop.upsertReqSetting(tab, "global", AppConstants.AppliesToGlobal);
            SettingsCop.upsertReqSetting(tab, "own", tab);
            Assert.Equal("global", SettingsCop.getCurrentSettings().Single(s => s.ItemKey == tab).ItemValue);
        }

        [Fact]
        public void ProxyOffWithNoAddressIsSaved()
        {
            RequestSettingsCop.saveProxySetting(new ProxyConfig(false, false, true, null, "", "", ""));
            var saved = new ClientConfig();
            Assert.False(saved.EnableProxy);
            Assert.Null(saved.ProxyConfig.Url);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // a session cookie
        public void ResponseCookiesAreStoredForTheAddressAndSentAgain(bool withExpiry)
        {
            // The expiry is in RFC 1123 form; the other case sends a session cookie with no
            // expiry.
            var expires = withExpiry ? "; Expires=" + DateTime.UtcNow.AddDays(1).ToString("R") : "";
            server.Respond = r => (200, "ok", new[] { $"Set-Cookie: {tab}=abc; Path=/{expires}" });
            var url = server.Url("/login");
            var first = Send("/login");
            // The test itself publishes the response on RestBus as a ResponseInfo for the tab and
            // URL. The cookie is stored some time after that, hence the polling.
            RestBus.send(new DataMessage<ResponseInfo>("test") { Payload = new ResponseInfo { AppliesTo = tab, Url = url.AbsoluteUri, Response = first } });

            Assert.True(Wait.For(() => CookieMonster.getCookie(url.GetBaseUrl(), tab, "/") != null));
            // A stored cookie is marked to be sent with later requests.
            Assert.True(CookieMonster.getCookie(url.GetBaseUrl(), tab, "/").IncludeInRequest);

            server.Respond = r => (200, "ok", new string[0]);
            Send("/next");
            // The next request to the same server under the tab carries the stored cookie.
            Assert.Contains(tab + "=abc", server.Last.Headers["Cookie"]);
        }

        [Fact]
        public void SavedCertificateCriteriaReachTheClient()
        {
            // A throwaway self-signed certificate, valid from yesterday to tomorrow, is added to
            // the current user's personal store so a thumbprint search can find it.
            using (var rsa = System.Security.Cryptography.RSA.Create(2048))
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                var cert = new CertificateRequest("CN=" + tab, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                try
                {
                    X509CertCop.upsertX509SearchCriteria(StoreName.My, StoreLocation.CurrentUser, X509FindType.FindByThumbprint, cert.Thumbprint, false, true, false);
                    var cfg = new ClientConfig(tab, server.Url("/").AbsoluteUri);

                    // setupX509Cert looks the certificate up using the saved criteria and attaches
                    // it to the client.
                    var client = RestCop.setupX509Cert(cfg, new RestClient(server.Url("/").AbsoluteUri));

                    Assert.Equal(cert.Thumbprint, cfg.X509Certificates.FindValue);
                    // The thumbprint search must attach exactly one certificate, the one created
                    // above.
                    Assert.Equal(cert.Thumbprint, client.ClientCertificates.Cast<X509Certificate2>().Single().Thumbprint);
                }
                finally
                {
                    // Removes both the certificate and the saved criteria row, so neither outlasts
                    // the test.
                    store.Remove(cert);
                    X509CertCop.delete(X509CertCop.getAll().Single(c => c.FindValue == cert.Thumbprint).ID);
                }
            }
        }

        [Fact]
        public void UriHistoryListsNewestFirstWithoutRepeats()
        {
            var a = server.Url("/a-" + tab);
            var b = server.Url("/b-" + tab);
            UriHistoryCop.save(a);
            UriHistoryCop.save(b);
            // Saving a again moves it ahead of b without listing it twice.
            UriHistoryCop.save(a);
            Assert.Equal(new[] { a.AbsoluteUri, b.AbsoluteUri }, UriHistoryCop.getTop(2).Select(h => h.Uri));

            // A URI that still has an older record ranks by its newest one.
            UriHistoryCop.HistoryDao.Insert(new UriHistoryDTO { Uri = b.AbsoluteUri });
            Assert.Equal(new[] { b.AbsoluteUri, a.AbsoluteUri }, UriHistoryCop.getTop(2).Select(h => h.Uri));
        }
    }
}
