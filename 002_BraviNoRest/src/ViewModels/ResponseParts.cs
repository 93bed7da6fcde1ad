/*
 * Keeps five values of a response together, each set once in the constructor and only readable
 * afterwards.
 */
namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// The values the response view derives from one response, computed together once.
    /// </summary>
    internal sealed class ResponseParts<T1, T2, T3, T4, T5>
    {
        /// <summary>
        /// Arguments are stored as given, in parameter order, with no checks. The type parameters
        /// leave each value's type to the caller.
        /// </summary>
        public ResponseParts(T1 responseBody, T2 responseHeader, T3 statusCode, T4 statusCodeInteger, T5 hasCookies)
        {
            ResponseBody = responseBody;
            ResponseHeader = responseHeader;
            StatusCode = statusCode;
            StatusCodeInteger = statusCodeInteger;
            HasCookies = hasCookies;
        }

        public T1 ResponseBody { get; }
        public T2 ResponseHeader { get; }
        public T3 StatusCode { get; }
        public T4 StatusCodeInteger { get; }
        public T5 HasCookies { get; }
    }
}
