/*
 * Wraps a RestSharp request and response behind the SDK's own types. HttpReq keeps an IRestRequest
 * and the ClientConfig it was made with. It adds, reads and clears the body, headers and cookies
 * by filtering the request's Parameters list, so every read reflects the request's current state.
 * It converts between its Verb and ContentType enums and RestSharp's Method and DataFormat through
 * explicit if-chains rather than numeric casts. HttpResp implements IRestResponse by forwarding
 * every member to a wrapped response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BraviNo.Rest.Core.Config;
using RestSharp;

namespace BraviNo.Rest.Sdk
{
    /// <summary>
    /// Each value is converted to RestSharp's Method by name in HttpReq.Method, so the numbers here
    /// need not match RestSharp's.
    /// </summary>
    public enum Verb { GET = 0, POST = 1, PUT = 2, DELETE = 3, HEAD = 4, OPTIONS = 5, PATCH = 6 }
    /// <summary>
    /// Plain has no matching RestSharp DataFormat: RequestFormat stores it as Xml and never returns
    /// it.
    /// </summary>
    public enum ContentType { Json = 0, Xml = 1, Plain = 2 }

    public class HttpReq
    {
        ClientConfig _cfg;
        IRestRequest _req;
        public IRestRequest Request { get { return _req; } }

        /// <summary>
        /// Neither argument is checked; a null request fails on the first member that touches _req.
        /// </summary>
        public HttpReq(IRestRequest req, ClientConfig cfg)
        {
            _cfg = cfg;
            _req = req;
        }

        /// <summary>
        /// The MIME string becomes the parameter's name, which RestSharp uses as the body's content
        /// type. Plain, or any value other than Json and Xml, gives text/plain. Each call adds
        /// another body parameter rather than replacing one, and RequestBody and ToString read only
        /// the first, so call ClearRequestBody before replacing a body. RequestFormat is left
        /// unchanged.
        /// </summary>
        public void AddRequestBody(ContentType contentType, string reqBody)
        {
            if (contentType == ContentType.Xml) _req.AddParameter(new Parameter("application/xml", reqBody, ParameterType.RequestBody));
            else if (contentType == ContentType.Json) _req.AddParameter(new Parameter("application/json", reqBody, ParameterType.RequestBody));
            else _req.AddParameter(new Parameter("text/plain", reqBody, ParameterType.RequestBody));
        }

        public void AddCookie(string name, string value)
        {
            _req.AddCookie(name, value);
        }

        public void AddFile(string name, byte[] bytes, string fileName, string contentType)
        {
            _req.AddFile(name, bytes, fileName, contentType);
        }

        public void AddFile(string name, byte[] bytes, string fileName)
        {
            _req.AddFile(name, bytes, fileName);
        }

        public void AddFile(string name, string path)
        {
            _req.AddFile(name, path);
        }

        /// <summary>
        /// The header name is compared without case, and the value is trimmed and matched on its
        /// ending. For example, "application/json" sets Json and "text/xml" sets Xml, but
        /// "application/json; charset=utf-8" ends in "utf-8" and leaves the format as it was. The
        /// header is added in every case, and a null name or value throws before that.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            if (name.ToLowerInvariant() == "content-type" && value.Trim().EndsWith("json")) RequestFormat = ContentType.Json;
            else if (name.ToLowerInvariant() == "content-type" && value.Trim().EndsWith("xml")) RequestFormat = ContentType.Xml;
            _req.AddHeader(name, value);
        }

        public void ClearCookies()
        {
            // Only cookie parameters are removed; headers, body and files stay.
            _req.Parameters.RemoveAll(p => p.Type == ParameterType.Cookie);
        }

        public void ClearHeaders()
        {
            _req.Parameters.RemoveAll(p => p.Type == ParameterType.HttpHeader);
        }

        public void ClearRequestBody()
        {
            _req.Parameters.RemoveAll(p => p.Type == ParameterType.RequestBody);
        }
    
        /// <summary>
        /// A new dictionary is built on every read, so editing it does not change the request. Two
        /// cookies with the same name make Dictionary.Add throw ArgumentException, and a null value
        /// throws on ToString.
        /// </summary>
        public Dictionary<string, string> Cookies
        {
            get
            {
                return _req.Parameters.Where(p => p.Type == ParameterType.Cookie).Aggregate(new Dictionary<string, string>(), (acc, i) =>
                {
                    acc.Add(i.Name, i.Value.ToString());
                    return acc;
                });
            }
        }

        /// <summary>
        /// Like Cookies, this is a detached copy, and a header name added twice throws
        /// ArgumentException here.
        /// </summary>
        public Dictionary<string, string> HttpHeaders
        {
            get
            {
                return _req.Parameters.Where(p => p.Type == ParameterType.HttpHeader).Aggregate(new Dictionary<string, string>(), (acc, i) =>
                {
                    acc.Add(i.Name, i.Value.ToString());
                    return acc;
                });
            }
        }

        /// <summary>
        /// Returns the first body parameter as text, or the literal "&lt;null&gt;" when there is
        /// none, whereas ToString uses an empty string in that case.
        /// </summary>
        public string RequestBody
        {
            get
            {
                var val = _req.Parameters.Where(p => p.Type == ParameterType.RequestBody).FirstOrDefault();
                if (val != null) return val.Value.ToString();
                else return "<null>";
            }
        }

        /// <summary>
        /// A plain auto-property that is not linked to _req: setting it does not change the
        /// request's Resource, which is what ToString prints.
        /// </summary>
        public Uri Uri { get; set; }

        public ClientConfig Config
        {
            get { return _cfg; }
        }

        /// <summary>
        /// Stored only on this wrapper; nothing in this class reads it or passes it to the request.
        /// </summary>
        public bool IsSendingNameValuePairs { get; set; }
        public int Attempts { get { return _req.Attempts; } }
        public ICredentials Credentials { get { return _req.Credentials; } set { _req.Credentials = value; } }
        public string DateFormat { get { return _req.DateFormat; } set { _req.DateFormat = value; } }
        public IEnumerable<FileParameter> Files { get { return _req.Files; } }

        /// <summary>
        /// The getter returns GET for any RestSharp method outside these seven, such as MERGE. The
        /// setter starts r at GET, so a Verb value cast from an unlisted number also sends GET.
        /// </summary>
        public Verb Method 
        { 
            get 
            {
                   if (_req.Method == RestSharp.Method.DELETE) return Verb.DELETE;
                else if (_req.Method == RestSharp.Method.GET) return Verb.GET;
                else if (_req.Method == RestSharp.Method.HEAD) return Verb.HEAD;
                else if (_req.Method == RestSharp.Method.OPTIONS) return Verb.OPTIONS;
                else if (_req.Method == RestSharp.Method.PATCH) return Verb.PATCH;
                else if (_req.Method == RestSharp.Method.POST) return Verb.POST;
                else if (_req.Method == RestSharp.Method.PUT) return Verb.PUT;
                return Verb.GET;
            }
            set
            {
                RestSharp.Method r = RestSharp.Method.GET;
                
                   if (value == Verb.DELETE) r = RestSharp.Method.DELETE;
                else if (value == Verb.GET) r = RestSharp.Method.GET;
                else if (value == Verb.HEAD) r = RestSharp.Method.HEAD;
                else if (value == Verb.OPTIONS) r = RestSharp.Method.OPTIONS;
                else if (value == Verb.PATCH) r = RestSharp.Method.PATCH;
                else if (value == Verb.POST) r = RestSharp.Method.POST;
                else if (value == Verb.PUT) r = RestSharp.Method.PUT;
                
                _req.Method = r;
            }
        }

        /// <summary>
        /// The getter reports Xml for every DataFormat except Json, so setting Plain and reading it
        /// back gives Xml.
        /// </summary>
        public ContentType RequestFormat
        { 
            get 
            {
                if (_req.RequestFormat == RestSharp.DataFormat.Json) return ContentType.Json;
                return ContentType.Xml;
            }
            set
            {
                if (value == ContentType.Json) _req.RequestFormat = RestSharp.DataFormat.Json;
                else _req.RequestFormat = RestSharp.DataFormat.Xml;
            }
        }
        public int Timeout { get { return _req.Timeout; } set { _req.Timeout = value; } }
        
        /// <summary>
        /// Builds a text dump: a first line of "HTTP 1.1", the method and the resource, then a
        /// blank line, then each header as "Name: Value" with CRLF, then a blank line, then the
        /// first body. Cookies and files are left out. For example, GET on resource "items" with
        /// header Accept: json gives "HTTP 1.1 GET items\r\n\r\nAccept: json\r\n\r\n\r\n".
        /// </summary>
        public override string ToString()
        {
            var headers = "";
            foreach (var i in _req.Parameters.Where(p => p.Type == ParameterType.HttpHeader))
            {
                headers += string.Format("{0}: {1}\r\n", i.Name, i.Value);
            }

            string body;
            var r = _req.Parameters.Where(p => p.Type == ParameterType.RequestBody).FirstOrDefault();

            if (r == null) body = "";
            else body = r.Value.ToString();

            return string.Format("HTTP 1.1 {0} {1}\r\n\r\n{2}\r\n\r\n{3}", this.Method, _req.Resource, headers, body);
        }
    }

    /// <summary>
    /// Holds no state of its own: setters write through to the wrapped response, so both objects
    /// always agree. A null response fails on the first member accessed.
    /// </summary>
    public class HttpResp : IRestResponse
    {
        IRestResponse _resp;

        public HttpResp(IRestResponse resp)
        {
            _resp = resp;
        }

        /// <summary>
        /// Gets or sets the content of the response.
        /// </summary>
        public string Content
        {
            get
            {
                return _resp.Content;
            }
            set
            {
                _resp.Content = value;
            }
        }

        /// <summary>
        /// Gets or sets the content encoding of the response.
        /// </summary>
        public string ContentEncoding
        {
            get
            {
                return _resp.ContentEncoding;
            }
            set
            {
                _resp.ContentEncoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the length of the content of the response.
        /// </summary>
        public long ContentLength
        {
            get
            {
                return _resp.ContentLength;
            }
            set
            {
                _resp.ContentLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the MIME content type of the response.
        /// </summary>
        public string ContentType
        {
            get
            {
                return _resp.ContentType;
            }
            set
            {
                _resp.ContentType = value;
            }
        }

        /// <summary>
        /// Gets the cookies returned by the the server.
        /// </summary>
        public IList<RestResponseCookie> Cookies
        {
            get
            {
                return _resp.Cookies;
            }
        }

        /// <summary>
        /// Exception thrown when Executor Timeout is set
        /// </summary>
        public Exception ErrorException
        {
            get
            {
                return _resp.ErrorException;
            }
            set
            {
                _resp.ErrorException = value;
            }
        }

        /// <summary>
        /// Transport or other non-HTTP error generated while attempting request
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _resp.ErrorMessage;
            }
            set
            {
                _resp.ErrorMessage = value;
            }
        }

        /// <summary>
        /// Gets the headers returned by the server.
        /// </summary>
        public IList<Parameter> Headers
        {
            get
            {
                return _resp.Headers;
            }
        }

        /// <summary>
        /// Gets or sets the raw bytes of the response body.
        /// </summary>
        public byte[] RawBytes
        {
            get
            {
                return _resp.RawBytes;
            }
            set
            {
                _resp.RawBytes = value;
            }
        }

        /// <summary>
        /// Gets or sets the HTTP request that was sent to the server.
        /// </summary>
        public IRestRequest Request
        {
            get
            {
                return _resp.Request;
            }
            set
            {
                _resp.Request = value;
            }
        }

        /// <summary>
        /// Indicates the status of the response
        /// </summary>
        public ResponseStatus ResponseStatus
        {
            get
            {
                return _resp.ResponseStatus;
            }
            set
            {
                _resp.ResponseStatus = value;
            }
        }

        /// <summary>
        /// Gets the URL that actually responded to the content (different from request if redirected).
        /// </summary>
        public Uri ResponseUri
        {
            get
            {
                return _resp.ResponseUri;
            }
            set
            {
                _resp.ResponseUri = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the server that responded to the request.
        /// </summary>
        public string Server
        {
            get
            {
                return _resp.Server;
            }
            set
            {
                _resp.Server = value;
            }
        }

        /// <summary>
        /// Gets or sets the HTTP response status code.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return _resp.StatusCode;
            }
            set
            {
                _resp.StatusCode = value;
            }
        }

        /// <summary>
        /// Read-only, and the result comes from the wrapped response's own success rule, not from
        /// checks made here.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return _resp.IsSuccessful;
            }
        }

        public Version ProtocolVersion
        {
            get
            {
                return _resp.ProtocolVersion;
            }
            set
            {
                _resp.ProtocolVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the HTTP status returned.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                return _resp.StatusDescription;
            }
            set
            {
                _resp.StatusDescription = value;
            }
        }
    }
}
