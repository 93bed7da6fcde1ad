/*
 * Holds the editable state of one HTTP request for a WPF view: method, version, URL, header and
 * body documents, name/value parameters, files to upload and a script. The constructor wires
 * reactive pipelines. Header text is parsed for Content-Type to choose the body's highlighting and
 * folding, the chosen method decides whether name/value pairs may be sent, and file and script
 * changes feed display properties. The settings and export commands send messages on RestBus
 * tagged with AppliesTo, and their exceptions go to the same bus. Load copies a saved test case
 * into these properties and pushes its cookies, basic-auth account and certificate criteria into
 * the shared stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ReactiveUI;
using ReactiveUI.Xaml;
using RestSharp;
using BraviNo.Core.Extensions;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Editor;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
    using System.ComponentModel;

    public class HttpRequestViewModel : ReactiveValidatedObject
    {
        public HttpRequestViewModel()
        {
            HttpVerbs = new ReactiveCollection<string>(new List<string> { "GET", "PUT", "POST", "DELETE", "HEAD", "PATCH", "OPTIONS" });
            ScriptViewModel = new ScriptingViewModel();
            QueryParamsViewModel = new QueryParamsViewModel();
            // HttpMethod's setter calls Replace on its value, so it is given a non-null string
            // here.
            HttpMethod = "GET";
            HttpVersion = "1.1";
            // RequestBody must be assigned before RequestParamIsNameValue is ever set, because
            // that setter reads _RequestBody.Text.
            RequestBody = new TextDocument {Text = ""};

            // Assigns RequestHeader, whose setter also fills RequestHeaderText, so the
            // Content-Type pipeline below starts from the saved default headers.
            SetupSavedHeaders();
            
            _HttpFiles = new ReactiveUI.ReactiveCollection<Tuple<string, string>>();

            SettingsCommand = new ReactiveAsyncCommand();
            SettingsCommand.RegisterAsyncAction(_ =>
                {
                    // In Lite mode the command only sends an error message box request on the bus
                    // and opens nothing.
                    if (LicenseCop.instance.OperationMode == BraviNo.Licensing.ProductOperationMode.Lite)
                    {
                        var errMsg = "Modifying individual request settings is not allowed in Lite mode.";
                        var mbm = new MessageBoxMessage(typeof (HttpRequestViewModel).FullName)
                        {
                            Message = errMsg,
                            Level = Messaging.Level.Error,
                            Title = "LITE Mode restriction"
                        };

                        RestBus.send(mbm);
                    }
                    else
                    {
                        // An empty or relative Url makes the Uri constructor throw; that exception
                        // reaches ThrownExceptions below and is sent to the bus.
                        RestBus.send(new OpenGlobalSettingsMessage(typeof (HttpRequestViewModel).FullName)
                            {AppliesTo = AppliesTo, Uri = new Uri(Url)});
                    }
                });
            SettingsCommand.ThrownExceptions.Subscribe(
                exc => { RestBus.send(exc); });

            // Name/value pairs are allowed only for GET, POST and PATCH; switching to PUT, for
            // example, turns CanSendNameValuePairs false.
            _CanSendNameValuePairs = this.WhenAny(x => x.HttpMethod, x => (x.Value == "GET" || x.Value == "POST" || x.Value == "PATCH")).ToProperty(this, s => s.CanSendNameValuePairs);
            // A blank or whitespace-only script collapses the indicator, and it also starts
            // collapsed.
            _ScriptActiveVisibility = this.WhenAny(x => x.ScriptViewModel.Script, x => string.IsNullOrWhiteSpace(x.Value) ? Visibility.Collapsed : Visibility.Visible).ToProperty(this, s => s.ScriptActiveVisibility, Visibility.Collapsed);

            ExportRequestCommand = new ReactiveAsyncCommand();
            ExportRequestCommand.RegisterAsyncAction(_ => { RestBus.send(new ExportRequestMessage(typeof (HttpRequestViewModel).FullName) {AppliesTo = AppliesTo}); });

            SetupListeners();

            // Each change of RequestHeaderText is parsed into headers and reduced to a
            // content-type tag plus a highlighting definition. ObserveOnDispatcher makes both
            // subscribers below run on the UI dispatcher, where the folding strategy and
            // highlighter are used.
            var rbString =
                this.WhenAny(x => x.RequestHeaderText, x => x.Value)
                    .Select((text) =>
                        {
                            // Header names are lowercased so that "Content-Type" and
                            // "content-type" both match the lookup below.
                            var dtos = HttpHeaderParser.parse(text).Select(d => new { Key = d.Key.ToLowerInvariant(), Value = d.Value });

                            // If the header text repeats Content-Type, only the first one is used.
                            var ct = dtos.FirstOrDefault(k => k.Key == "content-type");

                            if (ct != null)
                            {
                                var contentType = ct.Value.Split(';')[0].Trim();

                                // The match is on the end of the media type, so "application/xml"
                                // and "application/soap+xml" match. Parameters are dropped first, so
                                // "application/json; charset=utf-8" matches JSON.
                                if (contentType.ToLowerInvariant().EndsWith("xml"))
                                {
                                    return new
                                    {
                                        ContentType = "xml",
                                        Highlighter = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.
                                            Instance.
                                            GetDefinition("XML")
                                    };
                                }

                                if (contentType.ToLowerInvariant().EndsWith("json"))
                                {
                                    return new { ContentType = "json", Highlighter = JsonHighlightingMode() };
                                }
                            }

                            // No Content-Type header, or one ending in neither "xml" nor "json"
                            // such as "text/plain", falls back to XML.
                            return new
                            {
                                ContentType = "xml",
                                Highlighter = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.
                                    Instance.
                                    GetDefinition("XML")
                            };
                        })
                    .ObserveOnDispatcher();

            // JSON bodies fold on curly braces; every other tag, including the XML fallback, uses
            // XML folding.
            rbString.Select(d => d.ContentType).Subscribe(c =>
                {
                    if (c == "json")
                    {
                        RequestFoldingStrategy = new BraceFoldingStrategy
                        {
                            OpeningBrace = '{', 
                            ClosingBrace = '}'
                        };
                    }
                    else
                    {
                        RequestFoldingStrategy = new XmlFoldingStrategy();
                    }
                });

            // Until the first value reaches the dispatcher, the property reports the JSON
            // definition.
            _RequestParamHighlightingMode =
                rbString.Select(d => d.Highlighter).ToProperty(this, x => x.RequestParamHighlightingMode, JsonHighlightingMode());

            // Turns the file count into a label: 0 gives "", 1 gives "(upload 1 file)", 3 gives
            // "(upload 3 files)".
            _FileCount = HttpFiles.CollectionCountChanged.Select(d => d == 0 ? "" : d == 1 ? string.Format("(upload {0} file)", d) : string.Format("(upload {0} files)", d)).ToProperty(this, x => x.FileCount, "");

            ExportRequestCommand.ThrownExceptions.Subscribe(
                exc => { RestBus.send(exc); });
        }

        private void SetupListeners()
        {
            // Response messages from the bus are checked against AppliesTo, and those for other
            // requests are returned from early.
            RestBus.listen<DataMessage<IRestResponse>>()
                .Subscribe((msg) =>
                    {
                        if (msg.DataID != AppliesTo)
                        {
                            return;
                        }
                    });
        }

        private ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition JsonHighlightingMode()
        {
            // Parses the XSHD bytes in AppResources.Json on every call, so each call returns a new
            // definition object.
            var reader = new XmlTextReader(new MemoryStream(AppResources.Json));

            return ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
        }

        public void SetupSavedHeaders()
        {
            // A throwaway DependencyObject is enough to ask whether a designer is hosting the
            // view; in that case saved headers are not loaded.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                RequestHeader = GetSavedDefaultHeaders();
            }
        }

        private TextDocument ToHeaderText(Dictionary<string, string> arg)
        {
            var txt = "";

            foreach (var item in arg)
            {
                txt += string.Format("{0}: {1}\r\n", item.Key, item.Value);
            }

            return new TextDocument {Text = txt};
        }

        private TextDocument GetSavedDefaultHeaders()
        {
            // allHeaders maps header names to IDs, and it is inverted here so saved header IDs can
            // be turned back into names. Dictionary.Add throws if two names share an ID.
            var lookup = new Dictionary<int, string>();

            foreach (var kvpair in RequestSettingsCop.allHeaders)
            {
                lookup.Add(kvpair.Value, kvpair.Key);
            }


            var requestHeaders = new Dictionary<string, string>();

            var myrequestHeaders = RequestSettingsCop.getCurrentHeaders();

            foreach (var item in myrequestHeaders)
            {
                // The indexer throws for an ID missing from allHeaders, and Add throws if the same
                // header name is saved twice.
                requestHeaders.Add(lookup[item.HttpHeaderID], item.HttpHeaderValue);
            }

            return ToHeaderText(requestHeaders);
        }

        private ICSharpCode.AvalonEdit.Document.TextDocument _RequestHeader;
        private System.Windows.Visibility _NonFuncTestButtonsVisibility;
        private bool _isDoingFuncTestCase;
        /// <summary>
        /// Holds the header text that drives the Content-Type pipeline; it is filled whenever a new
        /// RequestHeader document is assigned.
        /// </summary>
        private string _RequestHeaderText;
        private string _RequestBodyText;
        private ReactiveUI.ObservableAsPropertyHelper<bool> _CanSendNameValuePairs;
        private ReactiveUI.ObservableAsPropertyHelper<System.Windows.Visibility> _ScriptActiveVisibility;
        private string _Url;
        private string _HttpMethod;
        private string _HttpVersion;
        private ReactiveUI.ObservableAsPropertyHelper<string> _FileCount;
        internal void LoadNameValuePairs(string requestBody)
        {
            // Existing parameters are cleared first, so the result holds only the pairs parsed
            // from this body.
            QueryParamsViewModel.QueryParameters.Clear();
            // Carriage returns are dropped and blank lines skipped, and each line splits on its
            // first '=' only: "a=1\r\nb=x=y" gives a=1 and b="x=y".
            foreach (var pair in requestBody.Replace("\r", "").Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split("=".ToCharArray(), 2)))
            {
                QueryParamsViewModel.QueryParameters.Add(new QueryParams { Name = pair[0], Value = pair[1] });
            }
        }

        /// <summary>
        /// Url is assigned before the cookies because each cookie is stored against its base URL. Any
        /// failure, including an Enum.Parse name that does not match exactly, is sent to the bus.
        /// Steps that ran before the failure stay applied.
        /// </summary>
        internal void Load(TestCaseRequest testCaseRequest)
        {
            try
            {
            HttpMethod = testCaseRequest.HttpMethod;
            RequestBody.Text = testCaseRequest.RequestBody;
            Url = testCaseRequest.Uri;
            RequestHeader.Text = testCaseRequest.Headers;
            RequestParamIsNameValue = testCaseRequest.IsNameValue;
            if (testCaseRequest.IsNameValue)
            {
                LoadNameValuePairs(testCaseRequest.RequestBody);
            }

                foreach (var cookie in testCaseRequest.Config.Cookies)
                {
                    CookieMonster.upsertCookie2(new Uri(Url).GetBaseUrl(), cookie.Name, cookie.Path, cookie.Cookie, cookie.IncludeInRequest);
                }

                var ba = testCaseRequest.Config.BasicAuthentication;

                if (ba != null)
                {
                    // The saved password is already encrypted, and upsertAccount encrypts what it is given.
                    BasicAuthCop.upsertAccount(ba.Username, BraviNo.FS.BraviNoHost.Common.StringEncryptionOps.encryptor.Decrypt(ba.Password), ba.UseAsDefault, ba.Scope, ba.AppliesTo);
                }

                var x509 = testCaseRequest.Config.X509Certificates;

                if (x509 != null)
                {
                    var storeName = (StoreName) Enum.Parse(typeof (StoreName), x509.StoreName);
                    var storeLocation = (StoreLocation) Enum.Parse(typeof (StoreLocation), x509.StoreLocation);
                    var findType = (X509FindType) Enum.Parse(typeof (X509FindType), x509.FindType);

                    X509CertCop.upsertX509SearchCriteria(storeName, storeLocation, findType, x509.FindValue, x509.OnlyValidCertificates, x509.UseAsDefault, x509.IgnoreCertificateErrors);
                }
            }
            catch (Exception exc)
            {
                RestBus.send(exc);
            }
        }
        public QueryParamsViewModel QueryParamsViewModel
        {
            get;
            set;
        }
        public ReactiveUI.Xaml.ReactiveAsyncCommand ExportRequestCommand { get; private set; }
        public ReactiveUI.Xaml.ReactiveAsyncCommand SettingsCommand { get; private set; }
        public ICSharpCode.AvalonEdit.Document.TextDocument RequestHeader
        {
            get { return _RequestHeader; }
            set
            {
                // Header text is updated before the document field, and a null document counts as
                // empty text.
                this.RequestHeaderText = value == null ? "" : value.Text;
                this.RaiseAndSetIfChanged(x => x.RequestHeader, ref _RequestHeader, value);
            }
        }

        public ScriptingViewModel ScriptViewModel
        {
            get;
            private set;
        }
        public System.Windows.Visibility NonFuncTestButtonsVisibility
        {
            get { return _NonFuncTestButtonsVisibility; }
            set { this.RaiseAndSetIfChanged(x => x.NonFuncTestButtonsVisibility, ref _NonFuncTestButtonsVisibility, value); }
        }

        public bool IsDoingFunctionalTestCase
        {
            get { return _isDoingFuncTestCase; }
            set
            {
                _isDoingFuncTestCase = value;
                // Turning functional-test mode on hides the other buttons, and turning it off
                // shows them; this property itself raises no change notification.
                NonFuncTestButtonsVisibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public string RequestHeaderText
        {
            get { return _RequestHeaderText; }
            set
            {
                var doRequestHeaderInvalidate = false;

                // The comparison must happen before RaiseAndSetIfChanged overwrites the field, or
                // a change could not be detected afterwards.
                if (value != _RequestHeaderText)
                {
                    doRequestHeaderInvalidate = true;
                }

                this.RaiseAndSetIfChanged(x => x.RequestHeaderText, ref _RequestHeaderText, value);

                if (doRequestHeaderInvalidate)
                {
                    // Bindings on RequestHeader are told to refresh whenever its text changes.
                    this.raisePropertyChanged("RequestHeader");
                }
            }
        }
        
        public AuthMode AuthenticationMode
        {
            get;
            private set;
        }
        public string RequestBodyText
        {
            get
            {
                // In name/value mode the body is rebuilt from the parameter grid on every read and
                // cached in the field. Otherwise the last assigned text is returned.
                if (this.RequestParamIsNameValue)
                {
                    _RequestBodyText = QueryParamsViewModel.AsKeyValueString();
                }
                return _RequestBodyText;
            }
            set
            {
                _RequestBodyText = value;
            }
        }

        public bool CanSendNameValuePairs
        {
            get { return _CanSendNameValuePairs.Value; }
        }

        public System.Windows.Visibility ScriptActiveVisibility
        {
            get { return _ScriptActiveVisibility.Value; }
        }

        /// <summary>
        /// Required makes a missing Url a validation error for the validated base object.
        /// </summary>
        [Required]
        public string Url
        {
            get { return _Url; }
            set { this.RaiseAndSetIfChanged(x => x.Url, ref _Url, value); }
        }
        
        public ReactiveUI.ReactiveCollection<string> HttpVerbs { get; private set; }

        public string HttpMethod
        {
            get { return _HttpMethod; }
            set
            {
                // A ComboBoxItem converts to strings like "System.Windows.Controls.ComboBoxItem:
                // PUT"; removing the type name, the colon and the spaces leaves "PUT", and a plain
                // "GET" passes through unchanged.
                var newVal = value.Replace(typeof(ComboBoxItem).FullName, "").Trim(':').Trim();

                this.RaiseAndSetIfChanged(x => x.HttpMethod, ref _HttpMethod, newVal);
            }
        }

        public string HttpVersion
        {
            // The same prefix stripping happens on read here, so a stored ComboBoxItem string
            // comes back as just the version, such as "1.1".
            get { return _HttpVersion.Replace(typeof(ComboBoxItem).FullName, "").Trim(':').Trim(); }
            set { this.RaiseAndSetIfChanged(x => x.HttpVersion, ref _HttpVersion, value); }
        }
        
        public string FileCount
        {
            get { return _FileCount.Value; }
        }
        private bool _RequestParamIsNameValue;
        private ICSharpCode.AvalonEdit.Document.TextDocument _RequestBody;
        private ReactiveUI.ObservableAsPropertyHelper<ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition> _RequestParamHighlightingMode;
        private ReactiveUI.ReactiveCollection<Tuple<string, string>> _HttpFiles;
        private string _appliesTo;

        public bool RequestParamIsNameValue
        {
            get { return _RequestParamIsNameValue; }
            set {
                this.RaiseAndSetIfChanged(x => x.RequestParamIsNameValue, ref _RequestParamIsNameValue, value);

                // The inverse property is computed, so its change is raised by hand whenever this
                // one is set.
                this.raisePropertyChanged("RequestParamIsNotNameValue");

                // Switching modes replaces the body text: true builds it from the parameter grid,
                // false takes the body document's text.
                RequestBodyText = _RequestParamIsNameValue ? QueryParamsViewModel.AsKeyValueString() : _RequestBody.Text;
            }
        }

        public bool RequestParamIsNotNameValue
        {
            get { return !RequestParamIsNameValue; }
        }

        public ICSharpCode.AvalonEdit.Document.TextDocument RequestBody
        {
            get 
            {
                return _RequestBody; 
            }
            set 
            {
                // The body text is copied before the document field is updated, and a null
                // document counts as empty text.
                this.RequestBodyText = value == null ? "" : value.Text;
                this.RaiseAndSetIfChanged(x => x.RequestBody, ref _RequestBody, value); 
            }
        }

        public ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition RequestParamHighlightingMode
        {
            get { return _RequestParamHighlightingMode.Value; }
        }

        public ReactiveUI.ReactiveCollection<Tuple<string, string>> HttpFiles
        {
            get { return _HttpFiles; }
        }

        public AbstractFoldingStrategy RequestFoldingStrategy { get; private set; }

        public string AppliesTo
        {
            get { return _appliesTo; }
            set
            {
                // The script view model is kept on the same AppliesTo key as this request.
                _appliesTo = value;
                ScriptViewModel.AppliesTo = value;

                // Without a Url, the localhost:80 endpoint is used. Set Url before AppliesTo,
                // because a relative Url makes this constructor throw.
                var myUri = new Uri(string.IsNullOrWhiteSpace(_Url) ? "http://localhost:80" : Url);
                var ep = string.Format("{0}:{1}", myUri.Host, myUri.Port);

                AuthenticationMode = ClientAuthModeCop.getAuthModeEnum(ep, _appliesTo);
            }
        }
    }
}
