/*
 * Builds HTTP calls with RestSharp, can let a Python pre-request script rewrite them, then sends
 * them and times them. run picks a path by method. setupHttpCall turns the absolute Uri into a
 * client and a request through setup, then applies the proxy, client certificates, authentication,
 * cookies, timeout, redirect settings, the certificate callback, headers and name=value
 * parameters; POST, PUT and PATCH also get a raw body from setupBody. processScript runs the
 * script on an engine that memoize caches by script text and that threads share under locks; if
 * the script yields an address, moveTo points the call there. execute publishes the request on
 * RestBus, sends it, times it and fills in a missing content length, and RestCall keeps one call's
 * inputs so it can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.FSharp.Core;
using RestSharp;
using BraviNo.Core.PythonScripting;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Sdk;

namespace BraviNo.Rest.Run
{
    /// <summary>
    /// Init receives the RestCall that a strategy works on.
    /// </summary>
    public interface ITestStrategy
    {
        string Name { get; }
        void Init(RestCop.RestCall call);
        void Execute();
        void Stop();
        void ForceStop();
        ValidationState ValidateResponse(IRestResponse response);
        IRestRequest ModifyRequest(IRestRequest request);
    }

    public static partial class RestCop
    {
        /// <summary>
        /// Maps (request wrapper, script text) to an engine and wrapper pair, built once per
        /// distinct script text. The wrapper stored in the pair is the one from the first call with
        /// that script, so processScript puts each call's own wrapper into the engine before it
        /// runs.
        /// </summary>
        private static readonly FSharpFunc<Tuple<HttpReq, string>, Tuple<PythonCore, HttpReq>> cachedEngine =
            memoize(FSharpFunc<Tuple<HttpReq, string>, Tuple<PythonCore, HttpReq>>.FromConverter(
                tupledArg => scriptContainer(tupledArg.Item1, tupledArg.Item2)));

        /// <summary>
        /// Set while certificate errors are to be ignored. Each call's client checks its own
        /// requests with it; null keeps the default validation.
        /// </summary>
        public static RemoteCertificateValidationCallback serverCertificateValidation;

        /// <summary>
        /// Accepts POST only and throws for any other method. RestSharp gives the untyped parameter
        /// GetOrPost type, which also makes setupBody leave the body alone.
        /// </summary>
        public static IRestRequest addPostParameter<T>(IRestRequest request, string key, T value)
        {
            switch (request.Method)
            {
                case Method.POST:
                    return request.AddParameter(key, value);
                default:
                    throw new Exception("Method should be POST");
            }
        }

        /// <summary>
        /// Checks that the file exists when it is attached. A missing file then throws here rather
        /// than when the request is sent. Methods other than POST and PUT throw.
        /// </summary>
        public static IRestRequest addFile(IRestRequest request, string paramName, string file)
        {
            switch (request.Method)
            {
                case Method.POST:
                case Method.PUT:
                    if (File.Exists(file))
                    {
                        return request.AddFile(paramName, file);
                    }
                    throw new Exception(String.Concat("File does not exist: ", file));
                default:
                    throw new Exception("Only PUT and POST methods can send files.");
            }
        }

        public static Tuple<RestClient, RestRequest> setup(Uri uri, Method method)
        {
            if (uri.IsAbsoluteUri)
            {
                string baseUrl;
                switch (uri.Port)
                {
                    case 80:
                        baseUrl = String.Format("{0}://{1}", uri.Scheme, uri.Host);
                        break;
                    default:
                        baseUrl = String.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
                        break;
                }
                // RestSharp moves the query string out of the resource into query-string
                // parameters, so request parameters added later go alongside it.
                var resource = String.Concat(uri.AbsolutePath, uri.Query);
                var client = new RestClient(baseUrl);
                var req = new RestRequest(resource, method);
                return new Tuple<RestClient, RestRequest>(client, req);
            }
            throw new Exception("Uri must be Absolute!");
        }

        internal static IRestRequest addHeader(IRestRequest req, string key, string value)
        {
            // Keys and values are trimmed, so " Accept " and "Accept" add the same header name. A
            // null key or value throws NullReferenceException here.
            return req.AddHeader(key.Trim(), value.Trim());
        }

        /// <summary>
        /// The proxy the config names, or the system's when it is to be detected, with the default
        /// or the configured account.
        /// </summary>
        internal static IWebProxy setupProxy(ClientConfig cfg)
        {
            var p = cfg.ProxyConfig;
            // The false argument means local addresses also go through the named proxy.
            var proxy = p.AutoDetectProxy ? WebRequest.GetSystemWebProxy() : new WebProxy(p.Url, false);
            proxy.Credentials = p.UseDefaultCredentials
                ? CredentialCache.DefaultCredentials
                : new NetworkCredential(p.UserAccount.Username, p.UserAccount.Password, p.UserAccount.Domain);
            return proxy;
        }

        /// <summary>
        /// Basic and Windows modes sign the call with the config's account; stored passwords are
        /// decrypted first.
        /// </summary>
        internal static RestClient setupAuthentication(ClientConfig cfg, IRestRequest req, RestClient client)
        {
            var encryptor = BraviNo.FS.BraviNoHost.Common.StringEncryptionOps.encryptor;
            // Any other mode, or a mode whose section is null, leaves the client's authenticator
            // as it was.
            if (cfg.AuthenticationMode == AuthMode.Basic && cfg.BasicAuthentication != null)
            {
                client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(
                    cfg.BasicAuthentication.Username, encryptor.Decrypt(cfg.BasicAuthentication.Password));
            }
            else if (cfg.AuthenticationMode == AuthMode.Windows && cfg.WindowsAuthentication != null)
            {
                var win = cfg.WindowsAuthentication;
                // The NtlmAuthenticator without arguments uses the process's default credentials.
                // Otherwise the configured account is used, with its password decrypted.
                client.Authenticator = win.UseDefaultCredentials
                    ? new RestSharp.Authenticators.NtlmAuthenticator()
                    : new RestSharp.Authenticators.NtlmAuthenticator(new NetworkCredential(win.Username, encryptor.Decrypt(win.Password), win.Domain));
            }
            return client;
        }

        /// <summary>
        /// Sets the raw body, typed by the Content-Type header (text/plain without one). A request
        /// whose body went out as name=value parameters is left as it is.
        /// </summary>
        internal static IRestRequest setupBody(string reqBody, IRestRequest req)
        {
            // A null or empty body changes nothing. Any GetOrPost parameter, such as those
            // convertNameValue adds for POST and PATCH, means the body was already sent as
            // parameters.
            if (String.IsNullOrEmpty(reqBody) || req.Parameters.Any(p => p.Type == ParameterType.GetOrPost))
            {
                return req;
            }
            // The header is matched case-insensitively, so "content-type: application/json" set
            // through setupHeaders types the body as application/json.
            var contentType = req.Parameters.FirstOrDefault(p => p.Type == ParameterType.HttpHeader && String.Equals(p.Name, "Content-Type", StringComparison.OrdinalIgnoreCase));
            return req.AddParameter(contentType == null ? "text/plain" : contentType.Value.ToString(), reqBody, ParameterType.RequestBody);
        }

        /// <summary>
        /// The engine of a pre-request script, which sees the request as httpReq and the script
        /// log as scriptLog.
        /// </summary>
        internal static Tuple<PythonCore, HttpReq> scriptContainer(HttpReq req, string script)
        {
            // Each new engine gets its own LogSdk. Because engines are cached by script, the log
            // object is shared by every call that runs the same script.
            var variables = new Dictionary<string, object>
            {
                { ScriptingConstants.httpReq, req },
                { ScriptingConstants.scriptLog, new LogSdk() }
            };
            return new Tuple<PythonCore, HttpReq>(new PythonCore(variables, script), req);
        }

        public static IRestRequest setupHeaders(Dictionary<string, string> headers, IRestRequest req)
        {
            // The same dictionary is scanned again in setupHttpCall to copy a User-Agent header
            // onto the client.
            foreach (var header in headers)
            {
                addHeader(req, header.Key, header.Value);
            }
            return req;
        }

        public static RestClient setupX509Cert(ClientConfig cfg, RestClient client)
        {
            if (cfg.X509Certificates != null)
            {
                // The config holds a single certificate query, wrapped in a list so that the
                // search results fill a collection. Enum.Parse is case-sensitive here, and an
                // unknown store, location or find-type name throws ArgumentException.
                var cList = new List<X509CertDTO> { cfg.X509Certificates };
                var certList = cList.Select(c =>
                    X509CertCop.search(
                        (StoreName)Enum.Parse(typeof(StoreName), c.StoreName),
                        (StoreLocation)Enum.Parse(typeof(StoreLocation), c.StoreLocation),
                        (X509FindType)Enum.Parse(typeof(X509FindType), c.FindType),
                        c.FindValue,
                        c.OnlyValidCertificates));
                // Replaces the client's certificate collection. With no certificate config, the
                // client's collection is left unchanged.
                client.ClientCertificates = new X509Certificate2Collection(certList.ToArray());
            }
            return client;
        }

        public static IRestRequest convertNameValue(string reqBody, IRestRequest req)
        {
            // Only GET, POST and PATCH are converted; every other method returns the request
            // unchanged. A null body with one of these methods throws at Split.
            switch (req.Method)
            {
                case Method.GET:
                case Method.POST:
                case Method.PATCH:
                    // Each non-empty line is "key=value"; only the first "=" splits, so values may
                    // contain "=". A line with no "=" is skipped, as is "key=" because empty parts are
                    // dropped. A trailing "\r" from CRLF text is stripped from the value.
                    var parameters = reqBody.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (var s in parameters)
                    {
                        var keyVal = s.Split("=".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                        if (keyVal.Length == 2)
                        {
                            // For example, the line "token = x=1\r" splits into "token " and "
                            // x=1\r", which are added as key "token" and value "x=1".
                            req.AddParameter(keyVal[0].Trim(), keyVal[1].TrimStart().TrimEnd("\r".ToCharArray()));
                        }
                    }
                    break;
            }
            return req;
        }

        public static RestClient setupCookies(CookieDTO[] cookies, RestClient client)
        {
            // Every cookie string is parsed and converted before any is added. A container is
            // created only when there is something to add, so an empty array leaves the client as
            // it is.
            var parsed = Array.ConvertAll(cookies, c => CookieParser.parse(c.Cookie));
            var netCookies = Array.ConvertAll(parsed, c => CookieParser.toNetCookie(c));
            if (netCookies.Length > 0)
            {
                if (client.CookieContainer == null)
                {
                    client.CookieContainer = new CookieContainer();
                }
                foreach (var c in netCookies)
                {
                    client.CookieContainer.Add(c);
                }
            }
            return client;
        }

        public static Tuple<RestClient, IRestRequest> setupHttpCall(Uri uri, Dictionary<string, string> headers, string reqBody, bool reqIsNameValue, Method method, ClientConfig cfg)
        {
            // The order matters. setup must run first because everything after it mutates its
            // client and request, and the headers must be on the request before setupBody looks
            // for Content-Type.
            var clientReq = setup(uri, method);
            IRestRequest req = clientReq.Item2;
            var client = clientReq.Item1;
            if (cfg.EnableProxy)
            {
                client.Proxy = setupProxy(cfg);
            }
            client = setupX509Cert(cfg, client);
            client = setupAuthentication(cfg, req, client);
            client = setupCookies(cfg.Cookies ?? new CookieDTO[0], client);
            client.Timeout = cfg.Timeout;
            client.FollowRedirects = cfg.FollowRedirects;
            client.MaxRedirects = cfg.MaxRedirects;
            // The static callback is read once, when the call is built. Setting or clearing it
            // later affects only calls built after that.
            client.RemoteCertificateValidationCallback = serverCertificateValidation;
            req = setupHeaders(headers, req);
            req = reqIsNameValue ? convertNameValue(reqBody, req) : req;
            foreach (var header in headers)
            {
                // The key is lowercased and trimmed, so "User-Agent " matches. If several keys
                // match in different cases, the one enumerated last sets the client's agent.
                if (String.Equals(header.Key.ToLowerInvariant().Trim(), "user-agent"))
                {
                    client.UserAgent = header.Value;
                }
            }
            return new Tuple<RestClient, IRestRequest>(client, req);
        }

        internal static Tuple<IRestResponse, IRestRequest, TimeSpan> execute(RestClient client, ClientConfig cfg, IRestRequest req)
        {
            // The bundle carries the final URL, built after any script rewrite. It is published
            // before sending, and startTime is taken after the publish, so bus time is not counted
            // in the elapsed time.
            var reqBundle = new RequestBundle(client.BuildUri(req), cfg, req);
            var dataMsg = new DataMessage<RequestBundle>("RestCop");
            dataMsg.Payload = reqBundle;
            dataMsg.DataID = cfg.AppliesTo;
            RestBus.send<DataMessage<RequestBundle>>(dataMsg);
            var startTime = DateTime.UtcNow;
            var response = client.Execute(req);

            // A negative length means it was not known. The Content-Length header is looked up by
            // exact, case-sensitive name, and without it the received byte count is used instead.
            if (response.ContentLength < 0L)
            {
                var lengthHeader = response.Headers.FirstOrDefault(t => String.Equals(t.Name, "Content-Length"));
                if (lengthHeader == null)
                {
                    response.ContentLength = response.RawBytes.LongLength;
                }
                else
                {
                    response.ContentLength = Convert.ToInt64(lengthHeader.Value);
                }
            }

            // Elapsed covers Execute plus the length fill-in.
            return new Tuple<IRestResponse, IRestRequest, TimeSpan>(response, req, DateTime.UtcNow - startTime);
        }

        internal static FSharpFunc<Tuple<TArg, string>, TResult> memoize<TArg, TResult>(FSharpFunc<Tuple<TArg, string>, TResult> f)
        {
            // The cache lives as long as the returned function and is never emptied. Its reads
            // and writes are locked, as a load test's users call it at once.
            var cache = new Dictionary<string, TResult>();
            return FSharpFunc<Tuple<TArg, string>, TResult>.FromConverter(tupledArg =>
            {
                // The key is the script's text, and the first tuple item plays no part in the
                // lookup. A later call with the same script gets the pair built on the first call.
                var key = tupledArg.Item2;
                TResult v;
                lock (cache)
                {
                    if (cache.TryGetValue(key, out v))
                    {
                        return v;
                    }
                    // f runs inside the lock. Two callers with the same new script therefore build
                    // one engine, but every lookup, for any script, waits while an engine is
                    // built.
                    v = f.Invoke(tupledArg);
                    cache[key] = v;
                    return v;
                }
            });
        }

        /// <summary>
        /// Exposes the same cached function, so every caller shares one cache.
        /// </summary>
        public static FSharpFunc<Tuple<HttpReq, string>, Tuple<PythonCore, HttpReq>> engineCache
        {
            get { return cachedEngine; }
        }

        /// <summary>
        /// Returns whether a script was present, the request to send, and any address the script
        /// set. A blank or whitespace script returns false with the request and no address.
        /// </summary>
        internal static Tuple<bool, IRestRequest, Uri> processScript(IRestRequest req, ClientConfig cfg, string script)
        {
            if (!String.IsNullOrWhiteSpace(script))
            {
                var httpReq = new HttpReq(req, cfg);
                try
                {
                    var engine = engineCache.Invoke(new Tuple<HttpReq, string>(httpReq, script));
                    var pythonCore = engine.Item1;
                    // The cached engine serves every call with this script, so it is handed this
                    // call's wrapper, one call at a time.
                    lock (pythonCore)
                    {
                        pythonCore.variables[ScriptingConstants.httpReq] = httpReq;
                        pythonCore.RunScript();
                    }
                    // The request and address are whatever the wrapper holds after the script has
                    // run. A non-null address makes run call moveTo.
                    return new Tuple<bool, IRestRequest, Uri>(true, httpReq.Request, httpReq.Uri);
                }
                catch (Exception ex)
                {
                    // A failing script is reported on RestBus and does not stop the call. The flag
                    // stays true, and the request given in is returned with no address.
                    RestBus.send<Exception>(ex);
                    return new Tuple<bool, IRestRequest, Uri>(true, req, null);
                }
            }
            return new Tuple<bool, IRestRequest, Uri>(false, req, null);
        }

        /// <summary>
        /// Points the call at the address a script supplied: only its path and query are copied
        /// into the request, and the call's client is pointed at its host, keeping the proxy,
        /// certificates, cookies, timeout and redirect settings.
        /// </summary>
        internal static void moveTo(Uri scriptUri, Method method, RestClient client, IRestRequest req)
        {
            // setup is used only to split the new address, and its client is discarded. A relative
            // script address throws there.
            var target = setup(scriptUri, method);
            req.Resource = target.Item2.Resource;
            // The new address's query parameters replace the old address's.
            req.Parameters.RemoveAll(p => p.Type == ParameterType.QueryString);
            req.Parameters.AddRange(target.Item2.Parameters);
            // The existing client is kept, so its proxy, certificates, cookies and authenticator
            // now apply to the new host.
            client.BaseUrl = target.Item1.BaseUrl;
        }

        public static Tuple<IRestResponse, IRestRequest, TimeSpan> run(Uri uri, Dictionary<string, string> headers, string reqBody, bool reqIsNameValue, Method method, ClientConfig cfg, List<Tuple<string, string>> files, string script)
        {
            switch (method)
            {
                case Method.GET:
                case Method.DELETE:
                case Method.HEAD:
                case Method.OPTIONS:
                {
                    // GET, DELETE, HEAD and OPTIONS get no raw body, though GET still gets
                    // name=value parameters from setupHttpCall.
                    var clientReq = setupHttpCall(uri, headers, reqBody, reqIsNameValue, method, cfg);
                    var client = clientReq.Item1;
                    var scriptResult = processScript(clientReq.Item2, cfg, script);
                    var req = scriptResult.Item2;
                    var scriptUri = scriptResult.Item3;
                    if (scriptUri != null)
                    {
                        moveTo(scriptUri, method, client, req);
                    }
                    return execute(client, cfg, req);
                }
                case Method.POST:
                case Method.PUT:
                case Method.PATCH:
                {
                    var clientReq = setupHttpCall(uri, headers, reqBody, reqIsNameValue, method, cfg);
                    var client = clientReq.Item1;
                    // The body is set before the script runs, so the script sees and can alter it.
                    var scriptResult = processScript(setupBody(reqBody, clientReq.Item2), cfg, script);
                    var req = scriptResult.Item2;
                    var scriptUri = scriptResult.Item3;
                    if (scriptUri != null)
                    {
                        moveTo(scriptUri, method, client, req);
                    }
                    // Files are attached whether or not the script changed the address.
                    foreach (var file in files)
                    {
                        // Files are attached after the script, so the script never sees them. They
                        // are not checked for existence here, unlike in addFile.
                        req.AddFile(file.Item1, file.Item2);
                    }
                    return execute(client, cfg, req);
                }
                default:
                    // Methods outside the seven listed, such as MERGE or COPY, throw here.
                    throw new NotSupportedException("Unsupported HTTP method.");
            }
        }

        /// <summary>
        /// Holds one call's inputs so that a test can repeat it. Each Run builds a fresh client and
        /// request from these fields and overwrites resp and elapsed.
        /// </summary>
        [Serializable]
        public class RestCall
        {
            internal Uri uri;
            internal string script;
            internal bool reqIsNameValue;
            internal Method method;
            internal Dictionary<string, string> headers;
            internal List<Tuple<string, string>> files;
            internal ClientConfig cfg;
            internal string body;
            internal IRestResponse resp;
            internal TimeSpan elapsed;
            internal DateTime startTime;
            internal int userCount;

            public RestCall(Uri uri, Dictionary<string, string> headers, string body, bool isNameValue, Method method, ClientConfig cfg, List<Tuple<string, string>> files, string script)
            {
                this.uri = uri;
                this.headers = headers;
                this.body = body;
                this.reqIsNameValue = isNameValue;
                this.method = method;
                this.cfg = cfg;
                this.files = files;
                this.script = script;
            }

            /// <summary>
            /// The response from the most recent Run, or null before the first Run.
            /// </summary>
            public IRestResponse Response => resp;

            /// <summary>
            /// Sends the call once. startTime keeps the first start, so a load test's rates run
            /// from the start of the test.
            /// </summary>
            public void Run()
            {
                // default(DateTime) marks a call that has never run.
                if (startTime == default(DateTime))
                {
                    startTime = DateTime.UtcNow;
                }
                // Nothing carries between runs except these fields: cookies, headers and
                // certificates are applied anew from cfg each time.
                var result = RestCop.run(uri, headers, body, reqIsNameValue, method, cfg, files, script);
                resp = result.Item1;
                elapsed = result.Item3;
            }
        }
    }
}
