/*
 * Turns a RestResponseCookie into "Label: value" text and back, and copies it into a
 * System.Net.Cookie. print writes one line per field, using the text "null" for absent strings and
 * the "F" pattern for dates. parse splits that text into a label-to-value dictionary, then
 * ApplyCookieFields runs a fixed list of label/setter pairs that write each value into a new
 * cookie. A round trip therefore depends on the labels, the "null" marker and the date pattern
 * staying the same on both sides.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;

namespace BraviNo.Rest.Core
{
    /// <summary>
    /// Module functions for parsing the response cookies.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class CookieParser
    {
        /// <summary>
        /// Converts a RestResponseCookie to a string.
        /// </summary>
        /// <param name="cookie">The cookie to print.</param>
        /// <returns>String representation of the cookie.</returns>
        public static string print(RestResponseCookie cookie)
        {
            // Null string fields are written as the literal "null" so the parser can turn them
            // back into null. Booleans print as "True"/"False", which Boolean.TryParse accepts.
            // Dates use the current culture's full date/time pattern "F", so parsing must run
            // under the same culture.
            return new StringBuilder()
                .AppendLine($"Name: {cookie.Name}")
                .AppendLine($"Value: {cookie.Value}")
                .AppendLine($"Comment: {cookie.Comment ?? "null"}")
                .AppendLine($"CommentUri: {(cookie.CommentUri != null ? cookie.CommentUri.AbsoluteUri : "null")}")
                .AppendLine($"Discard: {cookie.Discard}")
                .AppendLine($"Domain: {cookie.Domain ?? "null"}")
                .AppendLine($"Expired: {cookie.Expired}")
                .AppendLine($"Expires: {cookie.Expires.ToString("F")}")
                .AppendLine($"HttpOnly: {cookie.HttpOnly}")
                .AppendLine($"Path: {cookie.Path ?? "null"}")
                .AppendLine($"Port: {cookie.Port ?? "null"}")
                .AppendLine($"Secure: {cookie.Secure}")
                .AppendLine($"TimeStamp: {cookie.TimeStamp.ToString("F")}")
                .AppendLine($"Version: {cookie.Version}").ToString();
        }

        /// <summary>
        /// Walks the label/setter list in order and calls each setter with either the dictionary
        /// value or "null". Every listed field is therefore assigned, even when its label is
        /// missing from the text.
        /// </summary>
        internal static void ApplyCookieFields(Dictionary<string, string> dict, RestResponseCookie cookie, Unit unit)
        {
            ListModule.Iterate(FuncConvert.FromAction((Tuple<string, FSharpFunc<string, Unit>> tupledArg) => 
            {
                var label = tupledArg.Item1;
                var setter = tupledArg.Item2;
                string value;
                // Labels are matched exactly, with case and surrounding spaces counted, so " Name"
                // or "name" will not match the "Name" setter.
                if ( dict.TryGetValue(label, out value) )
                {
                    // TrimStart with an empty char array removes leading whitespace, which drops
                    // the space print puts after the colon. Trim of "\r" removes the carriage
                    // return left when lines end in "\r\n" but were split only on "\n". For
                    // example, " /\r" becomes "/".
                    setter.Invoke(value.TrimStart(new char[0]).Trim("\r".ToCharArray()));
                    return;
                }
                else
                {
                    // A missing label is handled the same way as a printed null. String fields
                    // become null, dates become MinValue, booleans become false and Version
                    // becomes 0.
                    setter.Invoke("null");
                    return;
                }
            }), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Name", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Name = null;
                    return;
                }
                else
                {
                    cookie.Name = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Value", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Value = null;
                    return;
                }
                else
                {
                    cookie.Value = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Comment", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Comment = null;
                    return;
                }
                else
                {
                    cookie.Comment = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("CommentUri", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.CommentUri = null;
                    return;
                }
                else
                {
                    // The Uri constructor needs an absolute URI, which print supplies by writing
                    // AbsoluteUri.
                    cookie.CommentUri = new Uri(v);
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Discard", FuncConvert.FromAction((string v) => 
            {
                bool result;
                // When TryParse fails, including on "null", result is left false, so Discard
                // silently becomes false instead of raising an error.
                Boolean.TryParse(v, out result);
                cookie.Discard = result;
                return;
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Domain", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Domain = null;
                    return;
                }
                else
                {
                    cookie.Domain = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Expired", FuncConvert.FromAction((string v) => 
            {
                bool result;
                Boolean.TryParse(v, out result);
                cookie.Expired = result;
                return;
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Expires", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    // DateTime.MinValue stands for "no value" because Expires is not nullable.
                    cookie.Expires = DateTime.MinValue;
                    return;
                }
                else
                {
                    // A null provider means the current culture, matching print's ToString("F").
                    // Text written under another culture makes ParseExact throw a FormatException.
                    cookie.Expires = DateTime.ParseExact(v, "F", null);
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("HttpOnly", FuncConvert.FromAction((string v) => 
            {
                bool result;
                Boolean.TryParse(v, out result);
                cookie.HttpOnly = result;
                return;
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Path", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Path = null;
                    return;
                }
                else
                {
                    cookie.Path = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Port", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.Port = null;
                    return;
                }
                else
                {
                    cookie.Port = v;
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Secure", FuncConvert.FromAction((string v) => 
            {
                bool result;
                Boolean.TryParse(v, out result);
                cookie.Secure = result;
                return;
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("TimeStamp", FuncConvert.FromAction((string v) => 
            {
                if ( string.Equals(v, "null") )
                {
                    cookie.TimeStamp = DateTime.MinValue;
                    return;
                }
                else
                {
                    cookie.TimeStamp = DateTime.ParseExact(v, "F", null);
                    return;
                }
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Cons(new Tuple<string, FSharpFunc<string, Unit>>("Version", FuncConvert.FromAction((string v) => 
            {
                Int32 result;
                // On a failed parse or on "null", result stays 0, so Version becomes 0.
                Int32.TryParse(v, out result);
                cookie.Version = result;
                return;
            })), FSharpList<Tuple<String, FSharpFunc<string, Unit>>>.Empty)))))))))))))));
        }

        /// <summary>
        /// The same cookie as a System.Net.Cookie, for a request's cookie container.
        /// </summary>
        public static System.Net.Cookie toNetCookie(RestResponseCookie cookie)
        {
            // A null Path falls back to "/". Domain, Name and Value are passed through unchanged,
            // and the remaining flags and dates are copied one to one.
            return new System.Net.Cookie(cookie.Name, cookie.Value, cookie.Path ?? "/", cookie.Domain)
            {
                Expires = cookie.Expires,
                HttpOnly = cookie.HttpOnly,
                Secure = cookie.Secure,
                Discard = cookie.Discard,
                Comment = cookie.Comment,
                CommentUri = cookie.CommentUri,
                Version = cookie.Version
            };
        }

        /// <summary>
        /// Parses the cookie string returned from an HTTP response and converts that to a
        /// RestResponseCookie instance.
        /// </summary>
        /// <param name="cookieString">The cookie string to convert into a RestResponseCookie.</param>
        /// <returns>RestResponseCookie instance parsed from the cookie string.</returns>
        public static RestResponseCookie parse(string cookieString)
        {
            // Splitting on "\n" with RemoveEmptyEntries drops blank lines, but any "\r" stays at
            // the end of each line until ApplyCookieFields trims it.
            var lines = cookieString.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var dict = new Dictionary<string, string>();
            var cookie = new RestResponseCookie();
            for ( int i = 0; i < lines.Length; i++ )
            {
                var line = lines[i];
                // The count of 2 splits only at the first colon, so values that contain colons
                // stay whole. For example, "Path: /a:b" gives ["Path", " /a:b"].
                var pair = line.Split(":".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                // A line with no colon, or with nothing after the colon, yields a single element
                // after RemoveEmptyEntries and is skipped.
                if ( pair.Length == 2 )
                {
                    // Dictionary.Add throws an ArgumentException if the same label appears twice
                    // in the input.
                    dict.Add(pair[0], pair[1]);
                }
            }
            // Every field of the fresh cookie is assigned here, from the text or from the "null"
            // defaults.
            ApplyCookieFields(dict, cookie, null);
            return cookie;
        }
    }
}
