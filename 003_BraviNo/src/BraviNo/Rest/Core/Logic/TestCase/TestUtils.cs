using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using BraviNo.Core.Extensions;
using BraviNo.Core;

namespace BraviNo.Rest.Core.Logic.TestCase
{
    public static class TestUtils
    {
        public static string headersToXmlString(Dictionary<string, string> headers)
        {
            StringBuilder stringBuilder = new StringBuilder("<Headers>");
            foreach (KeyValuePair<string, string> p in headers)
            {
                // Key and value are escaped so header text cannot break the surrounding XML. The
                // value is trimmed, so a parsed "Server: a" and a received "a" both give "Server: a".
                stringBuilder.AppendLine(string.Format("<Header>{0}: {1}</Header>", Utils.EscapeXmlSpecialChars(p.Key), Utils.EscapeXmlSpecialChars(p.Value.Trim())));
            }
            return stringBuilder.AppendLine("</Headers>").ToString();
        }

        internal static string FormatBody(string contentType, string body)
        {
            // Content type is trimmed and lowercased, so " Text/XML " matches; a null content type
            // throws here.
            string text = contentType.Trim().ToLowerInvariant();
            if (text == "text/xml" || text == "application/xml")
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // A null resolver stops external entities and DTDs from being fetched while
                    // loading.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(body);
                    // If the first child is an xml declaration then we don't want it - just return the body
                    if (xmlDocument.FirstChild.GetType() == typeof(XmlDeclaration))
                    {
                        // Everything up to the end of the declaration is removed, whatever quotes
                        // it uses.
                        return body.Substring(body.IndexOf("?>") + 2);
                    }
                    return body;
                }
                catch (Exception)
                {
                    // Bodies that fail to parse, including empty ones, are escaped and wrapped as
                    // raw text.
                    return string.Format("<Raw>{0}</Raw>", Utils.EscapeXmlSpecialChars(body));
                }
            }
            if (text == "application/json" || text == "text/json")
            {
                // Blank JSON gives an empty element rather than a conversion attempt.
                if (string.IsNullOrWhiteSpace(body))
                {
                    return "<JsonBody />";
                }
                try
                {
                    return body.JsonToXml().OuterXml;
                }
                catch (Exception)
                {
                    // JSON that cannot be converted is kept as escaped text inside JsonBody.
                    return string.Format("<JsonBody>{0}</JsonBody>", Utils.EscapeXmlSpecialChars(body));
                }
            }
            // For other types the body is kept as XML when it parses as XML, without any
            // declaration.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(body);
                return doc.DocumentElement.OuterXml;
            }
            catch (Exception)
            {
                return string.Format("<Raw>{0}</Raw>", Utils.EscapeXmlSpecialChars(body));
            }
        }

        public static string bodyToXmlString(string contentType, string body)
        {
            return "<Body>" + TestUtils.FormatBody(contentType, body) + "</Body>";
        }

        /// <summary>
        /// A statusCodeInt of zero omits the Status element, as for a request; rootName is inserted
        /// unescaped.
        /// </summary>
        public static string toXml(string rootName, string contentType, string body, Dictionary<string, string> headers, int statusCodeInt, string statusCode)
        {
            StringBuilder stringBuilder = new StringBuilder("<" + rootName + ">");
            if (statusCodeInt != 0)
            {
                stringBuilder.Append(string.Format("<Status>HTTP {0} {1}</Status>", statusCodeInt.ToString(), statusCode));
            }
            stringBuilder.Append(TestUtils.headersToXmlString(headers));
            stringBuilder.Append(TestUtils.bodyToXmlString(contentType, body));
            stringBuilder.Append("</" + rootName + ">");
            return stringBuilder.ToString();
        }
    }
}
