/*
 * Shows one completion entry as a WPF user control whose XAML binds to the supplied view model.
 * Its Text property reads and writes the view model's Text, so the control and its view model
 * always report the same value.
 */
using System;
using System.Linq.Expressions;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ReactiveUI;

namespace BraviNo.Rest.CustomUI
{
    /// <summary>
    /// Interaction logic for MethodInfoAutoComplete.xaml
    /// </summary>
    public partial class MethodInfoAutoComplete : UserControl
    {
        public MethodInfoAutoCompleteViewModel ViewModel { get; private set; }
        
        public MethodInfoAutoComplete(MethodInfoAutoCompleteViewModel vm)
        {
            // DataContext is assigned before InitializeComponent, so the bindings declared in the
            // XAML resolve against this view model as soon as they are created.
            this.ViewModel = vm;
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }

        public String Text
        {
            get { return this.ViewModel.Text; }
            set { this.ViewModel.Text = value; }
        }
    }
}
