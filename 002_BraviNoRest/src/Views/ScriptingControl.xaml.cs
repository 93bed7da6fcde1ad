/*
 * An IronPython script editor on AvalonEdit. Either constructor wires text-entry handlers, loads
 * Python highlighting from an embedded resource and builds a sorted table of HttpReq's public
 * instance members by reflection. It also subscribes to LoadScriptMessage. Typing "." on a line
 * containing the httpReq prefix opens a completion popup filled from that table, and a space or
 * tab while it is open inserts the chosen entry. Every text change is copied into
 * ScriptingViewModel.Script, and the export and store buttons read that copy. Other buttons load
 * .py files except in Lite mode, and show a log window that is reused.
 */
using Microsoft.Scripting.Runtime;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Editor;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Sdk;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.IO.Pipes;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Diagnostics;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views {
    /// <summary>
    /// Interaction logic for ScriptingControl.xaml
    /// </summary>
    public partial class ScriptingControl : UserControl {
        /// <summary>
        /// Set only while the completion popup is open. Its Closed handler clears it, and the
        /// text-entering handler checks it.
        /// </summary>
        private BraviNo.Rest.CustomUI.AutoCompleteBox completionWindow;
        private ScriptingViewModel ViewModel;
        /// <summary>
        /// Maps a display key such as "Name(a,b)" or a bare property name to a "Signature: ..."
        /// string. It is built once per control.
        /// </summary>
        private SortedDictionary<string, string> httpReqFunctions;
        /// <summary>
        /// Created on first use. Closing it only hides it, so later clicks show the same window.
        /// </summary>
        private BlankWindow logWindow;

        /// <summary>
        /// Compared with each LoadScriptMessage's DataID, so only the matching editor takes the
        /// script. A null value matches only messages whose DataID is also null.
        /// </summary>
        public string AppliesTo { get; set; }

        /// <summary>
        /// Unlike the constructor taking a view model, this one gives the editor a new empty
        /// document and leaves AppliesTo unset.
        /// </summary>
        public ScriptingControl() {
            ViewModel = new ScriptingViewModel();
            DataContext = ViewModel;
            InitializeComponent();
            pyEditor.Document = new ICSharpCode.AvalonEdit.Document.TextDocument() {
                Text = ""
            };
            pyEditor.TextArea.TextEntering += pyEditor_TextArea_TextEntering;
            pyEditor.TextArea.TextEntered += pyEditor_TextArea_TextEntered;
            SetupHighlighting();
            httpReqFunctions = GetHttpReqFunctions();
            SetupListeners();
        }

        /// <summary>
        /// AppliesTo is copied from the supplied view model before listening starts, so scripts
        /// addressed to that model reach this editor.
        /// </summary>
        public ScriptingControl(ScriptingViewModel vm) {
            ViewModel = vm;
            DataContext = ViewModel;
            AppliesTo = vm.AppliesTo;
            InitializeComponent();
            pyEditor.TextArea.TextEntering += pyEditor_TextArea_TextEntering;
            pyEditor.TextArea.TextEntered += pyEditor_TextArea_TextEntered;
            SetupHighlighting();
            httpReqFunctions = GetHttpReqFunctions();
            SetupListeners();
        }
        private void SetupListeners() {
            RestBus.listen<LoadScriptMessage<string>>().Subscribe(d => {
                if (AppliesTo == d.DataID) {
                    pyEditor.Text = d.Payload;
                }
            });
        }

        private void SetupHighlighting() {
            pyEditor.SyntaxHighlighting = HighlightingLoader.Load(new XmlTextReader(new MemoryStream(AppResources.PythonSyntax)), HighlightingManager.Instance);
        }

        private void pyEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e) {
            // An empty or whitespace-only editor never opens completion.
            if (String.IsNullOrWhiteSpace(pyEditor.Text)) return;
            var matchText = ScriptingConstants.httpReq + ".";
            // Only the caret's current line is searched for the prefix.
            var currentLine = pyEditor.Document.GetLineByNumber(pyEditor.TextArea.Caret.Line);
            var lineText = pyEditor.Document.GetText(currentLine.Offset, currentLine.Length);
            if (lineText.Length >= matchText.Length) {
                // Check for function match
                bool isFuncMatch = (lineText == matchText || lineText.IndexOf(matchText) >= 0);
                if (e.Text == "." && isFuncMatch) {
                    ShowAutoComplete(e.Text);
                }
            }
        }
        private SortedDictionary<string,string> GetHttpReqFunctions() {
            var funcs = typeof(HttpReq).GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // Keys go through the indexer, so entries with the same key collapse. A getter and
            // setter both become the bare property name, and overloads with the same parameter
            // names share one key. The last one enumerated wins. Inherited public methods from
            // object are included too.
            var methodSigs = funcs.Aggregate(new SortedDictionary<string,string>(), (acc, i) => {
                // Get the function signature
                string funcSig = $"Signature: {i.ToString()}";
                var parameters = string.Join(",",i.GetParameters().Select((p) => p.Name).ToArray());
                string funcName = $"{i.Name}({parameters})";
                if (i.IsSpecialName) {
                    if (i.Name.StartsWith("set_") || i.Name.StartsWith("get_")) {
                        // Splitting at the first underscore turns "get_Timeout" into "Timeout".
                        // Other special names, such as event accessors, keep the "name(params)"
                        // form.
                        funcName = i.Name.Split(new char[] { '_' }, 2)[1];
                    }
                }
                acc[funcName] = funcSig;
                return acc;
            });
            return methodSigs;
        }
        private void ShowAutoComplete(string lineText) {
            var funcs = httpReqFunctions;
            if (funcs.Count > 0) {
                //open code completion after the user has pressed dot:
                completionWindow = new BraviNo.Rest.CustomUI.AutoCompleteBox(pyEditor.TextArea) {
                    Width = 320,
                    WindowStyle = WindowStyle.None,
                };
                completionWindow.Background = new SolidColorBrush(Colors.LightYellow);
                IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;
                foreach (var func in funcs) {
                    // Keys containing "(" are listed as methods; accessor-derived keys are listed
                    // as properties.
                    data.Add(new BraviNo.Rest.Editor.HttpHeaderCompletionData(func.Key, func.Value, (func.Key.Contains("(") ? CompletionKeyType.Method : CompletionKeyType.Property)));
                }
                completionWindow.MoveListBox();
                completionWindow.Show();
                // The handler is attached after Show, and it resets the field once the popup
                // closes.
                completionWindow.Closed += delegate {
                    completionWindow = null;
                };
            }
        }

        private void pyEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e) {
            if (e.Text.Length > 0 && completionWindow != null) {
                // Space or tab commits the selected completion, and the typed character is then
                // inserted after it.
                if (e.Text[0] == ' ' || e.Text[0] == '\t') {
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
            // Do not set e.Handled=true - we still want to insert the character that was typed.
        }

        private void pyEditor_TextChanged(object sender, EventArgs e) {
            // Keeps the view model's copy current, since saving, exporting and storing use
            // ViewModel.Script rather than the editor.
            ViewModel.Script = pyEditor.Text;
        }

        private void OpenScriptButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Lite mode stops before any file dialog is shown.
            if (LicenseCop.instance.OperationMode == BraviNo.Licensing.ProductOperationMode.Lite) {
                PrettyBox.Show("Info", "Loading saved scripts is not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }
            // Configure the open file dialog to filter BraviNo.Rest.App files
            var dlg = new Microsoft.Win32.OpenFileDialog {
                FileName = "",
                DefaultExt = ".py",
                Filter = "IronPython script (.py)|*.py"
            };

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true) {
                // Load document
                string filename = dlg.FileName;
                string text = File.ReadAllText(filename);
                // A blank file leaves the editor's text unchanged and posts a warning on the bus.
                if (!String.IsNullOrWhiteSpace(text)) {
                    pyEditor.Text = text;
                }
                else {
                    RestBus.send(new MessageBoxMessage(GetType().FullName) { Level = Level.Warning, Message = "Script is empty.", Title = "Warning" });
                }
            }
        }

        private void Button_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
        }

        private void SampleScriptButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Storing is offered only for a non-blank script, and the name is prefilled from the
            // selected snippet ID.
            if (!String.IsNullOrWhiteSpace(ViewModel.Script)) {
                var snippets = new SnippetsControl();
                snippets.ViewModel.Script = ViewModel.Script;
                snippets.ViewModel.ScriptName = ViewModel.SelectedSnipID;
                var newWindow = new BlankWindow("Store script", "Save the script in the internal database", snippets) { SizeToContent = SizeToContent.WidthAndHeight };
                newWindow.InvalidateVisual();
                newWindow.ShowDialog();
            }
        }

        private void OpenLogButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (logWindow == null) {
                var logControl = new LogControl(ScriptingConstants.scriptSource);
                logWindow = new BlankWindow("Logs", "Scripting log messages", logControl);
                logWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // Cancelling the close and hiding keeps the one LogControl, and the messages it
                // holds, for later clicks.
                logWindow.Closing += ((_, args) => {
                    logWindow.Visibility = Visibility.Hidden;
                    args.Cancel = true;
                });
            }
            // The owner is set again on every show, before Show is called.
            logWindow.Owner = Application.Current.MainWindow;
            logWindow.Show();
        }

        private void ExportScript_Click(object sender, MouseButtonEventArgs e) {
            // Configure save file dialog box
            var dlg = new Microsoft.Win32.SaveFileDialog {
                FileName = "MyScript",
                DefaultExt = ".py",
                Filter = "IronPython (.py)|*.py"
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true) {
                // Save document
                File.WriteAllText(dlg.FileName, ViewModel.Script, System.Text.Encoding.UTF8);
            }
        }

        private void CompileScriptButton_IsEnabledChanged_1(object sender, DependencyPropertyChangedEventArgs e) {
            var btn = sender as Button;
            // A disabled button is drawn at half opacity, and an enabled one at full opacity.
            var isEnabled = Convert.ToBoolean(e.NewValue);
            if (!isEnabled) {
                btn.Opacity = 0.5;
            }
            else {
                btn.Opacity = 1;
            }
        }
    }
}
