/*
 * Checks the functional-test pieces mostly in memory. It covers saving and reloading a test file
 * as pretty-printed JSON, pretty-printing itself, and turning raw requests and responses into the
 * XML documents the validator queries with XPath. It also covers judging rules by match type,
 * diffing responses line by line, and parsing content types and header typing aids. Only the run
 * test sends a real call: it needs Initialization.exec first and a LocalServer to answer. The Xml
 * helper parses each produced string so assertions can query it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BraviNo.CS.BraviNoHost.Common;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Core.Logic.TestCase;
using BraviNo.Rest.Entities.TestCase;
using BraviNo.Rest.Run;
using GitSharp;
using RestSharp;
using Xunit;
using MatchType = BraviNo.Rest.Entities.TestCase.MatchType;

namespace BraviNo.Rest.Core.Tests
{
    public class FunctionalTestTests
    {
        /// <summary>
        /// LoadXml throws on malformed text, so a test fails here if the code under test produced
        /// invalid XML.
        /// </summary>
        static XmlDocument Xml(string s) { var d = new XmlDocument(); d.LoadXml(s); return d; }

        [Fact]
        public void SavedFunctionalTestFileLoadsBackEqual()
        {
            // The URL is only stored in the request and config; this test never sends anything.
            var cfg = new ClientConfig { AppliesTo = "func", Url = "http://127.0.0.1:9/orders", Timeout = 3000 };
            // The body is CRLF-separated name=value lines with the name-value flag on, plus one
            // header string, so the round trip covers multi-line text and a boolean.
            var request = new TestCaseRequest(cfg.Url, "POST", cfg, "id=7\r\nname=bob", true, "Accept: application/json");
            // Input holds the request as a pretty-printed JSON string inside the test file's own
            // JSON, so it is serialized twice and must be deserialized twice on the way back.
            var test = new FunctionalTestFile
            {
                FileName = "orders.func",
                Input = new JsonPrettyPrinter(new JsonPPStrategyContext()).PrettyPrint(Utils.jsonSerialize(request)),
                Expected = "Content-Type: application/json\r\n\r\n\r\n{\"id\":7}",
            };
            test.Validations.Add(new TestValidation { NodePath = "//id", MatchType = MatchType.Constant, MatchWith = "7" });
            // Wait.Unique gives each run its own temp file name; the file is deleted only when
            // every assert before the delete passes.
            var path = Path.Combine(Path.GetTempPath(), Wait.Unique("test") + ".func");
            File.WriteAllText(path, new JsonPrettyPrinter(new JsonPPStrategyContext()).PrettyPrint(Utils.jsonSerialize(test)));

            var loaded = Utils.jsonDeserialize<FunctionalTestFile>(Utils.fileToString(path));
            var input = Utils.jsonDeserialize<TestCaseRequest>(loaded.Input);

            // Type is never set above, so this checks that its default value survives the round
            // trip.
            Assert.Equal((test.FileName, test.Type, test.Expected), (loaded.FileName, loaded.Type, loaded.Expected));
            // Single fails if the validation list was dropped or duplicated by saving and loading.
            Assert.Equal(("//id", MatchType.Constant, "7"), loaded.Validations.Select(v => (v.NodePath, v.MatchType, v.MatchWith)).Single());
            Assert.Equal((request.Uri, request.HttpMethod, request.RequestBody, request.IsNameValue, request.Headers),
                (input.Uri, input.HttpMethod, input.RequestBody, input.IsNameValue, input.Headers));
            // Config is nested inside the request, so this checks the client settings survive the
            // double serialization.
            Assert.Equal(("func", 3000), (input.Config.AppliesTo, input.Config.Timeout));
            File.Delete(path);
        }

        [Fact]
        public void PrettyPrintingKeepsEveryValueAsWritten()
        {
            var pp = new JsonPrettyPrinter(new JsonPPStrategyContext());
            var nl = Environment.NewLine;
            // Pins two-space indentation and Environment.NewLine between lines, and values kept as
            // written. The date-time string keeps its offset and 19.90 keeps its trailing zero.
            // Escaped quotes and braces inside a string are not taken as structure, and an array
            // holding only a space prints as [].
            Assert.Equal("{" + nl + "  \"at\": \"2024-05-01T10:00:00+02:00\"," + nl + "  \"price\": 19.90," + nl + "  \"s\": [" + nl + "    \"a, {b}: \\\"c\\\"\"," + nl + "    []" + nl + "  ]" + nl + "}",
                pp.PrettyPrint("{\"at\":\"2024-05-01T10:00:00+02:00\", \"price\":19.90,\"s\":[\"a, {b}: \\\"c\\\"\",[ ]]}"));
            // Two top-level JSON values in one string are rejected by Newtonsoft's reader rather
            // than printing just the first.
            Assert.Throws<Newtonsoft.Json.JsonReaderException>(() => pp.PrettyPrint("{\"a\":1}\n{\"a\":2}"));
        }

        [Fact]
        public void RawRequestAndResponseBecomeTheXmlTheValidatorReads()
        {
            // The query has an ampersand, which has to be escaped inside XML; the assert below
            // reads it back unchanged.
            var cfg = new ClientConfig { AppliesTo = "func", Url = "http://127.0.0.1:9/a?x=1&y=2" };
            // The JSON body holds angle brackets and the script a less-than sign; both must be
            // escaped for the XML to load.
            var request = TestCaseRequest2.create(cfg.Url, "POST", "application/json", "{\"a\":{\"b\":\"<c>\"}}", false,
                new Dictionary<string, string> { { "Accept", "text/xml" } }, "scriptLog.Info('x < y')", cfg);
            // For this request type RequestBody is the XML itself, with Uri, Verb, Script, Headers
            // and Body under a Request root.
            var req = Xml(request.RequestBody);
            Assert.Equal("http://127.0.0.1:9/a?x=1&y=2", req.SelectSingleNode("/Request/Uri").InnerText);
            Assert.Equal("POST", req.SelectSingleNode("/Request/Verb").InnerText);
            Assert.Equal("scriptLog.Info('x < y')", req.SelectSingleNode("/Request/Script").InnerText);
            // Each header is one Header element whose text is "Name: value".
            Assert.Equal("Accept: text/xml", req.SelectSingleNode("/Request/Headers/Header").InnerText);
            // A JSON body becomes elements under Body/JsonBody, one per property, so nested
            // property a.b is reached as JsonBody/a/b.
            Assert.Equal("<c>", req.SelectSingleNode("/Request/Body/JsonBody/a/b").InnerText);
            Assert.Contains("<AppliesTo>func</AppliesTo>", request.RequestConfig);

            // parseRaw takes a whole raw response: status line, headers, blank line, body. The XML
            // body here carries its own declaration, which must not land inside the Response
            // document.
            var resp = Xml(TestCaseResponse.parseRaw("HTTP/1.1 404 Not Found\r\nContent-Type: text/xml; charset=utf-8\r\nX-Id: 5\r\n\r\n<?xml version=\"1.0\"?><r><v>ok</v></r>"));
            // The status line is rewritten as "HTTP", code and reason; the protocol version is
            // dropped.
            Assert.Equal("HTTP 404 Not Found", resp.SelectSingleNode("/Response/Status").InnerText);
            // Spaces are removed before comparing, so the check does not depend on the spacing
            // after the colon.
            Assert.Contains(resp.SelectNodes("/Response/Headers/Header").Cast<XmlNode>(), h => h.InnerText.Replace(" ", "") == "X-Id:5");
            // An XML body sits directly under Body with no JsonBody wrapper.
            Assert.Equal("ok", resp.SelectSingleNode("/Response/Body/r/v").InnerText);
        }

        [Fact]
        public void RunIsValidatedByEachMatchType()
        {
            // Shared setup that runs before any RestCall; the HTTP and load tests call it first
            // too.
            Initialization.exec();
            using (var server = new LocalServer())
            {
                // The answer lists its own Content-Type, so LocalServer adds no default one.
                server.Respond = r => (200, "{\"id\":7,\"name\":\"bob\"}", new[] { "X-Trace: t1", "Content-Type: application/json" });
                var call = new RestCop.RestCall(server.Url("/orders/7"), new Dictionary<string, string>(), "", false, Method.GET,
                    new ClientConfig { AppliesTo = "func" }, new List<Tuple<string, string>>(), "");
                call.Run();
                var resp = call.Response;
                // The MIME type is rebuilt as type/subtype, so parameters such as charset are
                // dropped before create.
                var actual = TestCaseResponse.create(ContentTypeParser.create(resp.ContentType).Type + "/" + ContentTypeParser.create(resp.ContentType).Subtype,
                    resp.Content, resp.Headers.ToDictionary(h => h.Name, h => h.Value.ToString()), (int)resp.StatusCode, resp.StatusDescription);
                // The expected response differs from the real one only in the name value, so
                // exactly one MatchWithExpected rule should fail.
                var expected = TestCaseResponse.parseRaw("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\n\r\n{\"id\":7,\"name\":\"alice\"}");
                // One rule per case: Regex on the status, Constant on a present value,
                // MatchWithExpected on an equal and on a differing value, and Constant on a path
                // found in neither document.
                var rules = new List<TestValidation>
                {
                    new TestValidation { NodePath = "/Response/Status", MatchType = MatchType.Regex, MatchWith = "^HTTP 200" },
                    new TestValidation { NodePath = "//JsonBody/name", MatchType = MatchType.Constant, MatchWith = "bob" },
                    new TestValidation { NodePath = "//JsonBody/id", MatchType = MatchType.MatchWithExpected },
                    new TestValidation { NodePath = "//JsonBody/name", MatchType = MatchType.MatchWithExpected },
                    new TestValidation { NodePath = "//JsonBody/missing", MatchType = MatchType.Constant, MatchWith = "x" },
                };

                // Validate writes each rule's outcome into that rule's Status, which is why the
                // list is read after the call.
                var result = new TestValidator(Xml(actual.Raw), Xml(expected), rules).Validate();

                Assert.False(result.IsPass);
                // Mismatch messages quote the actual value first, then the expected one; a missing
                // node gets its own message rather than a mismatch.
                Assert.Equal(new[] { "Pass", "Pass", "Pass", "Actual value \"bob\" does not match expected value \"alice\"", "Unable to find the specified node" },
                    rules.Select(r => r.Status));
                // Headers sent by the server also reach the response XML, not only the body.
                Assert.Contains(Xml(actual.Raw).SelectNodes("//Header").Cast<XmlNode>(), h => h.InnerText == "X-Trace: t1");
            }
        }

        [Fact]
        public void RulesReadHeadersLongHeaderListsXmlDeclarationsAndRootArrays()
        {
            // Nineteen custom headers plus Server make a long header list, to check that header
            // count does not disturb parsing or XPath.
            var headers = Enumerable.Range(1, 19).ToDictionary(i => "X-H" + i, i => "v" + i);
            headers["Server"] = "Microsoft-NetCore/2.0";
            // Builds the expected raw response with the same headers as the actual one, so header
            // rules can pass with MatchWithExpected; Content-Type comes last.
            string Raw(string type, string body) => "HTTP/1.1 200 OK\r\n" + string.Join("\r\n", headers.Select(h => h.Key + ": " + h.Value))
                + "\r\nContent-Type: " + type + "\r\n\r\n" + body;
            // Builds the actual response from parts and the expected one from raw text, runs the
            // rules, and returns their statuses in rule order.
            List<string> Validate(string type, string actualBody, string expectedBody, params TestValidation[] rules)
            {
                var actual = TestCaseResponse.create(type, actualBody, headers, 200, "OK");
                new TestValidator(Xml(actual.Raw), Xml(TestCaseResponse.parseRaw(Raw(type, expectedBody))), rules.ToList()).Validate();
                return rules.Select(r => r.Status).ToList();
            }

            // Selects the header whose text starts with "Server"; both documents carry the same
            // value, so it passes.
            var server = new TestValidation { NodePath = "/Response/Headers/Header[starts-with(.,'Server')]", MatchType = MatchType.MatchWithExpected };
            // A root JSON array becomes repeated item elements under JsonBody, addressed by
            // 1-based XPath index. Item 1 states match and item 2 states differ, giving Pass,
            // Pass, then the mismatch message.
            Assert.Equal(new[] { "Pass", "Pass", "Actual value \"closed\" does not match expected value \"open\"" },
                Validate("application/json", "[{\"id\":1,\"state\":\"open\"},{\"id\":2,\"state\":\"closed\"}]", "[{\"id\":1,\"state\":\"open\"},{\"id\":2,\"state\":\"open\"}]",
                    server, new TestValidation { NodePath = "//JsonBody/item[1]/state", MatchType = MatchType.MatchWithExpected },
                    new TestValidation { NodePath = "//JsonBody/item[2]/state", MatchType = MatchType.MatchWithExpected }));
            // The body starts with a single-quoted declaration naming an encoding; reaching
            // order/id shows that the declaration does not stop the body from being embedded.
            var order = "<?xml version='1.0' encoding='UTF-8'?><order><id>5</id></order>";
            Assert.Equal(new[] { "Pass" }, Validate("text/xml", order, order, new TestValidation { NodePath = "/Response/Body/order/id", MatchType = MatchType.MatchWithExpected }));
        }

        [Fact]
        public void DiffMarksChangedLinesAndKeepsTheOthers()
        {
            // Both texts share the status line and JSON body and differ only in the header block:
            // Date changes, and the actual text gains an X-New line.
            var expected = "HTTP/1.1 200 OK\r\nDate: a\r\n\r\n\r\n{\r\n  \"id\": 7\r\n}";
            var actual = "HTTP/1.1 200 OK\r\nDate: b\r\nX-New: 1\r\n\r\n\r\n{\r\n  \"id\": 7\r\n}";

            // Actual is side A and expected is side B, as the TextA and TextB asserts below show.
            var diff = new Diff(actual, expected);

            Assert.True(diff.HasDifferences);
            // Diff enumerates its sections: unchanged head, changed block, unchanged tail.
            Assert.Equal(new[] { Diff.SectionStatus.Unchanged, Diff.SectionStatus.Conflict, Diff.SectionStatus.Unchanged },
                diff.Select(s => s.Status));
            var changed = diff.Sections.ElementAt(1);
            // Each side's text keeps its line endings.
            Assert.Equal("Date: b\r\nX-New: 1\r\n", changed.TextA);
            Assert.Equal("Date: a\r\n", changed.TextB);
            Assert.Equal((1, 3, 1, 2), (changed.BeginA, changed.EndA, changed.BeginB, changed.EndB));
            // When A only adds a trailing line, the last section is Difference rather than
            // Conflict.
            Assert.Equal(Diff.SectionStatus.Difference, new Diff("a\nb\n", "a\n").Sections.Last().Status);
            Assert.False(new Diff(expected, expected).HasDifferences);
        }

        [Fact]
        public void ContentTypeAndTypingAidsAreParsed()
        {
            var parsed = ContentTypeParser.create("application/json; charset=utf-8");
            Assert.Equal(("application", "json", "application/json; charset=utf-8"), (parsed.Type, parsed.Subtype, parsed.Raw));
            // The parameter key keeps the space that follows the semicolon, so it is " charset",
            // not "charset".
            Assert.Equal("utf-8", parsed.Parameters[" charset"]);
            // A blank content type gives an empty Type instead of throwing.
            Assert.Equal("", ContentTypeParser.create(" ").Type);

            // The header name is kept exactly as given, surrounding spaces included.
            var typing = AutoCompleteStrategy.create(" Content-Type ");
            Assert.Equal(" Content-Type ", typing.Header);
            // Get returns a dictionary whose keys are the suggested values.
            Assert.Contains("application/json", typing.Get().Keys);
            // A lower-case header name still maps to the configured list of all user agents.
            Assert.Equal(AppConfig.allUserAgents, AutoCompleteStrategy.create("user-agent").Get());
            // An unknown header yields no suggestions.
            Assert.Empty(AutoCompleteStrategy.create("X-Other").Get());
        }
    }
}
