/*
 * Holds the data that passes over RestBus between sending a request and handling its response,
 * plus the DataMonitor that consumes it. RequestBundle pairs an outgoing RestRequest with its
 * address and ClientConfig. TestCaseRequest carries a request as plain strings, and ResponseInfo
 * pairs a response with its url and appliesTo name. DataMonitor.Start starts a worker and
 * subscribes to bundle, response and log messages through MonitorBridge enqueuers built on the
 * monitor itself. Its internal methods log requests, save log messages and store response cookies,
 * and Stop undoes Start in reverse order.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Dependencies;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.Core.Utility;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Core
{
    [Serializable]
    public class RequestBundle
    {
        internal string bundleUri;
        internal Config.ClientConfig clientConfig;
        internal RestRequest restRequest;

        public string Uri { get { return this.bundleUri; } set { this.bundleUri = value; } }
        public Config.ClientConfig Config { get { return this.clientConfig; } set { this.clientConfig = value; } }
        public RestRequest Request { get { return this.restRequest; } set { this.restRequest = value; } }

        public RequestBundle(System.Uri uri, Config.ClientConfig cfg, IRestRequest req)
        {
            // Only the absolute form of the address is kept, so Uri reads back a string.
            this.bundleUri = uri.AbsoluteUri;
            this.clientConfig = cfg;
            // The as cast stores null when req is an IRestRequest of another type.
            this.restRequest = req as RestRequest;
        }
    }

    [Serializable]
    public class TestCaseRequest
    {
        internal string caseUri;
        internal Config.ClientConfig caseConfig;
        internal string reqBody;
        internal string headers;
        internal string httpMethod;
        internal bool isNameValue;

        public string Uri { get { return this.caseUri; } set { this.caseUri = value; } }
        public Config.ClientConfig Config { get { return this.caseConfig; } set { this.caseConfig = value; } }
        public string RequestBody { get { return this.reqBody; } set { this.reqBody = value; } }
        public bool IsNameValue { get { return this.isNameValue; } set { this.isNameValue = value; } }
        public string Headers { get { return this.headers; } set { this.headers = value; } }
        public string HttpMethod { get { return this.httpMethod; } set { this.httpMethod = value; } }

        public TestCaseRequest()
        {
        }

        public TestCaseRequest(string uri, string httpMethod, Config.ClientConfig cfg, string body, bool isNameValue, string headers)
        {
            this.caseUri = uri;
            this.httpMethod = httpMethod;
            this.caseConfig = cfg;
            this.reqBody = body;
            this.isNameValue = isNameValue;
            this.headers = headers;
        }
    }

    [Serializable]
    public class ResponseInfo
    {
        internal string targetPattern;
        internal string responseUrl;
        internal IRestResponse restResponse;

        public string AppliesTo { get { return this.targetPattern; } set { this.targetPattern = value; } }
        public string Url { get { return this.responseUrl; } set { this.responseUrl = value; } }
        public IRestResponse Response { get { return this.restResponse; } set { this.restResponse = value; } }
    }

    [Serializable]
    public class DataMonitor
    {
        internal IQueuedTasks worker;
        /// <summary>
        /// Supplied by the caller and shared with it; Start appends to this list, and Stop disposes
        /// and empties every entry in it, including any the caller added.
        /// </summary>
        internal List<IDisposable> listeners;

        public DataMonitor(IQueuedTasks worker, List<IDisposable> listeners)
        {
            this.worker = worker;
            this.listeners = listeners;
        }

        public void Start()
        {
            // Started before the subscriptions are made, so the first message after subscribing
            // finds the worker running.
            this.worker.Start();

            var handleDataMsg = RestBus.listen<DataMessage<RequestBundle>>().Subscribe(new Action<DataMessage<RequestBundle>>(new MonitorBridge.RequestMonitorEnqueuer(this).Invoke));
            var handleRespMsg = RestBus.listen<DataMessage<ResponseInfo>>().Subscribe(new Action<DataMessage<ResponseInfo>>(new MonitorBridge.ResponseMonitorEnqueuer(this).Invoke));
            var handleLogMsg = RestBus.listen<LogMessage>().Subscribe(new Action<LogMessage>(new MonitorBridge.LogMonitorEnqueuer(this).Invoke));

            // Each call to Start adds three more subscriptions, so calling it twice without Stop
            // handles every message twice.
            this.listeners.AddRange(new List<IDisposable>() { handleDataMsg, handleRespMsg, handleLogMsg });
        }

        public void Stop()
        {
            // The listeners are disposed before Shutdown, so no message reaches a stopped worker.
            foreach (var listen in this.listeners)
                listen.Dispose();
            this.listeners.Clear();

            this.worker.Shutdown(false);
        }

        /// <summary>
        /// Logs each request that goes out, with the address it was sent to.
        /// </summary>
        internal void monitorRequests<T>(T msg) where T : DataMessage<RequestBundle>
        {
            // Writes the method, the address and the message id; a GET gives "GET <address>
            // (<DataID>)".
            Logic.Log.sysLog.Info(string.Format("{0} {1} ({2})", msg.Payload.restRequest.Method, msg.Payload.bundleUri, msg.DataID));
        }

        internal void monitorLogMsg(LogMessage log)
        {
            try
            {
                // Any exception from saving is caught here and is not passed on to the caller.
                MonitorBridge.SaveLogMessage(log, null);
            }
            catch (Exception ex)
            {
            }
        }

        internal void monitorResponse(DataMessage<ResponseInfo> resp)
        {
            var appliesTo = resp.Payload.targetPattern;
            var url = resp.Payload.responseUrl;
            // ToList copies the cookies into a list so ForEach can run over them.
            var cookies = resp.Payload.restResponse.Cookies.ToList();

            // Each cookie is upserted under the response url with its name, domain, expiry, path
            // and value; a response with no cookies changes nothing.
            cookies.ForEach(c => UrlCookieCol.Value.UpsertByUrlKey(url, c.Name, c.Domain, c.Expires, c.Path, c.Value));
        }
    }
}
