/*
 * Drives a single HTTP test call from a URL box. The send command is enabled only while Url parses
 * as an absolute Uri, and at most one call runs at a time. HttpInvoke builds and runs the request,
 * announces Started and then Finished or Success on RestBus, and logs the exchange. Each result
 * then goes to SaveResponse, which fills the response view model and sends Received. Command
 * exceptions are forwarded to the bus, and the URL history starts with up to 15 stored entries and
 * grows through NewUriDetectedMessage, which SaveResponse sends for addresses not yet listed.
 */
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Run;
using ReactiveUI;
using ReactiveUI.Xaml;
using RestSharp;
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Windows;
using BraviNo.Core.Extensions;

namespace BraviNo.Rest.ViewModels
{
    public class HttpTestViewModel : ReactiveValidatedObject
    {
        /// <summary>
        /// Replaced in the constructor by a helper that starts as Collapsed and switches to Visible
        /// when a call returns a result.
        /// </summary>
        ObservableAsPropertyHelper<Visibility> _IndicatorVisibility;
        bool _IsCallInProgress;
        ObservableAsPropertyHelper<double> _SendOpacity;
        string _Url;

        public HttpTestViewModel()
        {
            AppliesTo = AppConstants.AppliesToGlobal;

            _IndicatorVisibility = ObservableAsPropertyHelper<Visibility>.Default(Visibility.Hidden);
            // The child view models are built only at run time, so the XAML designer does not
            // create them.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                HttpRequestViewModel = new HttpRequestViewModel() { AppliesTo = AppliesTo };
                HttpResponseViewModel = new HttpResponseViewModel() { AppliesTo = AppliesTo };
            }

            UriHistory = new ReactiveCollection<String>(UriHistoryCop.getTop(15).Select(u => u.Uri));

            // The first history entry becomes the starting address, and an empty history falls
            // back to a fixed default.
            Url = UriHistory.Count > 0 ? UriHistory.First() : "http://reddit.com/r/programming.json";

            var canSendHttpRequest = this
                .WhenAny(x => x.Url, x =>
                {
                    if (x.Value == null)
                    {
                        return false;
                    }

                    try
                    {
                        new Uri(x.Value);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                });
            // With maximumConcurrent set to 1, the command cannot execute while a call is in
            // flight, so HttpInvoke never runs twice at once.
            SendHttpRequestCommand = new ReactiveAsyncCommand(canSendHttpRequest, maximumConcurrent: 1);

            // HttpInvoke runs off the UI thread; each tuple it returns is emitted on txResult, and
            // anything it throws surfaces on ThrownExceptions instead.
            var txResult = SendHttpRequestCommand.RegisterAsyncFunction<Tuple<IRestResponse, Int64>>((arg) => HttpInvoke(arg));

            _IndicatorVisibility = txResult
                .Select(s => Visibility.Visible)
                .ToProperty(this, x => x.IndicatorVisibility, initialValue: Visibility.Collapsed);

            txResult.Subscribe(SaveResponse);

            // A valid URL shows the send button fully opaque and an invalid one at half opacity,
            // and it starts at 0.5 until the first check yields a value.
            _SendOpacity = canSendHttpRequest
                .Select(x => x ? 1.0 : 0.5)
                .ToProperty(this, x => x.SendOpacity, initialValue: 0.5);

            RestBus.listen<NewUriDetectedMessage>()
                .Subscribe(msg =>
                {
                    // Only http and https addresses not already listed are saved and added to history.
                    if ((msg.Uri.Scheme == "http" || msg.Uri.Scheme == "https") && !UriHistory.Contains(msg.Uri.AbsoluteUri))
                    {
                        UriHistoryCop.save(msg.Uri);
                        UriHistory.Add(msg.Uri.AbsoluteUri);
                    }
                });

            // Every change to Url, including the initial value, is copied into the request view
            // model, which holds the method, headers and body sent with it.
            this.WhenAny(x => x.Url, i => i.Value)
                .Subscribe(u =>
                {
                    this.HttpRequestViewModel.Url = u;
                });

            // HttpInvoke rethrows after reporting Finished, so the error itself reaches listeners
            // here as an Exception message.
            SendHttpRequestCommand.ThrownExceptions
                .Subscribe(exc =>
                {
                    RestBus.send<Exception>(exc);
                }
            );
        }

