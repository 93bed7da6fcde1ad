/*
 * Constructors for the test case request and response data: the request one stores uri,
 * httpMethod, bodyIsNameValuePair, reqCfg and rawxml as given, the response one stores raw;
 * neither checks its arguments.
 */
namespace BraviNo.Rest.Core.Logic.TestCase
{
    public static partial class TestCaseRequest2
    {
        internal sealed partial class TestCaseRequestData
        {
            internal TestCaseRequestData(string uri, string httpMethod, bool bodyIsNameValuePair, string reqCfg, string rawxml)
            {
                this.uri = uri;
                this.httpMethod = httpMethod;
                this.bodyIsNameValuePair = bodyIsNameValuePair;
                this.reqCfg = reqCfg;
                this.rawxml = rawxml;
            }
        }
    }

    public static partial class TestCaseResponse
    {
        internal sealed partial class TestCaseResponseData
        {
            internal TestCaseResponseData(string raw)
            {
                this.raw = raw;
            }
        }
    }
}
