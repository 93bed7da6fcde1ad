/*
 * Holds four request parts as plain strings, with no parsing or validation.
 */
using BraviNo.Rest.Entities.TestCase;

namespace BraviNo.Rest.Commands
{
    internal class SendHttpRequestCommandParameter
    {
        public string RequestHeaders { get; set; }
        public string RequestBody { get; set; }
        public string HttpMethod { get; set; }
        public string HttpVersion { get; set; }
    }
}
