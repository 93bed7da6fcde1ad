/*
 * Turns an HttpReq into a RestCop.RestCall and wraps that call's result in an HttpResp. Call maps
 * the request's verb to a RestSharp Method, adds a Content-Type header from the body parameter
 * when the request lacks one, runs the call, then builds the response from call.Response.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using BraviNo.Rest.Core;
using BraviNo.Rest.Entities;
using BraviNo.Rest.Run;

namespace BraviNo.Rest.Sdk
{
    public static class RestSdk
    {
        public static HttpResp Call(HttpReq req)
        {
            // GET is the starting value, so any Verb value that no case below matches is sent as
            // GET.
            Method method = Method.GET;
            switch (req.Method)
            {
                case Verb.DELETE:
                    method = Method.DELETE;
                    break;
                case Verb.GET:
                    method = Method.GET;
                    break;
                case Verb.HEAD:
                    method = Method.HEAD;
                    break;
                case Verb.OPTIONS:
                    method = Method.OPTIONS;
                    break;
                case Verb.PATCH:
                    method = Method.PATCH;
                    break;
                case Verb.POST:
                    method = Method.POST;
                    break;
                case Verb.PUT:
                    method = Method.PUT;
                    break;
            }

            // The body parameter's value is sent, typed by its Name unless a Content-Type header
            // was added. The two trailing arguments are passed as an empty list and an empty
            // string on every call.
            var body = req.Request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
            var headers = req.HttpHeaders;
            // The key check ignores case, so an existing "content-type" or "CONTENT-TYPE" header
            // keeps the body's Name from being used.
            if (body != null && !headers.Keys.Any(k => k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
            {
                headers["Content-Type"] = body.Name;
            }
            var call = new RestCop.RestCall(req.Uri, headers, body == null ? "" : body.Value.ToString(), req.IsSendingNameValuePairs, method, req.Config, new List<Tuple<string, string>>(), "");
            call.Run();

            // call.Response is read only after Run has returned.
            return new HttpResp(call.Response);
        }

    }
}
