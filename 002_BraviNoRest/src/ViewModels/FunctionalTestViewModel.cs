/*
 * Runs one functional REST test tab: it loads a JSON test file into request and expected-response
 * panes, sends the request through an HttpTestViewModel, and judges the reply. StartTestCommand
 * triggers the send. A bus HttpCallMessage marked Received for the same AppliesTo then sets
 * TestCaseStatus to CallCompleted, and a subscription on that status runs ProcessTestResponse.
 * That method fills the actual panes, diffs actual against expected with ignored headers patched,
 * runs any validation rules, and sets Passed or Failed. Status changes in turn drive the color and
 * message shown. HttpReqViewModel must be set and SetupHttpTestViewModel called before a file is
 * loaded or a test is started, since both paths go through those view models.
 */
namespace BraviNo.Rest.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reactive.Linq;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Folding;
    using ICSharpCode.AvalonEdit.Highlighting;
    using ICSharpCode.AvalonEdit.Highlighting.Xshd;
    using GitSharp;
    using Microsoft.FSharp.Core;
    using ReactiveUI;
    using ReactiveUI.Xaml;
    using RestSharp;
    using BraviNo.CS.BraviNoHost.Common;
    using BraviNo.FS.BraviNoHost.Common;
    using BraviNo.Rest.Constants;
    using BraviNo.Rest.Core;
    using BraviNo.Rest.Core.Config;
    using BraviNo.Rest.Core.Logic;
    using BraviNo.Rest.Core.Logic.TestCase;
    using BraviNo.Rest.DataAccess;
    using BraviNo.Rest.Editor;
    using BraviNo.Rest.Entities.TestCase;
    using BraviNo.Rest.Messaging;
    using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
    
    
    /// <summary>
    /// Holds the state of one test tab. The four editor documents are created once in the
    /// constructor and afterwards only their Text is replaced, so views bound to them keep the same
    /// instances.
    /// </summary>
    public class FunctionalTestViewModel : ReactiveValidatedObject {
        
        public System.Windows.Visibility _TestInProgressVisibility;
        
        /// <summary>
        /// Every place in this class that flattens a response into one string joins the trimmed
        /// header block to the body with this separator. The diff inputs, the saved Expected text
        /// and the text given to parseRaw therefore all have the same shape.
        /// </summary>
        internal const string HttpRespSeparator = "\r\n\r\n\r\n";
        
        private TextDocument _ActualResponseBody;
        
        /// <summary>
        /// Fed by the actual-pane content-type pipeline in SetupBodyHighlighting; the expected-pane
        /// helper further down works the same way.
        /// </summary>
        private ObservableAsPropertyHelper<IHighlightingDefinition> _ActualResponseBodyHighlightingMode;
        
        private TextDocument _ActualResponseHeader;
        
        private IHighlightingDefinition _ActualResponseHeaderHighlightingMode;
        
        private string _AppliesTo;
        
        private bool _CompareActualVsExpected;
        
        private TextDocument _ExpectedResponseBody;
        
        private ObservableAsPropertyHelper<IHighlightingDefinition> _ExpectedResponseBodyHighlightingMode;
        
        private TextDocument _ExpectedResponseHeader;
        
        private IHighlightingDefinition _ExpectedResponseHeaderHighlightingMode;
        
        private bool _IsCallInProgress;
        
        private bool _IsViewDiffEnabled;
        
        private bool _IsViewValidationsEnabled;
        
        private Diff _ResponseDiff;
        
        private TestCaseStatus _TestCaseStatus;
        
        private TestFileViewModel _TestFile;
        
        /// <summary>
        /// Built in the constructor from ResponseDiff and ValidationResult; the view reads it
        /// through TestResultShortSummary.
        /// </summary>
        private ObservableAsPropertyHelper<string> _TestResultShortSummary;
        
        /// <summary>
        /// Holds either a WPF color name such as "Gray" or a hex value such as "#80CC99", as chosen
        /// by the status subscription in the constructor.
        /// </summary>
        private string _TestStatusColor;
        
        private string _TestStatusMessage;
        
        private string _Url;
        
        private TestValidationResult _ValidationResult;
        
        private double _ViewDiffButtonOpacity;
        
        private double _ViewValidationsButtonOpacity;
        
        /// <summary>
        /// Counts the completion messages handled by the listener in SetupListeners.
        /// </summary>
        private int counter;
        
        public FunctionalTestViewModel() {
            // An empty test, as LoadTestFile gives for an empty file, until a test file is loaded.
            this.FunctionalTest = new FunctionalTestFile();
            // On by default, so ProcessTestResponse diffs actual against expected unless the view
            // turns this off.
            this.CompareActualVsExpected = true;
            // 0.5 is the dimmed look of a disabled button and 1 the full look; ProcessTestResponse
            // and the TestFileViewModel setter switch between the two together with the matching
            // enabled flags.
            this.ViewDiffButtonOpacity = this.ViewValidationsButtonOpacity = 0.5;
            this.IsViewValidationsEnabled = false;
            // Empty documents mean that ActualResponseHeaderText, ExpectedResponseHeaderText and
            // the diff code can read Text before any response or file has arrived.
            this._ActualResponseHeader = new TextDocument {
                Text = ""
            };
            this._ActualResponseBody = new TextDocument {
                Text = ""
            };
            this._ExpectedResponseHeader = new TextDocument {
                Text = ""
            };
            this._ExpectedResponseBody = new TextDocument {
                Text = ""
            };
            // The message carries this instance, so whoever shows the result can read ResponseDiff
            // and ValidationResult from it directly.
            this.ViewDiffCommand = new ReactiveCommand();
            this.ViewDiffCommand.Subscribe(_ => {
                RestBus.send(new ViewTestResultMessage(typeof(FunctionalTestViewModel).FullName) {
                    TestCase = this.AppliesTo,
                    FunctionalTestViewModel = this
                });
            });
            // An exception thrown inside the handler is posted on the bus as a message instead of
            // being left on the command.
            this.ViewDiffCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
            this.StartTestCommand = new ReactiveCommand();
            this.StartTestCommand.Subscribe(_ => {
                // Only a test whose call goes out shows "in progress".
                if (this.IsUriValid) {
                    this.TestCaseStatus = TestCaseStatus.InProgress;
                    // The send runs in HttpTestViewModel. The result does not come back as a
                    // return value; it arrives later through the bus listener in SetupListeners.
                    this.HttpTestViewModel.SendHttpRequestCommand.Execute(null);
                } else {
                    RestBus.send(new MessageBoxMessage(typeof(FunctionalTestViewModel).FullName) {
                        Message = "URI is invalid",
                        Title = "Unable to start test",
                        Level = Level.Error
                    });
                }
            });
            this.StartTestCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
            this.PromoteCommand = new ReactiveCommand();
            this.PromoteCommand.Subscribe(_ => {
                // The copy runs first, so that the save that follows writes the actual response as
                // the new expected text.
                this.MoveActualResponseToExpected();
                this.SaveTestCommand.Execute(null);
            });
            this.PromoteCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
            this.SaveTestCommand = new ReactiveCommand();
            this.SaveTestCommand.Subscribe(_ => {
                this.SaveTestFile();
            });
            this.SaveTestCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
            // ReactiveUI's WhenAny also emits the current value on subscription, so the status
            // text is filled in right away from the initial status.
            IObservable<TestCaseStatus> statusChanged = this.WhenAny(x => x.TestCaseStatus, x => x.Value);
            // Maps each status to a back color and a message. Any status not tested for here, such
            // as the initial one, falls through to LightGray "Test not started".
            statusChanged.Subscribe(stat => {
                this.IsCallInProgress = (stat == TestCaseStatus.InProgress);
                if ((stat == TestCaseStatus.InProgress)) {
                    this.SetTestStatus("Gray", "Test in progress");
                    return;
                }
                if ((stat == TestCaseStatus.Passed)) {
                    this.SetTestStatus("#80CC99", "Passed");
                    return;
                }
                if ((stat == TestCaseStatus.Failed)) {
                    this.SetTestStatus("#D89090", "Failed");
                    return;
                }
                if ((stat == TestCaseStatus.Stopped)) {
                    this.SetTestStatus("Gray", "Test Stopped");
                    return;
                }
                if ((stat == TestCaseStatus.CallCompleted)) {
                    this.SetTestStatus("Gray", "Call completed.");
                    return;
                }
                this.SetTestStatus("LightGray", "Test not started");
            });
            // A second subscription on the same stream. ProcessTestResponse may set the status
            // again to Passed or Failed, and both subscriptions handle that change too. When
            // comparison is off and the file has no validation rules, nothing changes the status,
            // and it stays at "Call completed.".
            statusChanged.Subscribe(stat => {
                if ((stat == TestCaseStatus.CallCompleted)) {
                    this.ProcessTestResponse();
                    // The test now has its result, which is what Completed listeners wait for.
                    RestBus.send(new HttpCallMessage(typeof(FunctionalTestViewModel).FullName) {
                        CallStatus = HttpCallStatus.Completed,
                        AppliesTo = this.AppliesTo
                    });
                }
            });
            // Recomputed whenever either the diff or the validation result changes. A null diff or
            // a null result counts as 0. Example: a diff with 2 changed sections and one rule
            // whose Status is "Fail" gives "Found 2 diff(s) and 1 validation errors".
            this._TestResultShortSummary = this.WhenAny(x => x.ResponseDiff, x => x.ValidationResult, (diff, valres) => new {
                    ResponseDiff = diff.Value,
                    ValidationResult = valres.Value
                }).Select(x => {
                    GitSharp.Diff responseDiff = x.ResponseDiff;
                    TestValidationResult validationResult = x.ValidationResult;
                    int failedValidationCount = 0;
                    if ((validationResult != null)) {
                        // Any rule whose Status is not exactly "Pass" counts as a failure.
                        failedValidationCount = validationResult.ValidationRules.Count(d => (d.Status != "Pass"));
                    }
                    // Only sections not marked Unchanged count, so a diff with no changes gives 0.
                    int diffCount = ((responseDiff == null) ? 0 : responseDiff.Count(f => (f.Status != Diff.SectionStatus.Unchanged)));
                    return string.Format("Found {0} diff(s) and {1} validation errors", diffCount, failedValidationCount);
                }).ToProperty(this, x => x.TestResultShortSummary, "Test not started");
            // Highlighting and listeners are wired last, after the documents they read from exist.
            this.SetupHeaderHighlighting();
            this.SetupBodyHighlighting();
            this.SetupListeners();
        }
        
        public TextDocument ActualResponseBody {
            get {
                return this._ActualResponseBody;
            }
        }
        
        /// <summary>
        /// Holds JSON highlighting until the first content-type value has been worked out, then
        /// follows the actual header text.
        /// </summary>
        public IHighlightingDefinition ActualResponseBodyHighlightingMode {
            get {
                return this._ActualResponseBodyHighlightingMode.Value;
            }
        }
        
        /// <summary>
        /// Set by SetupBodyHighlighting to brace folding for JSON and to XML folding otherwise.
        /// </summary>
        public AbstractFoldingStrategy ActualResponseFoldingStrategy {
            get;
            set;
        }
        
        public TextDocument ActualResponseHeader {
            get {
                return this._ActualResponseHeader;
            }
        }
        
        public IHighlightingDefinition ActualResponseHeaderHighlightingMode {
            get {
                return this._ActualResponseHeaderHighlightingMode;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ActualResponseHeaderHighlightingMode, ref this._ActualResponseHeaderHighlightingMode, value);
            }
        }
        
        /// <summary>
        /// Read by the actual-pane content-type pipeline in SetupBodyHighlighting.
        /// </summary>
        public string ActualResponseHeaderText {
            get {
                return this.ActualResponseHeader.Text;
            }
        }
        
        /// <summary>
        /// Reads through HttpTestViewModel, so it can only be used after SetupHttpTestViewModel.
        /// GetActualResponseXml treats a null value here as "no call made yet".
        /// </summary>
        public IRestResponse ActualRestResponse {
            get {
                return this.HttpTestViewModel.HttpResponseViewModel.RestResponse;
            }
        }
        
        /// <summary>
        /// Serves as the key that picks this test's bus messages and its HeadersNotValidated
        /// setting. SetupHttpTestViewModel passes every change on to the request and test view
        /// models.
        /// </summary>
        public string AppliesTo {
            get {
                return this._AppliesTo;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.AppliesTo, ref this._AppliesTo, value);
            }
        }
        
        public bool CompareActualVsExpected {
            get {
                return this._CompareActualVsExpected;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.CompareActualVsExpected, ref this._CompareActualVsExpected, value);
            }
        }
        
        public TextDocument ExpectedResponseBody {
            get {
                return this._ExpectedResponseBody;
            }
        }
        
        public IHighlightingDefinition ExpectedResponseBodyHighlightingMode {
            get {
                return this._ExpectedResponseBodyHighlightingMode.Value;
            }
        }
        
        public AbstractFoldingStrategy ExpectedResponseFoldingStrategy {
            get;
            set;
        }
        
        public TextDocument ExpectedResponseHeader {
            get {
                return this._ExpectedResponseHeader;
            }
        }
        
        public IHighlightingDefinition ExpectedResponseHeaderHighlightingMode {
            get {
                return this._ExpectedResponseHeaderHighlightingMode;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ExpectedResponseHeaderHighlightingMode, ref this._ExpectedResponseHeaderHighlightingMode, value);
            }
        }
        
        public string ExpectedResponseHeaderText {
            get {
                return this.ExpectedResponseHeader.Text;
            }
        }
        
        public FunctionalTestFile FunctionalTest {
            get;
            set;
        }
        
        /// <summary>
        /// Goes through the TestFileViewModel getter, so it throws when no test file is set.
        /// </summary>
        public string FunctionalTestPath {
            get {
                return Path.GetDirectoryName(this.TestFileViewModel.TreePath);
            }
        }
        
        public HttpRequestViewModel HttpReqViewModel {
            get;
            set;
        }
        
        public HttpTestViewModel HttpTestViewModel {
            get;
            set;
        }
        
        /// <summary>
        /// Has no field of its own; the IsCallInProgress setter raises its change notification.
        /// </summary>
        public bool IsCallCompleted {
            get {
                return !this.IsCallInProgress;
            }
        }
        
        public bool IsCallInProgress {
            get {
                return this._IsCallInProgress;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.IsCallInProgress, ref this._IsCallInProgress, value);
                // IsCallCompleted is derived, so it must be announced by hand each time its source
                // changes.
                this.raisePropertyChanged("IsCallCompleted");
            }
        }
        
        /// <summary>
        /// Has no field of its own; its change notification is raised from the TestCaseStatus
        /// setter.
        /// </summary>
        public bool IsTestCaseNotPassed {
            get {
                return !(this.TestCaseStatus == TestCaseStatus.Passed);
            }
        }
        
        public bool IsViewDiffEnabled {
            get {
                return this._IsViewDiffEnabled;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.IsViewDiffEnabled, ref this._IsViewDiffEnabled, value);
            }
        }
        
        public bool IsViewValidationsEnabled {
            get {
                return this._IsViewValidationsEnabled;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.IsViewValidationsEnabled, ref this._IsViewValidationsEnabled, value);
            }
        }
        
        public ReactiveCommand PromoteCommand {
            get;
            private set;
        }
        
        public Diff ResponseDiff {
            get {
                return this._ResponseDiff;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ResponseDiff, ref this._ResponseDiff, value);
            }
        }
        
        public ReactiveCommand SaveTestCommand {
            get;
            private set;
        }
        
        public ReactiveCommand StartTestCommand {
            get;
            private set;
        }
        
        public TestCaseStatus TestCaseStatus {
            get {
                return this._TestCaseStatus;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.TestCaseStatus, ref this._TestCaseStatus, value);
                this.raisePropertyChanged("IsTestCaseNotPassed");
            }
        }
        
        /// <summary>
        /// False for a test from the start screen, which has no file.
        /// </summary>
        public bool HasTestFile {
            get {
                return (this._TestFile != null);
            }
        }
        
        /// <summary>
        /// The getter throws when no test file is set; callers that read it must check
        /// HasTestFile first.
        /// </summary>
        public TestFileViewModel TestFileViewModel {
            get {
                if ((this._TestFile == null)) {
                    throw new ArgumentNullException("The Test file cannot be empty!");
                }
                return this._TestFile;
            }
            // The field is assigned before LoadTestFile runs, because LoadTestFile reads it back
            // through the getter. Setting null therefore throws from that read. The validations
            // button is enabled only when the loaded test has at least one rule.
            set {
                this._TestFile = value;
                this.LoadTestFile();
                if ((this.FunctionalTest != null)) {
                    this.IsViewValidationsEnabled = (this.FunctionalTest.Validations.Count > 0);
                    this.ViewValidationsButtonOpacity = (this.IsViewValidationsEnabled ? 1 : 0.5);
                }
            }
        }
        
        public System.Windows.Visibility TestInProgressVisibility {
            get {
                return this._TestInProgressVisibility;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.TestInProgressVisibility, ref this._TestInProgressVisibility, value);
            }
        }
        
        public string TestResultShortSummary {
            get {
                return this._TestResultShortSummary.Value;
            }
        }
        
        public string TestStatusColor {
            get {
                return this._TestStatusColor;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.TestStatusColor, ref this._TestStatusColor, value);
            }
        }
        
        public string TestStatusMessage {
            get {
                return this._TestStatusMessage;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.TestStatusMessage, ref this._TestStatusMessage, value);
            }
        }
        
        /// <summary>
        /// Required lets the validated base class flag an empty Url. IsUriValid and IsValid also
        /// require it to parse as an absolute URI, since System.Uri throws on a null or relative
        /// string.
        /// </summary>
        [Required()]
        public string Url {
            get {
                return this._Url;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.Url, ref this._Url, value);
            }
        }
        
        public TestValidationResult ValidationResult {
            get {
                return this._ValidationResult;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ValidationResult, ref this._ValidationResult, value);
            }
        }
        
        public double ViewDiffButtonOpacity {
            get {
                return this._ViewDiffButtonOpacity;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ViewDiffButtonOpacity, ref this._ViewDiffButtonOpacity, value);
            }
        }
        
        public ReactiveCommand ViewDiffCommand {
            get;
            private set;
        }
        
        public double ViewValidationsButtonOpacity {
            get {
                return this._ViewValidationsButtonOpacity;
            }
            set {
                this.RaiseAndSetIfChanged(x => x.ViewValidationsButtonOpacity, ref this._ViewValidationsButtonOpacity, value);
            }
        }
        
        /// <summary>
        /// A silent check used by StartTestCommand, which shows its own message box. IsValid is the
        /// variant that reports the error itself.
        /// </summary>
        private bool IsUriValid {
            get {
                try {
                    new System.Uri(this.Url);
                    return true;
                } catch {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Must run after HttpReqViewModel is set and before a test is started or a response is
        /// processed. Each call replaces HttpTestViewModel and adds another pair of subscriptions.
        /// </summary>
        public void SetupHttpTestViewModel() {
            this.AppliesTo = this.HttpReqViewModel.AppliesTo;
            this.HttpTestViewModel = new HttpTestViewModel {
                AppliesTo = this.HttpReqViewModel.AppliesTo,
                HttpRequestViewModel = this.HttpReqViewModel,
                HttpResponseViewModel = new HttpResponseViewModel {
                    AppliesTo = this.HttpReqViewModel.AppliesTo
                }
            };
            // WhenAny emits the current Url at once, so the new test view model starts with it,
            // and then receives every later change.
            var urlChanges = this.WhenAny(x => x.Url, x => x.Value);
            urlChanges.Subscribe(u => {
                this.HttpTestViewModel.Url = u;
            });
            var appliesToChanges = this.WhenAny(x => x.AppliesTo, x => x.Value);
            appliesToChanges.Subscribe(u => {
                // AppliesTo flows only one way: from this object to the test and request view
                // models.
                this.HttpTestViewModel.AppliesTo = this.HttpReqViewModel.AppliesTo = u;
            });
        }
        
        /// <summary>
        /// Returns one of three XML shapes. With no response it returns a Message element. With no
        /// content type but an error message it returns an ErrorMessage element. Otherwise it
        /// returns the raw XML built by TestCaseResponse from the response.
        /// </summary>
        internal XmlDocument GetActualResponseXml() {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if ((this.ActualRestResponse != null)) {
                foreach (Parameter header in this.ActualRestResponse.Headers) {
                    // A null header value is stored as the text "null". With repeated header
                    // names, the last one wins.
                    headers[header.Name] = ((header.Value == null) ? "null" : header.Value.ToString());
                }
                if (((this.ActualRestResponse.ContentType == null) 
                            && !string.IsNullOrWhiteSpace(this.ActualRestResponse.ErrorMessage))) {
                    XmlDocument errorXml = new XmlDocument();
                    // The error text is escaped first, so a message containing < or & still loads
                    // as XML.
                    errorXml.LoadXml(("<ErrorMessage>" 
                                    + (BraviNo.Core.Utils.EscapeXmlSpecialChars(this.ActualRestResponse.ErrorMessage) + "</ErrorMessage>")));
                    return errorXml;
                } else {
                    // Only the media type before the first ";" is passed on. For example,
                    // "application/json; charset=utf-8" becomes "application/json", and no
                    // content type becomes "".
                    ITestCaseResponse testCaseResponse = TestCaseResponse.create((this.ActualRestResponse.ContentType ?? "").Split(new string[] {
                                ";"}, 2, System.StringSplitOptions.None).First(), this.ActualRestResponse.Content, headers, ((int)(this.ActualRestResponse.StatusCode)), Enum.GetName(typeof(HttpStatusCode), this.ActualRestResponse.StatusCode));
                    XmlDocument responseXml = new XmlDocument();
                    // LoadXml throws XmlException if Raw is not well-formed, and nothing in this
                    // method catches it.
                    responseXml.LoadXml(testCaseResponse.Raw);
                    return responseXml;
                }
            } else {
                XmlDocument messageXml = new XmlDocument();
                messageXml.LoadXml("<Message>Execute the test case to be able to create new validation</Message>");
                return messageXml;
            }
        }
        
        /// <summary>
        /// Lets other classes raise change notifications on this object for properties they know
        /// have changed.
        /// </summary>
        internal void RaisePropertyChanged(string property) {
            this.raisePropertyChanged(property);
        }
        
        /// <summary>
        /// Builds the expected response string used for the diff, so that headers listed under
        /// "HeadersNotValidated" do not count as differences. For each such header found both in the
        /// actual response and in the expected header text, the expected value is replaced by the
        /// actual value. Returns "" when the expected body is blank, which makes the caller judge
        /// the test by status code alone.
        /// </summary>
        private string GetModifiedExpectedResp(string actualRespHeaders) {
            if (string.IsNullOrWhiteSpace(this.ExpectedResponseBody.Text)) {
                return "";
            } else {
                // Reads the live response, so this requires a non-null RestResponse;
                // ProcessTestResponse checks for one before calling.
                IList<Parameter> responseHeaders = this.HttpTestViewModel.HttpResponseViewModel.RestResponse.Headers;
                // The test-level list comes first and the global list is appended without
                // duplicates. Example: test "Date, ETag" and global "Date,Server" give Date, ETag,
                // Server. Names are trimmed and compared case-sensitively.
                SettingsDTO testHeaders = SettingsCop.getSetting("HeadersNotValidated", this.AppliesTo);
                SettingsDTO globalHeaders = SettingsCop.getSetting("HeadersNotValidated", AppConstants.AppliesToGlobal);
                List<string> expectedHeaders = new List<string>();
                if ((testHeaders != null)) {
                    expectedHeaders.AddRange(testHeaders.ItemValue.Split(',').Select(s => s.Trim()));
                }
                if ((globalHeaders != null)) {
                    foreach (string headerName in globalHeaders.ItemValue.Split(',').Select(s => s.Trim())) {
                        if (!expectedHeaders.Contains(headerName)) {
                            expectedHeaders.Add(headerName);
                        }
                    }
                }
                // Has the same header, separator and body shape as the actual string built in
                // ProcessTestResponse, so the two line up in the diff.
                string expectedresponse = (this.ExpectedResponseHeader.Text.Trim() + (HttpRespSeparator + this.ExpectedResponseBody.Text));
                foreach (string ignoredheader in expectedHeaders) {
                    // Only the first actual header with exactly this name is used; the name match
                    // is case-sensitive.
                    Parameter matchingHeader = responseHeaders.FirstOrDefault(s => (s.Name == ignoredheader));
                    bool iswithintheheader = false;
                    if ((matchingHeader != null)) {
                        string actualvalue = matchingHeader.Value.ToString();
                        string modifiedexp = expectedresponse;
                        StringBuilder actualexpresp = new StringBuilder(modifiedexp);
                        StringBuilder headervalueactual = new StringBuilder();
                        // A sliding window of the last Name.Length + 1 characters is compared with
                        // "Name:". Once it matches, the following characters are collected up to
                        // the next CR or LF, and loop is left on that CR or LF. Example for "Date:
                        // Mon\r\n": the window reaches "Date:", then " Mon" is collected. Because
                        // the separator follows the trimmed header block, a match on the last
                        // header line still ends at a CR.
                        List<char> previouscharacters = new List<char>((ignoredheader.Length + 1));
                        int loop = -1;
                        foreach (char c in modifiedexp) {
                            loop = (loop + 1);
                            if ((previouscharacters.Count == (ignoredheader.Length + 1))) {
                                previouscharacters.RemoveAt(0);
                            }
                            previouscharacters.Add(c);
                            if ((string.Join("", previouscharacters) == (ignoredheader + ":"))) {
                                iswithintheheader = true;
                            } else {
                                if (iswithintheheader) {
                                    if (((c == '\r') || (c == '\n'))) {
                                        break;
                                    } else {
                                        headervalueactual.Append(c);
                                    }
                                }
                            }
                        }
                        // Each listed header found in the expected text gets the actual value in
                        // turn. Only that header's line is changed, which ends where the loop
                        // stopped. For example, with expected "Date: Mon" and actual "Tue", that
                        // "Mon" becomes "Tue" and any "Mon" in the body stays.
                        if (iswithintheheader) {
                            // The replacement span starts at loop minus the collected length,
                            // which is the first character after the colon. Only the trimmed value
                            // inside that span is swapped. The builder is made from the text as it
                            // stands at the start of this pass, so changes made for earlier
                            // headers are kept.
                            expectedresponse = actualexpresp.Replace(headervalueactual.ToString().Trim(), actualvalue, loop - headervalueactual.Length, headervalueactual.Length).ToString();
                        }
                    }
                }
                // When no listed header was found in both the actual response and the expected
                // text, the expected text is compared unchanged.
                return expectedresponse;
            }
        }
        
        /// <summary>
        /// For a name-value request, the body is taken from the query-parameter pairs instead of
        /// the body editor. The result is the pretty-printed JSON that LoadTestFile later reads
        /// back from the Input field.
        /// </summary>
        private string GetTestCaseRequestInput() {
            string requestBody = this.HttpReqViewModel.RequestBodyText;
            bool isNameValue = this.HttpReqViewModel.RequestParamIsNameValue;
            if (isNameValue) {
                requestBody = this.HttpReqViewModel.QueryParamsViewModel.AsKeyValueString();
            }
            ClientConfig clientConfig = new ClientConfig(this.AppliesTo, this.Url);
            JsonPrettyPrinter prettyPrinter = new JsonPrettyPrinter(new JsonPPStrategyContext());
            TestCaseRequest tcRequest = new TestCaseRequest(this.Url, this.HttpReqViewModel.HttpMethod, clientConfig, requestBody, isNameValue, this.HttpReqViewModel.RequestHeaderText);
            return prettyPrinter.PrettyPrint(Utils.jsonSerialize(tcRequest));
        }
        
        /// <summary>
        /// Used before saving. Unlike IsUriValid, it tells the user through a message box when the
        /// Url does not parse.
        /// </summary>
        private bool IsValid() {
            try {
                new System.Uri(this.Url);
                return true;
            } catch {
                RestBus.send(new MessageBoxMessage(typeof(FunctionalTestViewModel).FullName) {
                    Title = "Invalid Test",
                    Message = "Uri is invalid.",
                    Level = Level.Error
                });
                return false;
            }
        }
        
        /// <summary>
        /// Builds a new JSON highlighting definition from the embedded xshd resource on every call.
        /// </summary>
        private IHighlightingDefinition JsonHighlightingMode() {
            return HighlightingLoader.Load(new XmlTextReader(new MemoryStream(AppResources.Json)), HighlightingManager.Instance);
        }
        
        /// <summary>
        /// A missing file changes nothing. A blank file resets FunctionalTest to an empty test and
        /// leaves the panes and Url as they were. Any other content must deserialize as a
        /// FunctionalTestFile whose Input holds a serialized TestCaseRequest. Requires
        /// HttpReqViewModel to be set.
        /// </summary>
        private void LoadTestFile() {
            if ((this.TestFileViewModel != null)) {
                string tree = this.TestFileViewModel.TreePath;
                if (File.Exists(tree)) {
                    string testfilejson = Utils.fileToString(tree);
                    this.FunctionalTest = new FunctionalTestFile();
                    if (!string.IsNullOrWhiteSpace(testfilejson)) {
                        FunctionalTestFile testfileformat = Utils.jsonDeserialize<FunctionalTestFile>(testfilejson);
                        this.FunctionalTest = testfileformat;
                        TestCaseRequest tcrequest = Utils.jsonDeserialize<TestCaseRequest>(testfileformat.Input);
                        this.HttpReqViewModel.HttpMethod = tcrequest.HttpMethod;
                        this.HttpReqViewModel.RequestBody.Text = tcrequest.RequestBody;
                        this.HttpReqViewModel.RequestHeader.Text = tcrequest.Headers;
                        // The send reads the header text, which only the header editor copies from the document.
                        this.HttpReqViewModel.RequestHeaderText = tcrequest.Headers;
                        this.HttpReqViewModel.RequestParamIsNameValue = tcrequest.IsNameValue;
                        // A name-value request keeps its pairs in the body string, so they are
                        // expanded back into the pairs editor.
                        if (tcrequest.IsNameValue) {
                            this.HttpReqViewModel.LoadNameValuePairs(tcrequest.RequestBody);
                        }
                        Tuple<string, string> expected = testfileformat.SplitExpected();
                        this.ExpectedResponseHeader.Text = expected.Item1;
                        this.ExpectedResponseBody.Text = expected.Item2;
                        // The Url is set last. If SetupHttpTestViewModel has already run, its
                        // subscription passes the Url on to HttpTestViewModel.
                        this.Url = tcrequest.Config.Url;
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies the text only; nothing is saved until SaveTestCommand runs.
        /// </summary>
        private void MoveActualResponseToExpected() {
            this.ExpectedResponseHeader.Text = this.ActualResponseHeader.Text;
            this.ExpectedResponseBody.Text = this.ActualResponseBody.Text;
        }
        
        /// <summary>
        /// Fills the actual panes, then decides the result from the diff, then runs the validation
        /// rules, which can still turn the status to Failed. Without a response the test fails
        /// outright.
        /// </summary>
        private void ProcessTestResponse() {
            IRestResponse resp = this.HttpTestViewModel.HttpResponseViewModel.RestResponse;
            if ((resp != null)) {
                string headers = this.HttpTestViewModel.HttpResponseViewModel.ResponseHeaders.Text.Trim();
                // Example: a status of OK gives the first line "HTTP 200 OK", followed by the
                // trimmed response headers.
                this.ActualResponseHeader.Text = string.Format("HTTP {0} {1}\r\n{2}", Convert.ToInt32(resp.StatusCode), resp.StatusCode, headers);
                this.ActualResponseBody.Text = this.HttpTestViewModel.HttpResponseViewModel.ResponseBody.Text;
                this.IsViewValidationsEnabled = true;
                this.ViewValidationsButtonOpacity = 1;
                // Cleared first, so a diff from an earlier run is not shown for this one.
                this.ResponseDiff = null;
                if (this.CompareActualVsExpected) {
                    string expectedResp = this.GetModifiedExpectedResp(this.HttpTestViewModel.HttpResponseViewModel.ResponseHeaders.Text);
                    if (!string.IsNullOrWhiteSpace(expectedResp)) {
                        // Both sides are built as trimmed header text, then the separator, then
                        // the body.
                        Diff diff = new Diff((this.ActualResponseHeader.Text.Trim() + (HttpRespSeparator + this.HttpTestViewModel.HttpResponseViewModel.ResponseBody.Text)), expectedResp);
                        if (diff.HasDifferences) {
                            this.ResponseDiff = diff;
                            this.TestCaseStatus = TestCaseStatus.Failed;
                            this.IsViewDiffEnabled = true;
                            this.ViewDiffButtonOpacity = 1;
                        } else {
                            this.TestCaseStatus = TestCaseStatus.Passed;
                        }
                    } else {
                        // Used when the expected body is blank: any 2xx status passes. Example:
                        // 204 passes, while 302 and 500 fail.
                        int infoStatus = ((int)(resp.StatusCode));
                        this.TestCaseStatus = (((infoStatus >= 200) 
                                    && (infoStatus < 300)) ? TestCaseStatus.Passed : TestCaseStatus.Failed);
                    }
                }
                // Cleared so that an earlier run's result does not remain when validation stops
                // early.
                this.ValidationResult = null;
                if ((this.FunctionalTest.Validations.Count > 0)) {
                    XmlDocument actresponse = this.GetActualResponseXml();
                    XmlDocument expeResponse = null;
                    // When both expected panes are blank, the whole string is whitespace, and the
                    // validator receives null for the expected response.
                    string expectedResp = (this.ExpectedResponseHeaderText.Trim() + (HttpRespSeparator + this.ExpectedResponseBody.Text));
                    if (!string.IsNullOrWhiteSpace(expectedResp)) {
                        expeResponse = new XmlDocument();
                        try {
                            // If the expected text cannot be parsed, a warning is shown and
                            // validation is skipped. The status stays as the diff left it, and the
                            // caller still sends its Completed message.
                            expeResponse.LoadXml(TestCaseResponse.parseRaw(expectedResp));
                        } catch (Exception exc) {
                            MessageBoxMessage msgexc = new MessageBoxMessage(typeof(FunctionalTestValidationViewModel).FullName);
                            msgexc.Level = Level.Warning;
                            msgexc.Message = ("Unable to run custom validation rules. " + exc.Message);
                            msgexc.Title = "Invalid Expected Response";
                            RestBus.send(msgexc);
                            return;
                        }
                    }
                    TestValidator validationforresp = new TestValidator(actresponse, expeResponse, this.FunctionalTest.Validations);
                    this.ValidationResult = validationforresp.Validate();
                    // The diff button is enabled when a rule fails or the text differs.
                    if (this.ValidationResult.IsPass) {
                        this.IsViewDiffEnabled = this.ResponseDiff != null;
                        this.ViewDiffButtonOpacity = this.ResponseDiff != null ? 1 : 0.5;
                    } else {
                        this.IsViewDiffEnabled = true;
                        this.ViewDiffButtonOpacity = 1;
                        // A failed rule overrides a Passed status that came from the diff.
                        this.TestCaseStatus = TestCaseStatus.Failed;
                    }
                }
            } else {
                // No response object means the call produced nothing to compare, so the test is
                // marked Failed.
                this.TestCaseStatus = TestCaseStatus.Failed;
            }
        }
        
        /// <summary>
        /// Writes the current request and expected panes back to the test file as UTF-8 JSON.
        /// Nothing is written when the URI is invalid or no test file is behind the tab (a test
        /// from the start screen).
        /// </summary>
        private void SaveTestFile() {
            if (this.HasTestFile && this.IsValid()) {
                TestFile testFile = this.TestFileViewModel.TestFile;
                // The loaded test object is reused, so fields this method does not set, such as
                // Validations, are kept in the saved file.
                FunctionalTestFile functionalTest = ((this.FunctionalTest == null) ? new FunctionalTestFile() : this.FunctionalTest);
                functionalTest.Input = this.GetTestCaseRequestInput();
                functionalTest.Expected = (this.ExpectedResponseHeader.Text.Trim() + (HttpRespSeparator + this.ExpectedResponseBody.Text));
                functionalTest.FileName = testFile.FileName;
                functionalTest.Type = TestFileType.FunctionalTest;
                this.FunctionalTest = functionalTest;
                string path = this.TestFileViewModel.TreePath;
                JsonPrettyPrinter prettyPrinter = new JsonPrettyPrinter(new JsonPPStrategyContext());
                string updatedFile = prettyPrinter.PrettyPrint(Utils.jsonSerialize(functionalTest));
                // Overwrites the whole file with the new JSON.
                File.WriteAllText(path, updatedFile, Encoding.UTF8);
            }
        }
        
        /// <summary>
        /// Sets the color and message together, so the status bar never pairs one state's color
        /// with another state's text.
        /// </summary>
        private void SetTestStatus(string backColor, string msg) {
            this.TestStatusColor = backColor;
            this.TestStatusMessage = msg;
        }
        
        private void SetupBodyHighlighting() {
            // Takes the first Content-Type header, matched case-insensitively, and checks its
            // value with spaces removed. A value containing "/xml" gives XML, "/json" gives JSON,
            // and anything else or no header gives XML. Example: "Application/JSON; charset=utf-8"
            // becomes "application/json;charset=utf-8" and selects JSON.
            IObservable<Tuple<string, IHighlightingDefinition>> actualContentType = this.WhenAny(x => x.ActualResponseHeaderText, x => x.Value).Select(text => {
                Tuple<string, string> match = HttpHeaderParser.parse(text).Select(d => new Tuple<string,string>(d.Key.ToLowerInvariant(), d.Value)).FirstOrDefault(k => (k.Item1 == "content-type"));
                if ((match != null)) {
                    string contenttypeval = match.Item2.Trim();
                    if (contenttypeval.ToLowerInvariant().Replace(" ", "").Contains("/xml")) {
                        return new Tuple<string, IHighlightingDefinition>("xml", HighlightingManager.Instance.GetDefinition("XML"));
                    }
                    if (contenttypeval.ToLowerInvariant().Replace(" ", "").Contains("/json")) {
                        return new Tuple<string, IHighlightingDefinition>("json", this.JsonHighlightingMode());
                    }
                }
                return new Tuple<string, IHighlightingDefinition>("xml", HighlightingManager.Instance.GetDefinition("XML"));
            }).ObserveOnDispatcher();
            // JSON gets folding on curly braces, and every other case gets XML folding, in line
            // with the highlighting chosen above.
            actualContentType.Select(d => d.Item1).Subscribe(c => {
                if ((c == "json")) {
                    this.ActualResponseFoldingStrategy = new BraceFoldingStrategy {
                        OpeningBrace = '{',
                        ClosingBrace = '}'
                    };
                } else {
                    this.ActualResponseFoldingStrategy = new XmlFoldingStrategy();
                }
            });
            // JSON highlighting is the starting value, used until the pipeline produces its first
            // result.
            this._ActualResponseBodyHighlightingMode = actualContentType.Select(d => d.Item2).ToProperty(this, x => x.ActualResponseBodyHighlightingMode, JsonHighlightingMode());
            // Applies the same content-type rules to the expected header pane, so each pane is
            // highlighted from its own headers.
            IObservable<Tuple<string, IHighlightingDefinition>> expectedContentType = this.WhenAny(x => x.ExpectedResponseHeaderText, x => x.Value).Select(text => {
                Tuple<string, string> match = HttpHeaderParser.parse(text).Select(d => new Tuple<string,string>(d.Key.ToLowerInvariant(), d.Value)).FirstOrDefault(k => (k.Item1 == "content-type"));
                if ((match != null)) {
                    string contenttypeval = match.Item2.Trim();
                    if (contenttypeval.ToLowerInvariant().Replace(" ", "").Contains("/xml")) {
                        return new Tuple<string, IHighlightingDefinition>("xml", HighlightingManager.Instance.GetDefinition("XML"));
                    }
                    if (contenttypeval.ToLowerInvariant().Replace(" ", "").Contains("/json")) {
                        return new Tuple<string, IHighlightingDefinition>("json", this.JsonHighlightingMode());
                    }
                }
                return new Tuple<string, IHighlightingDefinition>("xml", HighlightingManager.Instance.GetDefinition("XML"));
            }).ObserveOnDispatcher();
            expectedContentType.Select(d => d.Item1).Subscribe(c => {
                if ((c == "json")) {
                    this.ExpectedResponseFoldingStrategy = new BraceFoldingStrategy {
                        OpeningBrace = '{',
                        ClosingBrace = '}'
                    };
                } else {
                    this.ExpectedResponseFoldingStrategy = new XmlFoldingStrategy();
                }
            });
            this._ExpectedResponseBodyHighlightingMode = expectedContentType.Select(d => d.Item2).ToProperty(this, x => x.ExpectedResponseBodyHighlightingMode, JsonHighlightingMode());
        }
        
        private void SetupHeaderHighlighting() {
            // Loads the key-value highlighting once from an embedded resource; both header panes
            // share the same definition object.
            MemoryStream keyStream = new MemoryStream(AppResources.KeyValues);
            this.ActualResponseHeaderHighlightingMode = (this.ExpectedResponseHeaderHighlightingMode = HighlightingLoader.Load(new XmlTextReader(keyStream), HighlightingManager.Instance));
        }
        
        private void SetupListeners() {
            // Completion arrives as a bus message shared by every open test. Only Received
            // messages for this AppliesTo count, and they are picked out before the throttle, so
            // other tests' messages cannot hide this test's own. Throttle keeps only the last of
            // them in any 10 ms burst, and the handler runs on the dispatcher because it drives
            // UI-bound properties.
            RestBus.listen<HttpCallMessage>().Where(x => ((this.AppliesTo == x.AppliesTo) 
                            && (x.CallStatus == HttpCallStatus.Received))).Throttle(System.TimeSpan.FromMilliseconds(10)).ObserveOnDispatcher().Subscribe(x => {
                    // The handler moves the status to CallCompleted, and the constructor's status
                    // subscription responds by running ProcessTestResponse.
                    this.counter++;
                    this.TestCaseStatus = TestCaseStatus.CallCompleted;
            });
        }
    }
}
