using System;
using System.Windows;
using BraviNo.Rest.Core;

namespace BraviNo.Rest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        public App()
            : base()
        {
            Initialization.exec();
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            var sc = new SplashScreen("resources/splash.png");
            sc.Show(true);

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
