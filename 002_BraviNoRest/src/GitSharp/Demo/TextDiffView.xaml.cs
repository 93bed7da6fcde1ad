using System.Windows.Controls;

namespace GitSharp.Demo
{
    /// <summary>
    /// Shows a diff side by side, one row a section, the changed ones coloured.
    /// </summary>
    public partial class TextDiffView : UserControl
    {
        public TextDiffView()
        {
            InitializeComponent();
        }

        public void Init(Diff diff)
        {
            Sections.ItemsSource = diff.Sections;
        }
    }
}
