/*
 * Covers the IronPython scripting support. PythonCore.CheckScript reports syntax errors through
 * _ScriptErrorHandler with their line and severity. The shipped DefaultScript.py, run inside a
 * RestCall, adds a header and logs under the script source. A custom script can send its own
 * sub-requests through RestSdk and move the main request to another address. SnippetCop stores and
 * returns snippets by type and name. Calls go to LocalServer instances so that each request's
 * target, headers and body can be inspected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraviNo.Core.PythonScripting;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Run;
using Microsoft.Scripting;
using RestSharp;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class ScriptingTests
    {
        [Fact]
        public void CheckScriptReportsSyntaxErrorsWithTheirLine()
        {
            // The globals a script expects are declared with null values, because no real request
            // exists here.
            var names = new Dictionary<string, object> { { ScriptingConstants.httpReq, null }, { ScriptingConstants.scriptLog, null } };
            var core = new PythonCore(names, "");
            var errors = new List<(string message, int line, Severity severity)>();
            core._ScriptErrorHandler += (source, message, span, code, severity) => errors.Add((message, span.Start.Line, severity));

            core.CheckScript("x = 1\nif x == 1\n    x = 2\n");
            Assert.Equal(("invalid syntax", 2, Severity.FatalError), errors.First());

            errors.Clear();
            // The same script with the colon restored must raise no errors at all.
            core.CheckScript("x = 1\nif x == 1:\n    x = 2\n");
            Assert.Empty(errors);
        }

        [Fact]
        public void SampleScriptLogsUnderTheScriptSourceAndChangesTheRequest()
        {
            Initialization.exec();
            using (var server = new LocalServer())
            {
                var url = server.Url("/" + Wait.Unique("sample"));
                var script = File.ReadAllText(Path.Combine(Utils.exePath, "DefaultScript.py"));
                new RestCop.RestCall(url, new Dictionary<string, string>(), "", false, Method.GET,
                    new ClientConfig { AppliesTo = "sample" }, new List<Tuple<string, string>>(), script).Run();

                // This header value is set by DefaultScript.py, not by the test.
                Assert.Equal("BraviNo Rest", server.Last.Headers["X-Requested-By"]);
                // The script's log entry is found by the request path under the script source.
                Assert.True(Wait.For(() => LogCop.search(url.AbsolutePath, ScriptingConstants.scriptSource).Any()));
            }
        }

        [Fact]
        public void ScriptMovesTheRequestWithItsQueryAndSubRequestsSendTheirOwnBody()
        {
            Initialization.exec();
            using (var server = new LocalServer())
            using (var other = new LocalServer())
            {
                // sub builds a new HttpReq that shares the main request's config and POSTs it to
                // the other server, first with no body, then with a JSON body. The last line
                // points the main request at the other server with a different query.
                var script = "import clr\nclr.AddReference('BraviNo.Rest.Core')\nclr.AddReference('RestSharp')\nfrom System import Uri\n"
                    + "from BraviNo.Rest.Sdk import HttpReq, RestSdk, Verb, ContentType\nfrom RestSharp import RestRequest\n"
                    + "def sub(body):\n    r = HttpReq(RestRequest(), httpReq.Config)\n    r.Uri = Uri('" + other.Url("/sub") + "')\n    r.Method = Verb.POST\n"
                    + "    if body: r.AddRequestBody(ContentType.Json, body)\n    RestSdk.Call(r)\n"
                    + "sub(None)\nsub('{\"a\":1}')\nhttpReq.Uri = Uri('" + other.Url("/moved?x=1") + "')\n";
                new RestCop.RestCall(server.Url("/main?a=1"), new Dictionary<string, string>(), "k=v", false, Method.POST,
                    new ClientConfig { AppliesTo = Wait.Unique("moved") }, new List<Tuple<string, string>>(), script).Run();

                var seen = other.Requests.ToList();
                // Both sub-requests arrive first, in order, then the main request. The main
                // request arrives at the new path with query x=1 in place of a=1 and still carries
                // its own body "k=v".
                Assert.Equal(new[] { ("/sub", ""), ("/sub", "{\"a\":1}"), ("/moved?x=1", "k=v") }, seen.Select(r => (r.Target, r.Body)));
                // The bodiless sub-request sends no Content-Type, while the JSON one sends
                // application/json.
                Assert.Equal((false, "application/json"), (seen[0].Headers.ContainsKey("Content-Type"), seen[1].Headers["Content-Type"]));
                // Once moved, the main request never reaches its first address.
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void InsertedSnippetComesBackByTypeAndName()
        {
            var name = Wait.Unique("snip");
            SnippetCop.insert(new SnippetDTO { Name = name, SnippetType = SnippetCop.scriptType, Snippet = "print(1)" });

            Assert.Equal("print(1)", SnippetCop.getOne(SnippetCop.scriptType, name).Snippet);
            // The same name under another type is not found, so lookups need both keys.
            Assert.Null(SnippetCop.getOne("other", name));
        }
    }
}
