/*
 * Implements a WPF control for editing an HTTP request: a header editor with autocomplete and
 * syntax highlighting, a body editor with folding, a pop-out body editor, and buttons that open
 * dialogs for files, saved requests, cookies and scripts. The constructor creates the view model
 * and wires the editors, a folding timer and the pop-out window. Header and body handlers copy
 * editor text into the view model. The isEditorShown flag is shared by the timer, the pop-out text
 * handlers and the pop-out window's Closing handler. While it is set, the pop-out editor feeds
 * reqBody, which stays disabled. Most buttons first refuse to act in Lite mode.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using BraviNo.Core.Extensions;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Editor;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Licensing;
using System.Windows.Media.Animation;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Views {
    /// <summary>
    /// Interaction logic for HttpRequestControl2.xaml
    /// </summary>
    public partial class HttpRequestControl2 : UserControl {

        /// <summary>
        /// Installed on reqBody's text area; popOutfoldingManager below does the same for the
        /// pop-out editor, and each is updated separately by the timer.
        /// </summary>
        ICSharpCode.AvalonEdit.Folding.FoldingManager foldingManager;
        ICSharpCode.AvalonEdit.Folding.FoldingManager popOutfoldingManager;
        ICSharpCode.AvalonEdit.TextEditor popOutEditor;
        /// <summary>
        /// True from a pop-out click until that window is closed; it gates copying text and
        /// foldings into the pop-out editor.
        /// </summary>
        bool isEditorShown;

        BlankWindow win = new BlankWindow();
        ScriptingControl scriptControl;
        BlankWindow scriptWindow;

        AutoCompleteBox completionWindow;

        public Window Owner { get; set; }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public HttpRequestViewModel ViewModel { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestControl2"/> class.
        /// </summary>
        public HttpRequestControl2() {
            isEditorShown = false;
            // The view model is set as DataContext before InitializeComponent, so bindings
            // declared in the markup resolve against it as they are created.
            ViewModel = new HttpRequestViewModel();
            DataContext = ViewModel;
            InitializeComponent();

            SetupHighlighting();

            // TextEntering lets space or tab commit an open completion, and TextEntered decides
            // when a new completion list opens.
            reqHeader.TextArea.TextEntering += TextArea_TextEntering;
            reqHeader.TextArea.TextEntered += reqheader_TextArea_TextEntered;

            foldingManager = ICSharpCode.AvalonEdit.Folding.FoldingManager.Install(this.reqBody.TextArea);
            // Foldings are recomputed on a two-second tick rather than on every keystroke; the
            // timer stops while the control is unloaded and starts again when it is loaded.
            DispatcherTimer foldingUpdateTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2) };
            foldingUpdateTimer.Tick += foldingUpdateTimer_Tick;
            foldingUpdateTimer.Start();
            Loaded += (_, __) => foldingUpdateTimer.Start();
            Unloaded += (_, __) => foldingUpdateTimer.Stop();

            // Uses reqBody's font settings so both editors look alike, and starts with an empty
            // document that is filled on each pop-out.
            popOutEditor = new ICSharpCode.AvalonEdit.TextEditor() {
                FontFamily = this.reqBody.FontFamily,
                FontWeight = this.reqBody.FontWeight,
                FontSize = this.reqBody.FontSize,
                Document = new ICSharpCode.AvalonEdit.Document.TextDocument { Text="" }
            };

            popOutfoldingManager = ICSharpCode.AvalonEdit.Folding.FoldingManager.Install(popOutEditor.TextArea);
            
            // Text flows one way, from the pop-out to reqBody, and only while the pop-out is
            // shown; reqBody stays disabled so the two cannot diverge.
            popOutEditor.TextChanged += (_, __) => {
                if (isEditorShown) {
                    reqBody.Text = popOutEditor.Text;
                    reqBody.IsEnabled = false;
                }
            };

            // While the pop-out is shown, each header edit reapplies the view model's current
            // RequestParamHighlightingMode to the pop-out editor, so it picks up any change to
            // that mode.
            this.reqHeader.TextChanged += (_, __) => {
                if (isEditorShown) {
                    popOutEditor.SyntaxHighlighting = ViewModel.RequestParamHighlightingMode;
                }
            };

            win = new BlankWindow("Request", "(text is auto-synchronized with the http request window)", popOutEditor);
            // Closing is cancelled and the window hidden, so the same window and editor are reused
            // on the next pop-out; clearing the flag ends syncing and re-enabling reqBody returns
            // editing to it.
            win.Closing += (_, arg) => {
                arg.Cancel = true;
                win.Hide();
                isEditorShown = false;
                this.reqBody.IsEnabled = true;
            };

            this.queryParamsControl.ViewModel = ViewModel.QueryParamsViewModel;

        }

        /// <summary>
        /// Does nothing without a folding strategy; the main body is folded only when it has text,
        /// and the pop-out only while it is shown.
        /// </summary>
        void foldingUpdateTimer_Tick(object sender, EventArgs e) {
            if (ViewModel.RequestFoldingStrategy != null) {
                if (!String.IsNullOrEmpty(this.reqBody.Document.Text)) {
                    ViewModel.RequestFoldingStrategy.UpdateFoldings(foldingManager, this.reqBody.Document);
                }
                if (isEditorShown) {
                    ViewModel.RequestFoldingStrategy.UpdateFoldings(popOutfoldingManager, popOutEditor.Document);
                }
            }
        }

        /// <summary>
        /// For example, typing "Accept:" gives lineText "Accept:", cut to "Accept" for value
        /// suggestions; a space after "Accept:" trims to end in ":" and gives the same key; a
        /// newline leaves the caret on a blank line, which brings back the header-name list.
        /// </summary>
        void reqheader_TextArea_TextEntered(object sender, TextCompositionEventArgs e) {
            if (string.IsNullOrWhiteSpace(reqHeader.Text)) {
                ShowAutoComplete("request-header");
                return;
            }
            // The caret line is the line just typed on, so when ":" was entered that colon is on
            // it; IndexOf takes the first colon on the line.
            var line = reqHeader.Document.GetLineByNumber(reqHeader.TextArea.Caret.Line);
            var lineText = reqHeader.Document.GetText(line.Offset, line.Length);

            if (e.Text == ":") {
                lineText = lineText.Substring(0, lineText.IndexOf(':'));
                ShowAutoComplete(lineText);
            }

            if (e.Text == " " && lineText.TrimEnd().EndsWith(":")) {
                lineText = lineText.Substring(0, lineText.IndexOf(':'));
                ShowAutoComplete(lineText);
            }

            if (e.Text == "\n" || string.IsNullOrWhiteSpace(lineText)) {
                ShowAutoComplete("request-header");
            }
        }

        /// <summary>
        /// The strategy is chosen by key ("request-header" or a header name), and a window opens
        /// only when it returns at least one entry; each key/value pair becomes one completion
        /// item.
        /// </summary>
        void ShowAutoComplete(string lineText) {
            var data = AutoCompleteStrategy.create(lineText).Get();

            if (data.Count > 0) {
                    completionWindow = new AutoCompleteBox(this.reqHeader.TextArea) {
                    Width = 300,
                    WindowStyle = WindowStyle.None,
                    Background = new SolidColorBrush(Colors.LightYellow)
                };

                IList<ICompletionData> cData = completionWindow.CompletionList.CompletionData;

                foreach (var x in data) {
                    cData.Add(new HttpHeaderCompletionData(x.Key, x.Value, CompletionKeyType.Http));
                }

                completionWindow.MoveListBox();
                completionWindow.Show();

                // Clearing the field on close stops TextEntering from forwarding keystrokes to a
                // closed list.
                completionWindow.Closed += (object a, EventArgs b) => {
                    completionWindow = null;
                };
            }
        }

        /// <summary>
        /// Only the first character is checked, so a space or tab commits the selected completion,
        /// and the typed character is still passed in the event.
        /// </summary>
        void TextArea_TextEntering(object sender, TextCompositionEventArgs e) {
            if (e.Text.Length > 0 && completionWindow != null) {
                if (e.Text[0] == ' ' || e.Text[0] == '\t') {
                    this.completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        void SetupHighlighting() {

            // Initially set the syntax highlighting to the RequestHeader document
            using (MemoryStream reader = new MemoryStream(AppResources.KeyValues)) {
                // The XSHD definition is read from resource bytes and fully loaded inside the
                // using block, before the stream is disposed.
                reqHeader.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(new XmlTextReader(reader), ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
            }
        }

        void reqHeader_TextChanged(object sender, EventArgs e) {
            if (this.reqHeader.Document != null) {
                // Guarded against a null Document; the whole header text is copied on each change.
                ViewModel.RequestHeaderText = this.reqHeader.Document.Text;
            }
        }

        void reqBody_TextChanged(object sender, EventArgs e) {
            if (this.reqBody.Document != null) {
                ViewModel.RequestBodyText = this.reqBody.Document.Text;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        private void OpenFileButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            if (LicenseCop.instance.OperationMode == ProductOperationMode.Lite) {
                PrettyBox.Show("Info", "Sending files is not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }

            // The dialog edits a control built from the current HttpFiles list.
            var curHttpFilesList = new AddHttpFilesControl(ViewModel.HttpFiles);
            var win = new BlankWindow("Choose files to send", "(large files may lead to an error)", curHttpFilesList) {
                Owner = Application.Current.MainWindow,
                Width = 550,
                Height = 400
            };
            win.ShowDialog();

            // After the modal dialog returns, the view model's list is replaced with the control's
            // Files however the dialog was closed.
            ViewModel.HttpFiles.Clear();
            foreach (var x in curHttpFilesList.Files) {
                ViewModel.HttpFiles.Add(x);
            }

        }

        private void OpenRequestButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            if (LicenseCop.instance.OperationMode == ProductOperationMode.Lite) {
                PrettyBox.Show("Info", "Loading saved requests is not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = "";
            dlg.DefaultExt = ".rest";
            dlg.Filter = "Rest request (.rest)|*.rest";

            var result = dlg.ShowDialog();

            if (result == true) {
                // The .rest file is JSON deserialized into a TestCaseRequest.
                var test = Utils.jsonDeserialize<TestCaseRequest>(File.ReadAllText(dlg.FileName));
                // AppliesTo is overwritten with this view model's value, and the same value is the
                // message's DataID.
                test.Config.AppliesTo = this.ViewModel.AppliesTo;
                // The request is not loaded here; it goes out on RestBus tagged with this
                // control's full type name.
                RestBus.send<OpenTestRequestMessage<TestCaseRequest>>(new OpenTestRequestMessage<TestCaseRequest>(typeof(HttpRequestControl2).FullName) {
                    DataID = this.ViewModel.AppliesTo,
                    Payload = test
                });
            }

        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the CookieButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void CookieButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            if (LicenseCop.instance.OperationMode == ProductOperationMode.Lite) {
                PrettyBox.Show("Info", "Sending cookies is not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }

            // Cookies are scoped to the base URL of the current request, so an empty or relative
            // address opens no editor.
            if (!Uri.TryCreate(this.ViewModel.Url, UriKind.Absolute, out var url)) {
                PrettyBox.Show("Info", "Cookies are kept per address: enter an absolute address first", PrettyBox.MsgState.Info);
                return;
            }
            // The cookie editor is scoped to the base of the absolute URL, as GetBaseUrl returns
            // it.
            var cookieControl = new CookieEditorControl(url.GetBaseUrl());

            var cookieWindow = new BlankWindow("Request Cookies", "Choose cookies that will be included in the request", cookieControl);
            // Uses the Owner property set on this control, not the main window as the other
            // dialogs do.
            cookieWindow.Owner = Owner;
            cookieWindow.ShowDialog();
        }

        private void PopoutButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            if (LicenseCop.instance.OperationMode == ProductOperationMode.Lite) {
                PrettyBox.Show("Info", "Operation not allowed in Lite Mode.", PrettyBox.MsgState.Info);
                return;
            }

            popOutEditor.SyntaxHighlighting = ViewModel.RequestParamHighlightingMode;
            // Text is copied while isEditorShown is still false, so the pop-out's TextChanged
            // handler does not write it back into reqBody; setting the flag before this line would
            // round-trip the text.
            popOutEditor.Document.Text = reqBody.Document.Text;
            // The window is owned by the main window, so it stays above it while both are open.
            win.Owner = Application.Current.MainWindow;
            win.Show();
            isEditorShown = true;
            this.reqBody.IsEnabled = false;
        }

        private void Button_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the ScriptButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ScriptButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The script control and window are created once, on first click; closing only hides
            // the window, so later clicks show the same window and its control.
            if (scriptControl == null) {
                scriptControl = new ScriptingControl(ViewModel.ScriptViewModel);
                scriptWindow = new BlankWindow("Modify the Request using a python script", "Script is auto-saved. Click 'x' when you're done.", scriptControl);
                scriptWindow.Closing += (object _, System.ComponentModel.CancelEventArgs args) => {
                    args.Cancel = true;
                    scriptWindow.Visibility = Visibility.Hidden;
                };
                scriptWindow.Owner = Application.Current.MainWindow;
            }
            scriptWindow.Show();
        }

        private void AuthComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }
    }
}
