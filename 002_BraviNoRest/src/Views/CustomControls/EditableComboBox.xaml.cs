using System.Windows.Controls;

namespace BraviNo.Rest.Views.CustomControls
{
    /// <summary>
    /// A combo box whose text can be typed as well as picked from its items.
    /// </summary>
    public partial class EditableComboBox : ComboBox
    {
        public EditableComboBox()
        {
            InitializeComponent();
        }
    }
}
