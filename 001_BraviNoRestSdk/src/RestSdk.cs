using RestSharp;
using System;
using System.Collections.Generic;
using BraviNo.Rest.Core;
using BraviNo.Rest.Entities;
using BraviNo.Rest.Run;

namespace BraviNo.Rest.Sdk
{
    public static class RestSdk
    {
        public static HttpResp Call(HttpReq req)
        {
            // Any Verb value without a case below keeps this GET default, so an unmapped verb is
            // sent as GET rather than rejected.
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

            // The two trailing arguments are passed as an empty list and an empty string on every
            // call.
            var call = new RestCop.RestCall(req.Uri, req.HttpHeaders, req.RequestBody, req.IsSendingNameValuePairs, method, req.Config, new List<Tuple<string, string>>(), "");
            // The call runs to completion here, before its Response is wrapped and returned.
            call.Run();

            return new HttpResp(call.Response);
        }

    }
}
