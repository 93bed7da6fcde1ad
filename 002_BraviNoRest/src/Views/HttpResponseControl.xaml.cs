/*
 * Hosts a received HTTP response: status code, a read-only header editor and a body editor, with
 * buttons to view, pop out, export or list cookies. The body editor and a single reusable pop-out
 * window are built once in InitializeControl and shared by the click handlers. The isEditorShown
 * flag links them: while the pop-out is visible, its text is mirrored into the disabled body
 * editor. A two-second timer refreshes code folding in both editors using the view model's folding
 * strategy.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.Win32;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Core;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for HttpResponseControl.xaml
    /// </summary>
    public partial class HttpResponseControl : UserControl
    {
        public HttpResponseViewModel ViewModel { get; private set; }
        public Window Owner { get; set; }

        /// <summary>
        /// Each folding manager is installed on one editor's text area and passed to the folding
        /// strategy for that editor only.
        /// </summary>
        private ICSharpCode.AvalonEdit.Folding.FoldingManager foldingManager;
        private ICSharpCode.AvalonEdit.Folding.FoldingManager popOutfoldingManager;
        private ICSharpCode.AvalonEdit.TextEditor popOutEditor;
        /// <summary>
        /// Created once and hidden rather than closed, so every pop-out click reuses the same
        /// window and popOutEditor.
        /// </summary>
        private BlankWindow win = new BlankWindow();
        /// <summary>
        /// True only between a pop-out click and the pop-out window closing; it gates the text
        /// mirroring and the pop-out folding refresh.
        /// </summary>
        private bool isEditorShown = false;

        public HttpResponseControl(HttpResponseViewModel model)
		{
			this.ViewModel = model;

            InitializeControl();
        }


        public HttpResponseControl()
        {
            this.ViewModel = new HttpResponseViewModel();

            InitializeControl();
        }

        private void InitializeControl()
        {
            // The DataContext is set before InitializeComponent so that bindings declared in the
            // XAML resolve against the view model as they are created.
            this.DataContext = this.ViewModel;

            InitializeComponent();

            SetupHighlighting();

            respHeader.IsReadOnly = true;

            respHeader.TextChanged += respHeader_TextChanged;

            // This must follow InitializeComponent, because the font settings are copied from
            // respBody, which exists only after the XAML is loaded.
            popOutEditor = new ICSharpCode.AvalonEdit.TextEditor
            {
                FontFamily = respBody.FontFamily,
                FontWeight = respBody.FontWeight,
                FontSize = respBody.FontSize,
                Document = new TextDocument() { Text = "" }
            };
            popOutfoldingManager = FoldingManager.Install(popOutEditor.TextArea);
            popOutEditor.TextChanged += (_, __) => 
            {
                // While the pop-out is shown, its text becomes the body text and the inline editor
                // stays disabled, so only one editor can be changed at a time.
                if (isEditorShown)
                {
                    respBody.Text = popOutEditor.Text;
                    respBody.IsEnabled = false;
                }
            };
            foldingManager = FoldingManager.Install(respBody.TextArea);

            // Foldings are refreshed by polling every two seconds rather than on each text change.
            // The timer stops while the control is unloaded and starts again when it is loaded.
            System.Windows.Threading.DispatcherTimer foldingUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
            foldingUpdateTimer.Tick += foldingUpdateTimer_Tick;
            foldingUpdateTimer.Start();
            Loaded += (_, __) => foldingUpdateTimer.Start();
            Unloaded += (_, __) => foldingUpdateTimer.Stop();

            Loaded += HttpResponseControl_Loaded;

            win.WindowTitle.Content = "Response";
            win.ContentGrid.Children.Add(popOutEditor);
            win.okCancelPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Cancelling the close keeps the window and its editor alive for the next pop-out;
            // hiding it clears the flag and re-enables the inline body editor.
            win.Closing += (_, arg) =>
            {
                arg.Cancel = true;
                win.Hide();
                isEditorShown = false;
                respBody.IsEnabled = true;
            };
        }

        private void HttpResponseControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void respHeader_TextChanged(object sender, EventArgs e)
        {
        }

        private void SetupHighlighting()
        {
            // The highlighting definition is read from the byte resource AppResources.KeyValues
            // and applied to the header editor.
            using (MemoryStream s = new MemoryStream(AppResources.KeyValues))
            {
                respHeader.SyntaxHighlighting = HighlightingLoader.Load(new System.Xml.XmlTextReader(s), HighlightingManager.Instance);
            }
        }

        private void OpenWithButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrowserControl browserControl = new BrowserControl();

            // This local window is new on each click and hides the reusable win field.
            Window win = new BraviNo.Rest.CustomUI.BlankWindow("Response", "Status Code: " + ViewModel.StatusCode, browserControl);

            IContentTypeParser contType = ContentTypeParser.create(ViewModel.RestResponse.ContentType);

            // The subtype is lowercased and trimmed before the suffix test, so "XML " and a
            // subtype such as "atom+xml" both take the XML path; anything else is shown as HTML.
            if (contType.Subtype.ToLowerInvariant().Trim().EndsWith("xml"))
            {
                browserControl.DisplayXml(ViewModel.ResponseBody.Text);
            }
            else
            {
                browserControl.DisplayHtml(ViewModel.ResponseBody.Text);
            }

            win.Owner = System.Windows.Application.Current.MainWindow;
            win.Show();
        }

		private void PopoutButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// In Lite operation mode the pop-out is refused with an info box and nothing else
			// changes.
			if(LicenseCop.instance.OperationMode == BraviNo.Licensing.ProductOperationMode.Lite)
			{
				PrettyBox.Show("Info", "Operation not allowed in Lite Mode.", PrettyBox.MsgState.Info);
				return;
			}

			// Highlighting and text are copied fresh on each click, so the pop-out always starts
			// from the current body and mode.
			popOutEditor.SyntaxHighlighting = ViewModel.HighlightingMode;
			popOutEditor.Document.Text = respBody.Document.Text;
			win.WindowSubTitle.Content = "Status Code: " + ViewModel.StatusCode;
			win.Owner = System.Windows.Application.Current.MainWindow;
			win.Show();
			// The flag is set only after the text is copied; setting it earlier would let that
			// copy echo back into respBody.
			isEditorShown = true;
			respBody.IsEnabled = false;
		}
		
        private void foldingUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (ViewModel.RespFoldingStrategy != null)
            {
                // A blank body skips the inline update; the pop-out is refreshed only while it is
                // visible.
                if (!string.IsNullOrWhiteSpace(respBody.Document.Text))
                {
                    ViewModel.RespFoldingStrategy.UpdateFoldings(foldingManager, respBody.Document);
                }

                if (isEditorShown)
                {
                    ViewModel.RespFoldingStrategy.UpdateFoldings(popOutfoldingManager, popOutEditor.Document);
                }
            }
        }
		
        private void RsponseCookies_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each cookie becomes one printed string; the strings are joined with a blank line
            // between them.
            IEnumerable<string> cookies = ViewModel.RestResponse.Cookies.Select(c => CookieParser.print(c));

            // A new stream is opened here because the highlighting loader reads the resource bytes
            // to the end.
            using (MemoryStream s = new MemoryStream(AppResources.KeyValues))
            {
                ICSharpCode.AvalonEdit.TextEditor cookieEditor = new ICSharpCode.AvalonEdit.TextEditor
                {
                    FontFamily = respBody.FontFamily,
                    FontWeight = respBody.FontWeight,
                    FontSize = respBody.FontSize,
                    SyntaxHighlighting = HighlightingLoader.Load(new System.Xml.XmlTextReader(s), HighlightingManager.Instance),
                    Document = new TextDocument() { Text = string.Join("\r\n\r\n", cookies.ToArray()) }
                };

                BlankWindow win = new BraviNo.Rest.CustomUI.BlankWindow("Response Cookies", "Status Code: " + ViewModel.StatusCode + ", Cookie Count:" + cookies.Count(), cookieEditor);

                win.Owner = System.Windows.Application.Current.MainWindow;
                win.Show();
            }
        }

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

        private void ToolBarButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as Button;

            // A disabled toolbar button is drawn at half opacity, and an enabled one at full
            // opacity.
            if (!Convert.ToBoolean(e.NewValue))
            {
                ctrl.Opacity = 0.5;
            }
            else
            {
                ctrl.Opacity = 1.0;
            }
        }

        private void respBody_TextChanged(object sender, EventArgs e)
        {
            // Pop-out and open-with are enabled together, only when the body has non-whitespace
            // text.
            this.PopOutButton.IsEnabled = this.OpenWithButton.IsEnabled = (this.respBody != null && !string.IsNullOrWhiteSpace(this.respBody.Text));
        }

        private void ExportButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = "Response",
                DefaultExt = ".txt",
                Filter = "All files (.txt)|*.txt"
            };

            bool? result = saveFileDialog.ShowDialog();

            // A cancelled dialog returns false or null, and nothing is written.
            if (result == true)
            {
                string fileName = saveFileDialog.FileName;
                // The file holds the status code, the headers and the body, separated by newlines
                // and written as UTF-8.
                string response = string.Format("{0}{1}{2}{3}{4}",
                    this.txtStatusCode.Text, Environment.NewLine,
                    this.respHeader.Text, Environment.NewLine,
                    this.respBody.Text);

                File.WriteAllText(fileName, response, System.Text.Encoding.UTF8);
            }
        }
    }
}
