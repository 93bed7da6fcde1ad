/*
 * Two read-only contracts for test cases: a request carrying body, config, URI, verb and a
 * name-value flag, and a response carrying raw text, each able to validate another instance.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.Rest.Core.Logic.TestCase
{
    public interface ITestCaseRequest2
    {
        bool Validate(ITestCaseRequest2 request);
        string RequestBody { get; }
        string RequestConfig { get; }
        Uri Uri { get; }
        string Verb { get; }
        bool BodyIsNameValuePair { get; }
    }
    public interface ITestCaseResponse
    {
        bool Validate(ITestCaseResponse response);
        string Raw { get; }
    }
}
