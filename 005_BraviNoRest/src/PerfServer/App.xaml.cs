using System.Windows;
using ReactiveUI;

namespace BraviNo.Rest.PerfServer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Startup needs no code here; App.xaml's StartupUri opens the main window.
        /// </summary>
        public App()
        {
        }
    }
}
