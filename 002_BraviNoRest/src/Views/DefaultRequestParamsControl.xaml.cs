/*
 * Gives a header editor syntax highlighting and completions that depend on what is being typed.
 * Typing picks a lookup key from the caret line, ShowAutoComplete turns the entries found for that
 * key into a popup, and space or tab commits the selected entry. The open popup is held in
 * completionWindow, which both text handlers share, and every text change is copied to the view
 * model.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Editor;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for DefaultRequestParamsControl.xaml
    /// </summary>
    public partial class DefaultRequestParamsControl : UserControl
    {
        /// <summary>
        /// Non-null only while a popup is open; its Closed handler resets it, so
        /// TextArea_TextEntering stops committing into a closed list.
        /// </summary>
        private AutoCompleteBox completionWindow;

        private DefaultReqParametersViewModel ViewModel { get; set; }

        public DefaultRequestParamsControl(string appliesTo)
        {
            ViewModel = new DefaultReqParametersViewModel(appliesTo);
            // The view model becomes the DataContext before InitializeComponent, so XAML bindings
            // resolve against it as they are created; highlighting and the handlers need
            // reqHeader, which exists only after InitializeComponent.
            DataContext = ViewModel;

            InitializeComponent();
            SetupHighlighting();

            reqHeader.TextArea.TextEntering += TextArea_TextEntering;
            reqHeader.TextArea.TextEntered += reqheader_TextArea_TextEntered;
        }

        private void SetupHighlighting()
        {
            Stream stream = new MemoryStream(AppResources.KeyValues);
            // Loads an XSHD highlighting definition from the resource bytes through AvalonEdit's
            // loader.
            reqHeader.SyntaxHighlighting = HighlightingLoader.Load(new XmlTextReader(stream), HighlightingManager.Instance);
        }

        private void reqheader_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // A blank editor always offers the header-name list, whatever was typed.
            if (string.IsNullOrWhiteSpace(reqHeader.Text))
            {
                ShowAutoComplete("request-header");
                return;
            }

            DocumentLine line;
            line = reqHeader.Document.GetLineByNumber(reqHeader.TextArea.Caret.Line);
            string lineText = reqHeader.Document.GetText(line.Offset, line.Length);

            // When the user types the : we need the previous text anyway
            if (e.Text == ":")
            {
                // Keeps the text before the first colon as the lookup key: typing ':' after
                // 'Accept' on the line 'Accept' looks up 'Accept'.
                lineText = lineText.Substring(0, lineText.IndexOf(':'));
                ShowAutoComplete(lineText);
            }

            // When the user types Newline character or a white space we will show it (key header)
            if (e.Text == "\n" || string.IsNullOrWhiteSpace(lineText))
            {
                ShowAutoComplete("request-header");
            }
        }

        private void ShowAutoComplete(string lineText)
        {
            System.Collections.Generic.IDictionary<string, string> data;

            data = AutoCompleteStrategy.create(lineText).Get();
            // No popup is created when the lookup finds no entries, and completionWindow keeps its
            // previous value.
            if (data.Count > 0)
            {
                completionWindow = new AutoCompleteBox(this.reqHeader.TextArea) { Width = 300, WindowStyle = WindowStyle.None };
                IList<ICompletionData> completionData = completionWindow.CompletionList.CompletionData;
                foreach (var x in data)
                {
                    completionData.Add(new HttpHeaderCompletionData(x.Key, x.Value, CompletionKeyType.Http));
                }

                completionWindow.MoveListBox();
                completionWindow.Show();
                completionWindow.Closed += delegate
                {
                    completionWindow = null;
                };
            }
        }

        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && completionWindow != null)
            {
                // Space or tab commits the highlighted entry through the completion list while the
                // typed character is still being entered.
                if (e.Text[0] == ' ' || e.Text[0] == '\t')
                {
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        private void reqHeader_TextChanged(object sender, System.EventArgs e)
        {
            // Copies the whole document text on each change, so the view model holds the editor's
            // current contents.
            ViewModel.RequestHeaderText = reqHeader.Document.Text;
        }
    }
}
