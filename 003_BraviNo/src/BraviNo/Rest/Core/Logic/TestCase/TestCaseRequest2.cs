/*
 * Builds a test-case request: the client config is serialised to a string, the request is rendered
 * as XML by TestUtils.toXml, and Uri, Verb and an optional Script element are spliced into that
 * XML ahead of the Headers element. The finished XML and the raw inputs are kept in a
 * TestCaseRequestData, which hands them out through ITestCaseRequest2.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BraviNo.Rest.Core.Config;
using HostUtils = BraviNo.FS.BraviNoHost.Common.Utils;

namespace BraviNo.Rest.Core.Logic.TestCase
{
    public static partial class TestCaseRequest2
    {
        internal sealed partial class TestCaseRequestData : ITestCaseRequest2
        {
            public string uri;
            public string httpMethod;
            public bool bodyIsNameValuePair;
            public string reqCfg;
            public string rawxml;

            string ITestCaseRequest2.RequestBody
            {
                get { return rawxml; }
            }

            string ITestCaseRequest2.RequestConfig
            {
                get { return reqCfg; }
            }

            Uri ITestCaseRequest2.Uri
            {
                // A new Uri is parsed on each read, so a relative or malformed uri string throws
                // UriFormatException here rather than in create.
                get { return new Uri(uri); }
            }

            string ITestCaseRequest2.Verb
            {
                get { return httpMethod; }
            }

            bool ITestCaseRequest2.Validate(ITestCaseRequest2 t)
            {
                return true;
            }

            bool ITestCaseRequest2.BodyIsNameValuePair
            {
                get { return bodyIsNameValuePair; }
            }
        }

        /// <summary>
        /// Creates a test case
        /// </summary>
        public static ITestCaseRequest2 create(string uri, string httpMethod, string contentType, string body, bool bodyIsNameValuePair, Dictionary<string, string> headers, string script, ClientConfig cfg)
        {
            string reqCfg = HostUtils.serialize<ClientConfig>(cfg);

            XmlDocument xdoc = new XmlDocument();
            string xml = TestUtils.toXml("Request", contentType, body, headers, 0, "");
            xdoc.LoadXml(xml);
            // Uri, Verb and Script are each inserted before this node, so they end up in that
            // order ahead of Headers; if no Headers element exists, InsertBefore with a null
            // reference appends them at the end of the root instead.
            XmlNode headerNode = xdoc.SelectSingleNode("//Headers");
            XmlElement uriNode = xdoc.CreateElement("Uri");
            // InnerText escapes the URI when serialised, so it reads back as given.
            uriNode.InnerText = uri;
            xdoc.DocumentElement.InsertBefore(uriNode, headerNode);

            XmlElement verbNode = xdoc.CreateElement("Verb");
            verbNode.InnerText = httpMethod;
            xdoc.DocumentElement.InsertBefore(verbNode, headerNode);

            if (!string.IsNullOrWhiteSpace(script))
            {
                XmlElement scriptNode = xdoc.CreateElement("Script");
                // The CDATA section keeps the script text unescaped in the XML; a null, empty or
                // whitespace-only script adds no Script element at all.
                XmlCDataSection cdataNode = xdoc.CreateCDataSection(script);
                xdoc.DocumentElement.InsertBefore(scriptNode, headerNode);
                scriptNode.AppendChild(cdataNode);
            }

            string rawxml = xdoc.OuterXml;

            return new TestCaseRequestData(uri, httpMethod, bodyIsNameValuePair, reqCfg, rawxml);
        }
    }
}
