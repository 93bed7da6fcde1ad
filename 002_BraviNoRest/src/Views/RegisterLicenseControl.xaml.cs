using System.Windows.Controls;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Shown while a licence is being registered.
    /// </summary>
    public partial class RegisterLicenseControl : UserControl
    {
        public RegisterLicenseControl()
        {
            InitializeComponent();
        }
    }
}
