using System;
using System.Linq;
using System.Windows;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Lib.ErrorTracking;
using BraviNo.Licensing;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using MahApps.Metro;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
	/// Provides Model for the main window of the application
	/// </summary>
    internal partial class MainViewModel : ReactiveObject
    {
      #region ctor
	    /// <summary>
	    /// Initializes a new instance of a MainViewModel
	    /// </summary>
	    public MainViewModel()
      {
        // The explorer starts hidden and collapsed until a ShowProjectMessage arrives.
        ProjectExpIsExpanded = false;
        ProjectExpIsVisible = Visibility.Collapsed;


        //When the test model is an http test, then we can send http requests
        SendHttpRequestCommand = new ReactiveAsyncCommand();
        SendHttpRequestCommand.RegisterAsyncAction(_ =>
        {
          // Forwards to whichever test command matches the current model type; any other type, or
          // null, does nothing.
          if (CurrentTestModel is HttpTestViewModel)
            ((HttpTestViewModel)CurrentTestModel).SendHttpRequestCommand.Execute(null);
          else if (CurrentTestModel is PerfTestViewModel)
            ((PerfTestViewModel)CurrentTestModel).StartTestCommand.Execute(null);
          else if (CurrentTestModel is FunctionalTestViewModel)
            ((FunctionalTestViewModel)CurrentTestModel).StartTestCommand.Execute(null);
        });


        //Wire up exceptions... these are probably webexceptions... lets just send these to the bus and have the log picker log them
        SendHttpRequestCommand.ThrownExceptions.Subscribe(exc => RestBus.send<Exception>(exc));


        //This will launch a new window to allow the user to run all their functional tests at once
        RunAllTestsCommand = new ReactiveAsyncCommand();
        RunAllTestsCommand.Subscribe((arg) =>
        {
          // Uses only the first project; First throws if ProjectViewModels is empty.
          var control = new Rest.Views.AllFunctionalTestsControl(ProjectExplorerViewModel.ProjectViewModels.First());
          // Owned by the main window so it closes and minimises with it.
          var b = new CustomUI.BlankWindow("All Functional Tests", "Execute all tests at once or one-by-one", control)
          {
            Owner = Application.Current.MainWindow,
            Width = 900
          };
          b.Show();
        });


        SaveProjectCommand = new ReactiveAsyncCommand();
        // ProjectExplorerViewModel must be set before this runs, or this throws.
        SaveProjectCommand.Subscribe((arg) => ProjectExplorerViewModel.SaveProjectCommand.Execute(null));


        //When we get the message to show the project then expand the explorer and show it!
        RestBus.listen<ShowProjectMessage>().ObserveOnDispatcher().Subscribe((msg) =>
        {
          this.ProjectIsOpen = true;
          this.ProjectExpIsExpanded = true;
          this.ProjectExpIsVisible = Visibility.Visible;
        });


            // Only these accent names reach the menu, in ThemeManager's order; names it does not
            // know are skipped.
            string[] allowed = { "Crimson", "Blue", "Red", "Pink", "Amber", "Green" };
            AccentColors = ThemeManager.DefaultAccents
                                    .Where(a => allowed.Contains(a.Name))
                                    .Select(a => new AccentColorMenuData() { Name = a.Name, ColorBrush = a.Resources["AccentColorBrush"] as Brush })
                                    .ToList();
        }//ctor
      #endregion
    }//cls
}//nms
