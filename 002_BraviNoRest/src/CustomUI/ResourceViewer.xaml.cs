using System.Windows;
using System.Windows.Controls;

namespace BraviNo.Rest.CustomUI {
    /// <summary>
    /// Interaction logic for ResourceViewer.xaml
    /// </summary>
    public partial class ResourceViewer : UserControl {
        /// <summary>
        /// Empty shell whose DocPanel is filled with resource content at runtime.
        /// </summary>
        public ResourceViewer() {
            // Must run first so DocPanel exists before anything docks into it.
            InitializeComponent();
        }
    }
}
