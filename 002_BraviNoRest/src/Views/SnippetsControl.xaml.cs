/*
 * Binds the snippets view to a new SnippetsViewModel; the XAML and that view model hold the
 * behavior.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.Scripting.Hosting;
using Microsoft.Win32;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.ViewModels;
using System.Windows;
using System.Windows.Controls;


namespace BraviNo.Rest.Views
{
	/// <summary>
	/// Interaction logic for SnippetsControl.xaml
	/// </summary>
	public partial class SnippetsControl : UserControl
    {
        public SnippetsViewModel ViewModel { get; private set; }

        public SnippetsControl()
        {
            this.ViewModel = new SnippetsViewModel();

            // Setting DataContext before InitializeComponent lets the bindings resolve as the XAML
            // elements are created.
            this.DataContext = ViewModel;
            InitializeComponent();
        }
    }
}
