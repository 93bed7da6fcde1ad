/*
 * Declares the bindable state of the main view model: the current test model, license details,
 * explorer pane state, the project-open flag and the commands that the constructor creates. Most
 * setters go through RaiseAndSetIfChanged, so bound views are notified only when a value actually
 * changes. CurrentTestModel and the command properties are plain auto-properties with no
 * notification. Setting License also copies the company, email and version into ErrorTracker and
 * rebuilds LicenseString.
 */
using System;
using System.Windows;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Lib.ErrorTracking;
using BraviNo.Licensing;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
	/// Provides Model for the main window of the application
	/// </summary>
    internal partial class MainViewModel : ReactiveObject
    {
			#region Public Properties
		  #region Current Test Model
		  /// <summary>
		  /// This raises no change notification. The send command checks its runtime type each time
		  /// it runs.
		  /// </summary>
		  public Object CurrentTestModel { get; set; }
		  #endregion
      #region License
      private IBraviNoLicense _License;
      public IBraviNoLicense License
      {
        get { return _License; }
        set
        {
          // The value is stored and announced first, and then read back. A new license must not be
          // null, and its raw XML must contain Company and Email nodes, because both are read
          // directly.
          this.RaiseAndSetIfChanged(x => x.License, ref _License, value);
          ErrorTracker.Company = this.License.RawLicense.SelectSingleNode("//Company").InnerText;
          ErrorTracker.Email = this.License.RawLicense.SelectSingleNode("//Email").InnerText;
          ErrorTracker.Version = this.Version;

          // In Lite mode the format uses only {1}, so the text is "LITE Edition " followed by the
          // version. Otherwise the mode comes first, giving for example "Pro Edition 1.0".
          if (this._License.OperationMode == ProductOperationMode.Lite)
            this.LicenseString = String.Format("LITE Edition {1}", License.Mode, Version);
          else
            this.LicenseString = String.Format("{0} Edition {1}", License.Mode, Version);
        }
      }//License

      private string _LicenseString;
      public String LicenseString
      {
        get
        {
          // Returns an empty string until a license is set, whatever text is stored.
          if (this.License == null)
            return "";
          return _LicenseString;
        }
        set { this.RaiseAndSetIfChanged(x => x.LicenseString, ref _LicenseString, value); }
      }//LicenseString
      #endregion
      #region Panes
      private bool _ProjectExpIsExpanded;
      public bool ProjectExpIsExpanded
      {
        get { return _ProjectExpIsExpanded; }
        set { this.RaiseAndSetIfChanged(x => x.ProjectExpIsExpanded, ref _ProjectExpIsExpanded, value); }
      }//ProjectExpIsExpanded

      private Visibility _ProjectExpIsVisible;
      public Visibility ProjectExpIsVisible
      {
        get { return _ProjectExpIsVisible; }
        set { this.RaiseAndSetIfChanged(x => x.ProjectExpIsVisible, ref _ProjectExpIsVisible, value); }
      }//ProjectExpIsVisible
      #endregion
	    /// <summary>
	    /// Assigned once in the constructor. Executing it forwards to the current test model's own
	    /// command.
	    /// </summary>
	    public ReactiveAsyncCommand SendHttpRequestCommand
	    {
	      get; private set;
	    }
	    public String Version
	    {
	      // Read from the host utilities on every access and never stored.
	      get { return BraviNo.FS.BraviNoHost.Common.Utils.currentAssemblyVersion; }
	    }
	    public ReactiveAsyncCommand RunAllTestsCommand
	    {
	      get; set;
	    }
	    public ReactiveAsyncCommand SaveProjectCommand
	    {
	      get; set;
	    }
	    public ProjectExplorerViewModel ProjectExplorerViewModel
	    {
	      get; set;
	    }

	    private bool _ProjectIsOpen;
	    public bool ProjectIsOpen
	    {
	      get { return _ProjectIsOpen; }
	      set { this.RaiseAndSetIfChanged(x => x.ProjectIsOpen, ref _ProjectIsOpen, value); }
	    }//ProjectIsOpen

      #endregion
    }//cls
}//nms
