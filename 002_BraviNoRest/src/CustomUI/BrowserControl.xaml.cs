using System.Net;
using System.Windows.Controls;

namespace BraviNo.Rest.CustomUI
{
    /// <summary>
    /// Shows a response or release notes in the system's web browser control.
    /// </summary>
    public partial class BrowserControl : UserControl
    {
        public BrowserControl()
        {
            InitializeComponent();
        }

        public void DisplayHtml(string html)
        {
            Browser.NavigateToString(string.IsNullOrEmpty(html) ? "<html></html>" : html);
        }

        /// <summary>
        /// XML is shown as text in the page that AppResources.browserXml holds.
        /// </summary>
        public void DisplayXml(string xml)
        {
            Browser.NavigateToString(string.Format(AppResources.browserXml, WebUtility.HtmlEncode(xml ?? "")));
        }
    }
}
