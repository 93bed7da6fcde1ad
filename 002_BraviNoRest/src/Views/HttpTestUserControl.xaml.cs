/*
 * Hosts one HTTP test: a URL held on its own view model, plus request and response child controls
 * whose view models it links into its own. The AppliesTo string, set on the control before it
 * loads, is copied into the view models on Loaded and used to filter RestBus messages. This way
 * each instance reacts only to the call-status, export and open-request messages meant for it. Bus
 * subscriptions are created on Loaded when none are active and disposed on Unloaded. Export builds
 * a TestCaseRequest from the current view model values and saves it as pretty-printed JSON.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Web;

using RestSharp;

using Microsoft.Win32;
using MahApps.Metro.Controls;

using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.Views.CustomControls;
using BraviNo.Rest.CustomUI;

using BraviNo.CS.BraviNoHost.Common;
using BraviNo.FS.BraviNoHost.Common;

using ICSharpCode.AvalonEdit.Editing;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for HttpTestUserControl.xaml
    /// </summary>
    public partial class HttpTestUserControl : UserControl
    {
        #region Properties

        private Window _owner;
        /// <summary>
        /// Bus subscriptions for this control. An empty list means none are active, and Loaded
        /// relies on that.
        /// </summary>
        private List<IDisposable> subs;

        public Window Owner
        {
            get { return this._owner; }
            // Passes the window on to both child controls, so setting Owner once after
            // construction covers them too.
            set { 
                this._owner = value;
                this.httpReqControl.Owner = value;
                this.httpRespControl.Owner = value;
            }
        }

        public HttpTestViewModel ViewModel { get; private set; }

        public string AppliesTo { get; set; }

        #endregion

        #region Constructors

        public HttpTestUserControl()
        {
            subs = new List<IDisposable>();
            ViewModel = new HttpTestViewModel();
            this.DataContext = ViewModel;
            InitializeComponent();

            // Must come after InitializeComponent, because the child controls and their view
            // models exist only from then on.
            ViewModel.HttpRequestViewModel = httpReqControl.ViewModel;
            ViewModel.HttpResponseViewModel = httpRespControl.ViewModel;
            Loaded += (sender, arg) => { FunctionalTestControl_Loaded(sender, arg); 
                // Unloaded disposes and empties the list, so loading again resubscribes, while a
                // repeated Loaded with live subscriptions adds no duplicates.
                if ( subs.Count == 0 )
                {
                    SetupListeners();
                }
            };

            Unloaded += (sender, arg) => {
                subs.ForEach(x => { if (x != null) { x.Dispose(); } });
                subs.Clear();
            };
        }

        private void SetupListeners()
        {
            // Only the Started status sets IsCallInProgress; every other status clears it.
            subs.Add( RestBus.listen<HttpCallMessage>().Subscribe(x => { if (this.AppliesTo == x.AppliesTo) { ViewModel.IsCallInProgress = x.CallStatus == HttpCallStatus.Started ? true : false; } }) );

            subs.Add( RestBus.listen<ExportRequestMessage>().Subscribe(
                msg => {
                    // Plain string equality, so a null AppliesTo on both the message and the
                    // control also counts as a match.
                    if (msg.AppliesTo == this.AppliesTo) 
                    { 
                        // The request is rebuilt from the view models at export time, so any
                        // unsaved edits are included.
                        ExportRequest(this.GetRequestDetails());
                    }
                } 
            ));

            subs.Add(RestBus.listen<OpenTestRequestMessage<TestCaseRequest>>().Subscribe(
                t =>
                {
                    // Here the filter reads AppliesTo from the payload's Config. The URL is set
                    // before the request view model loads the rest of the payload.
                    if (this.AppliesTo == t.Payload.Config.AppliesTo)
                    {
                        this.ViewModel.Url = t.Payload.Uri;
                        this.ViewModel.HttpRequestViewModel.Load(t.Payload);
                    }
            }));
        }

        /// <summary>
        /// Asks where to save the request as a .rest file; the load-test tab exports through it too.
        /// </summary>
        internal static void ExportRequest(TestCaseRequest tcr)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "RESTRequest";
            dlg.DefaultExt = ".rest";
            dlg.Filter = "Rest request (.rest)|*.rest";
            bool? result = dlg.ShowDialog();
            // A cancelled dialog returns false or null, and nothing is written. An existing file
            // at the chosen path is overwritten.
            if (result == true)
            {
                string filename = dlg.FileName;
                var pp = new JsonPrettyPrinter(new JsonPPStrategyContext());

                // Serialized to JSON first, then re-indented by the pretty printer before being
                // written as UTF-8.
                string restString = Utils.jsonSerialize(tcr);
                var formattedRestString = pp.PrettyPrint(restString);
                System.IO.File.WriteAllText(filename, formattedRestString, System.Text.Encoding.UTF8);
            }
        }

        private TestCaseRequest GetRequestDetails()
        {
            string requestBodyText = this.ViewModel.HttpRequestViewModel.RequestBodyText;
            bool requestParamIsNameValue = this.ViewModel.HttpRequestViewModel.RequestParamIsNameValue;
            // Uses the view model's AppliesTo, which Loaded copied from the control.
            ClientConfig clientConfig = new ClientConfig(this.ViewModel.AppliesTo, this.ViewModel.Url);
            
            TestCaseRequest tcr = new TestCaseRequest(
                this.ViewModel.Url, 
                this.ViewModel.HttpRequestViewModel.HttpMethod,
                clientConfig,
                requestBodyText, 
                requestParamIsNameValue, 
                this.ViewModel.HttpRequestViewModel.RequestHeaderText
            );

            return tcr;
        }

        private void FunctionalTestControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.AppliesTo = this.AppliesTo;
            this.ViewModel.HttpRequestViewModel.AppliesTo = this.AppliesTo;
            // The URL is copied into the request view model on each load, not kept in sync here
            // afterwards.
            this.ViewModel.HttpRequestViewModel.Url = this.ViewModel.Url;
        }

        #endregion

    }
}
