/*
 * Sends real HTTP calls through RestCop.RestCall to a LocalServer and checks what arrives: method,
 * target, headers, form and multipart bodies, basic auth, cookies, proxy routing and
 * request-changing scripts. It also covers the SDK call path and refusals of bad input. Each test
 * gets a fresh server and a ClientConfig with a unique AppliesTo, so messages on the shared
 * RestBus can be told apart. Tests change cfg first to switch a feature on, then Call points
 * cfg.Url at the target, runs the call and returns it. Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Run;
using BraviNo.Rest.Sdk;
using RestSharp;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class HttpCallTests : IDisposable
    {
        readonly LocalServer server = new LocalServer();
        /// <summary>
        /// The unique AppliesTo lets bus messages and script headers be matched to this test;
        /// FollowRedirects is on for every call.
        /// </summary>
        readonly ClientConfig cfg = new ClientConfig { AppliesTo = Wait.Unique("tab"), FollowRedirects = true };

        public HttpCallTests()
        {
            // xUnit creates a new instance for each test, so this setup runs before each test's
            // calls.
            Initialization.exec();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Headers and files default to empty collections, so each test passes only what it needs.
        /// </summary>
        RestCop.RestCall Call(string path, Method method, string body = "", bool nameValue = false,
            Dictionary<string, string> headers = null, List<Tuple<string, string>> files = null, string script = "")
        {
            // The one cfg object is shared by every call in a test, so each call overwrites Url
            // with its own absolute address.
            cfg.Url = server.Url(path).AbsoluteUri;
            var call = new RestCop.RestCall(server.Url(path), headers ?? new Dictionary<string, string>(), body, nameValue, method, cfg,
                files ?? new List<Tuple<string, string>>(), script);
            // Tests read Response and server.Last right after this returns, so Run has to finish
            // the exchange before returning.
            call.Run();
            return call;
        }

        [Fact]
        public void GetReachesTheServerWithItsHeadersAndComesBack()
        {
            var announced = new List<DataMessage<RequestBundle>>();
            // Collects every RequestBundle message published during the call; leaving the using
            // block ends the subscription before the asserts.
            using (RestBus.listen<DataMessage<RequestBundle>>().Subscribe(announced.Add))
            {
                // LocalServer trims header values, so the leading space in the token does not show
                // at the server.
                var call = Call("/items?id=7", Method.GET, headers: new Dictionary<string, string> { { "X-Token", " abc" }, { "User-Agent", "tester/1.0" } });

                // These values are the server's default answer.
                Assert.Equal(200, (int)call.Response.StatusCode);
                Assert.Equal("hello", call.Response.Content);
                Assert.True(call.elapsed > TimeSpan.Zero);
                Assert.Equal("GET", server.Last.Method);
                // Target is the path and query as written in the request line.
                Assert.Equal("/items?id=7", server.Last.Target);
                Assert.Equal("abc", server.Last.Headers["X-Token"]);
                Assert.Equal("tester/1.0", server.Last.Headers["User-Agent"]);
            }
            // Exactly one message carries this test's AppliesTo as DataID, and its payload Uri is
            // the absolute request URL.
            var bundle = Assert.Single(announced, m => m.DataID == cfg.AppliesTo);
            Assert.Equal(server.Url("/items?id=7").AbsoluteUri, bundle.Payload.Uri);
        }

        [Fact]
        public void PostSendsNameValuePairsAsFormFields()
        {
            // "city = Oslo" has spaces around '=', "broken" has none, and two values contain '='.
            // The expected body trims the spaces, drops the line without '=', splits at the first
            // '=' only, and percent-encodes the rest as %3D.
            Call("/form", Method.POST, "name=bob\r\ncity = Oslo\r\nbroken\r\ntoken=abc==\r\nfilter=state=open", nameValue: true);

            Assert.Equal("POST", server.Last.Method);
            Assert.StartsWith("application/x-www-form-urlencoded", server.Last.Headers["Content-Type"]);
            Assert.Equal("name=bob&city=Oslo&token=abc%3D%3D&filter=state%3Dopen", server.Last.Body);
        }

        [Fact]
        public void PutSendsARawBodyAndAFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Wait.Unique("upload") + ".txt");
            File.WriteAllText(file, "file-content");

            // With a file attached, the request is multipart and the raw JSON body travels as a
            // part beside the file.
            Call("/doc", Method.PUT, "{\"a\":1}", files: new List<Tuple<string, string>> { Tuple.Create("attachment", file) });

            Assert.Equal("PUT", server.Last.Method);
            Assert.StartsWith("multipart/form-data", server.Last.Headers["Content-Type"]);
            Assert.Contains("{\"a\":1}", server.Last.Body);
            // The file part is named after the tuple's first item.
            Assert.Contains("name=\"attachment\"", server.Last.Body);
            Assert.Contains("file-content", server.Last.Body);
        }

        [Fact]
        public void RawBodyIsSentWithItsContentType()
        {
            // The caller's Content-Type header sets the body's type, and the body is sent
            // unchanged.
            Call("/raw", Method.POST, "<a>1</a>", headers: new Dictionary<string, string> { { "Content-Type", "application/xml" } });

            Assert.Equal("<a>1</a>", server.Last.Body);
            Assert.StartsWith("application/xml", server.Last.Headers["Content-Type"]);
        }

        [Fact]
        public void BasicAuthenticationSendsTheDecryptedAccount()
        {
            cfg.AuthenticationMode = AuthMode.Basic;
            // The password is stored encrypted, so the call must decrypt it before building the
            // header.
            cfg.BasicAuthentication = new BasicAuthDTO { Username = "ann", Password = StringEncryptionOps.encryptor.Encrypt("s3cret") };

            Call("/secure", Method.GET);

            // Standard basic scheme: "Basic " plus Base64 of the UTF-8 text "user:password".
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("ann:s3cret")), server.Last.Headers["Authorization"]);
        }

        [Fact]
        public void ConfiguredCookiesAreSent()
        {
            // The cookie is scoped to the loopback host and root path and expires a day ahead, so
            // it still applies when sent.
            var cookie = new RestResponseCookie { Name = "session", Value = "42", Domain = "127.0.0.1", Path = "/", Expires = DateTime.Now.AddDays(1) };
            // print turns the cookie into its stored text form; IncludeInRequest marks it for
            // sending.
            cfg.Cookies = new[] { new CookieDTO { Name = "session", Cookie = CookieParser.print(cookie), IncludeInRequest = true } };

            Call("/with-cookie", Method.GET);

            // Only name=value reaches the Cookie header; domain, path and expiry are not sent.
            Assert.Equal("session=42", server.Last.Headers["Cookie"]);
        }

        [Fact]
        public void ConfiguredProxyReceivesTheRequest()
        {
            // A second LocalServer acts as the proxy.
            using (var proxy = new LocalServer())
            {
                cfg.EnableProxy = true;
                cfg.ProxyConfig = new ProxyConfig(true, false, false, proxy.Url("/"), "pu", "pp", "");

                Call("/via-proxy", Method.GET);

                // Through a proxy the request line carries the absolute URL, so the proxy's Target
                // is the real server's full address.
                Assert.Equal(server.Url("/via-proxy").AbsoluteUri, proxy.Last.Target);
                // The real server gets nothing; the proxy does not forward.
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void ScriptChangesTheRequestThatGoesOut()
        {
            // Python-syntax script that adds a header through httpReq and sets its Uri to /moved,
            // built from the server's absolute address.
            var script = $"from System import Uri\nhttpReq.AddHeader('X-Script', 'yes')\nhttpReq.Uri = Uri('{server.Url("/moved")}')\n";

            var errors = new List<Exception>();
            // Any exception published on the bus during the call would mean the script failed, so
            // the list must stay empty.
            using (RestBus.listen<Exception>().Subscribe(errors.Add))
                Call("/original", Method.GET, script: script);
            Assert.Empty(errors);

            // The request went to the URI the script set, not to the one passed to Call.
            Assert.Equal("/moved", server.Last.Target);
            Assert.Equal("yes", server.Last.Headers["X-Script"]);

            // The moved call keeps the call's settings and its files.
            cfg.AuthenticationMode = AuthMode.Basic;
            cfg.BasicAuthentication = new BasicAuthDTO { Username = "ann", Password = StringEncryptionOps.encryptor.Encrypt("s3cret") };
            var file = Path.Combine(Path.GetTempPath(), Wait.Unique("upload") + ".txt");
            File.WriteAllText(file, "file-content");
            // The same script runs on a POST carrying basic auth and a file.
            Call("/original", Method.POST, files: new List<Tuple<string, string>> { Tuple.Create("attachment", file) }, script: script);
            Assert.Equal("/moved", server.Last.Target);
            Assert.StartsWith("Basic ", server.Last.Headers["Authorization"]);
            Assert.Contains("file-content", server.Last.Body);
        }

        [Fact]
        public void ScriptRunsOnEachCallsOwnRequest()
        {
            // The header value is this instance's unique AppliesTo, so it cannot come from another
            // test.
            var script = "httpReq.AddHeader('X-Run', '" + cfg.AppliesTo + "')";

            Call("/first", Method.GET, script: script);
            Call("/second", Method.GET, script: script);

            // The server got exactly these two requests, in this order.
            Assert.Equal(new[] { "/first", "/second" }, server.Requests.Select(r => r.Target));
            // The header is also on the second request, so the script ran again for that call.
            Assert.Equal(cfg.AppliesTo, server.Last.Headers["X-Run"]);
        }

        [Fact]
        public void FailingScriptIsReportedAndTheRequestGoesOutUnchanged()
        {
            var errors = new List<Exception>();
            using (RestBus.listen<Exception>().Subscribe(errors.Add))
            {
                // The raised message includes the unique AppliesTo, so the error found below
                // belongs to this test.
                Call("/unchanged", Method.GET, script: "raise ValueError('broken " + cfg.AppliesTo + "')");
            }
            // The script failure reaches the RestBus as an Exception whose message contains the
            // script's text.
            Assert.Contains(errors, e => e.Message.Contains("broken " + cfg.AppliesTo));
            // The request still goes out to its original path.
            Assert.Equal("/unchanged", server.Last.Target);
        }

        [Fact]
        public void SdkCallGivesTheSameAnswer()
        {
            server.Respond = r => (201, "made", new string[0]);
            // Builds the SDK request directly with cfg and an absolute Uri, without the Call
            // helper.
            var req = new HttpReq(new RestRequest(Method.POST), cfg) { Uri = server.Url("/sdk") };
            req.AddHeader("X-Sdk", "1");

            var resp = RestSdk.Call(req);

            Assert.Equal(201, (int)resp.StatusCode);
            // 201 counts as successful.
            Assert.True(resp.IsSuccessful);
            Assert.Equal("made", resp.Content);
            Assert.Equal("POST", server.Last.Method);
            Assert.Equal("1", server.Last.Headers["X-Sdk"]);
        }

        [Fact]
        public void InvalidInputsAreRefused()
        {
            // setup refuses a relative URI with this exact message.
            Assert.Equal("Uri must be Absolute!", Assert.Throws<Exception>(() => RestCop.setup(new Uri("/relative", UriKind.Relative), Method.GET)).Message);
            var missing = Path.Combine(Path.GetTempPath(), Wait.Unique("missing"));
            // For POST, the refusal names the missing path.
            Assert.Equal("File does not exist: " + missing, Assert.Throws<Exception>(() => RestCop.addFile(new RestRequest(Method.POST), "f", missing)).Message);
            // For GET the method message comes back even though the file is also missing, so the
            // method is checked before the file.
            Assert.Equal("Only PUT and POST methods can send files.", Assert.Throws<Exception>(() => RestCop.addFile(new RestRequest(Method.GET), "f", missing)).Message);
            Assert.Equal("MERGE is not supported!", Assert.Throws<Exception>(() => HttpHelper.convertMethod("MERGE")).Message);
        }
    }
}