        [Required]
        public String Url
        {
            get { return _Url; }
            set { this.RaiseAndSetIfChanged(x => x.Url, ref _Url, value); }
        }

        public String AppliesTo { get; set; }

        public HttpRequestViewModel HttpRequestViewModel { get; set; }
        public HttpResponseViewModel HttpResponseViewModel { get; set; }

        public ReactiveAsyncCommand SendHttpRequestCommand { get; private set; }

        public Visibility IndicatorVisibility { get { return _IndicatorVisibility.Value; } }

        public bool IsCallInProgress
        {
            get { return _IsCallInProgress; }
            // IsCallCompleted is derived from this value, so a change notification for it is
            // raised by hand alongside this one.
            set
            {
                this.RaiseAndSetIfChanged(x => x.IsCallInProgress, ref _IsCallInProgress, value);
                this.raisePropertyChanged("IsCallCompleted");
            }
        }
        public bool IsCallCompleted { get { return !IsCallInProgress; } }

        public double SendOpacity { get { return _SendOpacity.Value; } }

        public ReactiveCollection<string> UriHistory { get; set; }

        /// <summary>
        /// Returns the response with the elapsed time in whole milliseconds. On an exception, the
        /// inner finally and then the outer catch each send a Finished warning before the exception
        /// is rethrown.
        /// </summary>
        public Tuple<IRestResponse, Int64> HttpInvoke(object arg)
        {
            try
            {
                String requestBody = HttpRequestViewModel.RequestBodyText;
                // This parse runs before the inner try, so a failure here goes straight to the
                // outer catch and sends Finished with no Started before it.
                var headers = HttpHeaderParser.parse(HttpRequestViewModel.RequestHeaderText);
                
                var callSuccess = false;
                IRestResponse restRes = null;

                // Message to current request.
                String request = $"HTTP {HttpRequestViewModel.HttpMethod} {Url}\r\n\r\n{HttpRequestViewModel.RequestHeaderText}\r\n\r\n{requestBody}";

                // The message that will be sent to the response log. Will be replaced with new request and response if successful.
                String response = "HTTP {0}:\r\n\r\n{1}\r\n\r\n{2}";

                // Read only after a successful run, when it has been replaced by the measured
                // duration.
                TimeSpan callDuration = TimeSpan.FromDays(1);
                // The address as sent, which the data point keeps even if the box is edited meanwhile.
                Uri uri = null;

                try
                {
                    // Started is announced before the URI is parsed, so every path below must
                    // still send a Finished message.
                    RestBus.send(new HttpCallMessage(typeof(HttpTestViewModel).FullName)
                    {
                        CallStatus = HttpCallStatus.Started,
                        AppliesTo = AppliesTo
                    });

                    uri = new Uri(Url);
                    
                    String hostAndPort = $"{uri.Host}:{uri.Port}";

                    var cc = new ClientConfig(AppliesTo, this.Url)
                    {
                        AuthenticationMode = ClientAuthModeCop.getAuthModeEnum(hostAndPort, AppliesTo)
                    };

                    // The returned tuple holds the response, the request as sent and the call
                    // duration, and those three parts feed the log and the data point below.
                    var res = RestCop.run(
                        uri,
                        headers,
                        requestBody,
                        HttpRequestViewModel.RequestParamIsNameValue,
                        HttpHelper.convertMethod(HttpRequestViewModel.HttpMethod),
                        cc,
                        HttpRequestViewModel.HttpFiles.ToList(),
                        HttpRequestViewModel.ScriptViewModel.Script
                    );

                    callSuccess = true;
                    
                    // Valid response

                    restRes = res.Item1;
                    var req = res.Item2;
                    // The body is read back from the request's RequestBody parameter, so the log
                    // shows what was sent, or an empty string when there was none.
                    var bodyParameter =
                        res.Item2.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
                    requestBody = bodyParameter == null ? "" : bodyParameter.Value.ToString();

                    callDuration = res.Item3;


                    // Build up header string
                    string headerString = "";
                    foreach (var h in res.Item2.Parameters.Where(p => p.Type == ParameterType.HttpHeader))
                    {
                        headerString += $"{h.Name}: {h.Value}\r\n";
                    }

                    // req.Resource is used here rather than Url, so the logged line reflects the
                    // request object itself.
                    request = $"HTTP {req.Method} {req.Resource}\r\n\r\n{headerString}\r\n\r\n{requestBody}";

                    var responseHeaderString = new StringBuilder();

                    if (callSuccess)
                    {
                        foreach (var p in restRes.Headers)
                        {
                            // Header values that are null are written as the literal text "null"
                            // so that each header still gets a line.
                            responseHeaderString.AppendLine($"{p.Name}: {p.Value?.ToString() ?? "null"}");
                        }
                    }

                    response = string.Format(response, restRes.StatusCode,
                        responseHeaderString.ToString(), restRes.Content);

                    // The cast truncates the duration: 1234.7 ms is returned as 1234.
                    return Tuple.Create(restRes, (Int64)(callDuration.TotalMilliseconds));

                }
                finally
                {
                    var httpCallMessage = new HttpCallMessage(typeof (HttpTestViewModel).FullName)
                    {
                        CallStatus = HttpCallStatus.Finished,
                        Level = Level.Warning,
                        AppliesTo = AppliesTo
                    };

                    if (callSuccess)
                    {
                        // Y is the call time in milliseconds, and X is whatever UriInvokeTracker
                        // returns when it is incremented for the base address of the URI that was
                        // sent.
                        var addDataPointMessage = new AddDataPointMessage(typeof (HttpTestViewModel).FullName)
                        {
                            Uri = uri,
                            X = UriInvokeTracker.Value.Increment(uri.GetBaseUrl()),
                            Y = callDuration.TotalMilliseconds,
                            Source = typeof (HttpTestViewModel).FullName
                        };

                        RestBus.send(addDataPointMessage);
                        // Only a completed run upgrades the final message from a Finished warning
                        // to a Success at Info level.
                        httpCallMessage.CallStatus = HttpCallStatus.Success;
                        httpCallMessage.Level = Level.Info;
                        Log.testLog.Info($"Request:----------------------------\r\n{request}\r\nResponse:----------------------------\r\n{response} ");
                    }
                    else
                    {
                        // A failed run logs only the request text, since there is no response to
                        // format.
                        Log.testLog.Info(request);
                    }

                    RestBus.send(httpCallMessage);
                }
            }
            catch (System.Exception)
            {
                var httpCallMessage = new HttpCallMessage(typeof(HttpTestViewModel).FullName)
                {
                    CallStatus = HttpCallStatus.Finished,
                    Level = Level.Warning,
                    AppliesTo = AppliesTo
                };
                RestBus.send(httpCallMessage);
                throw;
            }

        }

        /// <summary>
        /// The Url is parsed on every read, so an address that is not absolute throws
        /// UriFormatException here.
        /// </summary>
        private Uri CurrentUri
        {
            get
            {
                return new Uri(this.Url);
            }
        }

        public void SaveResponse(Tuple<IRestResponse, Int64> resp)
        {
            // Url is read now, when the result arrives, and Elapsed receives the millisecond
            // figure from HttpInvoke.
            this.HttpResponseViewModel.RequestUrl = this.Url;
            this.HttpResponseViewModel.RestResponse = resp.Item1;
            this.HttpResponseViewModel.Elapsed = resp.Item2;

            // An address not yet in the history is announced: the history keeps it and the live
            // chart gives its base address a line.
            var uri = new Uri(this.Url);
            if (!UriHistory.Contains(uri.AbsoluteUri))
            {
                RestBus.send(new NewUriDetectedMessage(typeof(HttpTestViewModel).FullName) { Uri = uri });
            }
            // The response is now in the response view, which is what Received listeners wait for.
            RestBus.send(new HttpCallMessage(typeof(HttpTestViewModel).FullName)
            {
                CallStatus = HttpCallStatus.Received,
                Level = Level.Info,
                AppliesTo = AppliesTo
            });
        }

        
    }
}
