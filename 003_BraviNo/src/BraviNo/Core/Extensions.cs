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
        /// Converts a JSON object to XML under a JsonBody root. A root array becomes one item
        /// element per entry, e.g. //JsonBody/item[2]/state is the second entry's state.
        /// </summary>
        public static XmlDocument JsonToXml(this string json)
        {
            if (json.TrimStart().StartsWith("["))
            {
                json = "{\"item\":" + json + "}";
            }
            return JsonConvert.DeserializeXmlNode(json, "JsonBody");
        }
    }
}
