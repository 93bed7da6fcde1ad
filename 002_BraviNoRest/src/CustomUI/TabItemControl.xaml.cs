using System.Windows.Controls;

namespace BraviNo.Rest.CustomUI
{
    /// <summary>
    /// The content of a test tab: the test's control is the first child of TabItemContent.
    /// </summary>
    public partial class TabItemControl : UserControl
    {
        public TabItemControl(UserControl content)
        {
            InitializeComponent();
            TabItemContent.Children.Add(content);
        }
    }
}
