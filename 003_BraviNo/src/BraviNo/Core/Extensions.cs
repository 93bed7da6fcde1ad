using System;
using System.Xml;
using Newtonsoft.Json;

namespace BraviNo.Core.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Scheme, host and port, e.g. "http://localhost:8080" (a default port is left out).
        /// </summary>
        public static string GetBaseUrl(this Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Authority);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Converts a JSON object to XML under a JsonBody root.
        /// </summary>
        public static XmlDocument JsonToXml(this string json)
        {
            return JsonConvert.DeserializeXmlNode(json, "JsonBody");
        }
    }
}
