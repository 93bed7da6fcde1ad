/*
 * Turns HTTP responses into test-case XML. parseRaw splits raw response text into status line,
 * headers and body, then renders them with TestUtils.toXml; create renders parts that are already
 * separated and wraps the XML in a TestCaseResponseData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraviNo.Rest.Core.Logic.TestCase
{
    public static partial class TestCaseResponse
    {
        internal sealed partial class TestCaseResponseData : ITestCaseResponse
        {
            public string raw;

            string ITestCaseResponse.Raw
            {
                get { return raw; }
            }

            bool ITestCaseResponse.Validate(ITestCaseResponse t)
            {
                return true;
            }
        }

        public static string parseRaw(string httpRawData)
        {
            // Every line is split off, however many headers come before the body.
            string[] lines = httpRawData.Replace("\r\n", "\n").Split('\n');
            // The first line starting with "HTTP" is the status line, e.g. "HTTP/1.1 404 Not
            // Found" gives code 404 and phrase "Not Found"; with no phrase it is empty. First
            // throws if none exists.
            string[] statusLine = lines
                .Where(candidate => candidate.Trim().StartsWith("HTTP"))
                .First()
                .Split(new[] { ' ' }, 3);

            int statusCode = Convert.ToInt32(statusLine[1]);
            string statusPhrase = statusLine.Length > 2 ? statusLine[2] : "";

            // Takes the media type from the first Content-Type line. For example, "Content-Type:
            // application/json; charset=utf-8" first loses the header name, then everything after
            // the first ';', then the colon and spaces, leaving "application/json". A response
            // with no such line throws in First.
            string contentTypeLine = lines
                .Where(candidate => candidate.Trim().StartsWith("Content-Type"))
                .First()
                .Replace("Content-Type", "")
                .Split(new[] { ';' }, 2)
                .First()
                .Trim().Trim(':').Trim();

            StringBuilder headerRaw = new StringBuilder();
            StringBuilder body = new StringBuilder();
            bool readForHeader = true;
            // Headers run up to the first blank line. That blank line and every later line, blank
            // or not, go to the body, and the final Trim drops the blank lines around it.
            foreach (string line in lines.Where(candidate => !candidate.Trim().StartsWith("HTTP")))
            {
                if (readForHeader && !string.IsNullOrWhiteSpace(line))
                {
                    headerRaw.AppendLine(line);
                }
                else
                {
                    body.AppendLine(line);
                    readForHeader = false;
                }
            }
            Dictionary<string, string> headers = HttpHeaderParser.parse(headerRaw.ToString());

            return TestUtils.toXml("Response", contentTypeLine, body.ToString().Trim(), headers, statusCode, statusPhrase);
        }

        /// <summary>
        /// statusCode is the reason phrase, passed to toXml in the slot where parseRaw passes
        /// statusPhrase; statusCodeInt is the numeric code.
        /// </summary>
        public static ITestCaseResponse create(string contentType, string body, Dictionary<string, string> headers, int statusCodeInt, string statusCode)
        {
            string xml = TestUtils.toXml("Response", contentType, body, headers, statusCodeInt, statusCode);
            return new TestCaseResponseData(xml);
        }
    }
}
