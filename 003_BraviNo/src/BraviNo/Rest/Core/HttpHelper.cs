using Microsoft.FSharp.Core;
using RestSharp;
using System;

namespace BraviNo.Rest.Core
{
    /// <summary>
    /// Module functions of the HttpHelper.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class HttpHelper
    {
        /// <summary>
        /// Converts a string into the RestSharp method enum value.
        /// </summary>
        /// <param name="name">HTTP verb as a string.</param>
        /// <returns>RestSharp Method enum value.</returns>
        public static Method convertMethod(string name)
        {
            // Matching ignores case and surrounding whitespace, so " get " gives GET. A null name
            // throws NullReferenceException here.
            var m = name.Trim().ToUpperInvariant();
            if ( string.Equals(m, "GET") )
            {
                return Method.GET;
            }
            if ( string.Equals(m, "PUT") )
            {
                return Method.PUT;
            }
            if ( string.Equals(m, "POST") )
            {
                return Method.POST;
            }
            if ( string.Equals(m, "DELETE") )
            {
                return Method.DELETE;
            }
            if ( string.Equals(m, "HEAD") )
            {
                return Method.HEAD;
            }
            if ( string.Equals(m, "OPTIONS") )
            {
                return Method.OPTIONS;
            }
            if ( string.Equals(m, "PATCH") )
            {
                return Method.PATCH;
            }
            // Any verb not listed, such as MERGE, is rejected with a plain Exception carrying the
            // original text.
            throw new Exception(name + " is not supported!");
        }
    }
}
