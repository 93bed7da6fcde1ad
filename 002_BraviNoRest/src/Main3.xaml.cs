/*
 * Runs the main window: it builds the shared view model, subscribes to messages on RestBus, and
 * manages the test tabs, license checks, update install, theming and window dragging. Bus messages
 * and toolbar clicks go through OpenNewTab, which checks the license mode and whether a tab
 * already exists, then calls a type-specific opener. Every opener ends in OpenTab, which turns the
 * current plus tab into the new test tab and appends a fresh plus tab, so the plus tab is always
 * found by its "PlusTab" Tag. The Loaded event runs the license check before the expander handlers
 * are enabled, then checks for a pending release. RightClickedTestTab links the right-click
 * handler to the close menu items, and _rememberWidth links the collapse handler to the expand
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro;
using MahApps.Metro.Controls;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using BraviNo.Rest.Views;
using System.Text.RegularExpressions;
using BraviNo.Rest.Core;
using BraviNo.Licensing;
using System.IO;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.Core.Config;
using System.Diagnostics;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Updater;
using System.ServiceModel;
using BraviNo.CS.BraviNoHost.Common.BravinoSvc;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Microsoft.Win32;
using ReactiveUI;
using BraviNo.Lib.ErrorTracking;

namespace BraviNo.Rest
{
    public partial class Main3
    {
        #region local viewmodel fields

        /// <summary>
        /// Set when a double-click toggles the maximized state, so the next MouseMoveWindow call
        /// does not restore and drag the window straight away.
        /// </summary>
        bool ignoreNextMouseMove;
        /// <summary>
        /// Stays false until Main3_Loaded, so expander events raised while the window is being
        /// built leave the row height alone.
        /// </summary>
        bool canResizeExpander;
        /// <summary>
        /// Holds the height of row 2 of MainContentGrid, not a width: it is saved on collapse and
        /// put back on expand.
        /// </summary>
        GridLength _rememberWidth;
        /// <summary>
        /// Created on first use and hidden instead of closed, so the same log view and its messages
        /// are reused.
        /// </summary>
        BlankWindow logWindow;

        /// <summary>
        /// Set on every right mouse press in the tab control; it is null when the press did not
        /// come from a TabItem.
        /// </summary>
        TabItem RightClickedTestTab { get; set; }

        MainViewModel ViewModel { get; set; }

        #endregion

        #region constructor

        public Main3()
        {
            // The view model is created and set as DataContext before InitializeComponent, so XAML
            // bindings resolve against it from the start.
            ViewModel = new MainViewModel();
            DataContext = ViewModel;

            // Subscriptions are made before InitializeComponent, but their handlers use named
            // elements such as MainTestTab, which exist only after it, so no message may arrive in
            // between.
            SetupListeners();            
            InitializeComponent();

            // Exceptions on the UI dispatcher can be marked handled; the AppDomain hook only sees
            // exceptions from other threads and can only report them.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Quick Test uses the fixed AppliesTo key "QuickTest", unlike tabs from the plus tab,
            // which each get a new GUID key.
            QuickTestTab.DataContext = new TabItemDataContext(QuickTestTab);
            QuickTestTab.Content = new TabItemControl(new HttpTestUserControl()
            {
                AppliesTo = "QuickTest"
            });

            // The plus tab is a placeholder: OpenTab later turns this item into a real test tab
            // and appends a new plus tab.
            PlusTab.DataContext = new TabItemDataContext(PlusTab) { TabHeader = "[ + ]" };

            this.Loaded += Main3_Loaded;

            // First throws if the XAML has no StartTestTab. The tab is removed unless the setting
            // trimmed and lower-cased is "true", so " True " keeps it. It is set up even when it
            // is removed.
            var tab = MainTestTab.Items.Cast<TabItem>().First(d => d.Name == "StartTestTab");
            if (AppConfig.allSettings()["ShowStartScreen"].Trim().ToLower() != "true")
                MainTestTab.Items.Remove(tab);
            tab.DataContext = new TabItemDataContext(tab);
            tab.Content = new StartControl();

            // Every way of closing a tab removes it from the tab control, which runs its close command.
            ((System.Collections.Specialized.INotifyCollectionChanged)MainTestTab.Items).CollectionChanged += (_, e) =>
            {
                // OldItems is null for Add and Reset notifications, so an empty array stands in
                // and no close command runs for them.
                foreach (var closed in (e.OldItems ?? new TabItem[0]).OfType<TabItem>())
                    (closed.DataContext as TabItemDataContext)?.CloseTabCommand.Execute(null);
            };

            // The save prompt only appears while the project explorer is visible; with no project
            // shown the window closes straight away.
            this.Closing += (_,args) =>
                {
                    if (ViewModel.ProjectExpIsVisible == Visibility.Visible)
                    {
                        var res = MessageBox.Show(
                            "A project is currently open with possible unsaved changes. Save changes and close?\r\n\r\nYes    : Save all changes and close\r\nNo     : Close without saving any changes\r\nCancel : Do nothing.\r\n\r\n",
                            "Close BraviNo.Rest", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        // Cancel keeps the window open and returns before stopDataMon, so data
                        // monitoring goes on.
                        if (res == MessageBoxResult.Cancel)
                        {
                            args.Cancel = true;
                            return;
                        }

                        // Only Yes saves; No falls through and closes with nothing saved.
                        if (res == MessageBoxResult.Yes)
                        {
                            // The open tests and then the project file are saved, as Save Project
                            // does. The project's full file path is then recorded through
                            // ProjectCop.insert.
                            ProjectExplorerControl.ViewModel.SaveProject();
                            // Assumes at least one project view model exists while the explorer is
                            // visible, since First throws on an empty list.
                            var path = ProjectExplorerControl.ViewModel.ProjectViewModels.First().ProjectPath;
                            var file = ProjectExplorerControl.ViewModel.ProjectViewModels.First().ProjectFileName;

                            ProjectCop.insert(new ProjectDTO { ProjectFile = Path.Combine(path, file) });
                        }
                    }

                    // Runs for Yes, No and the case with no open project, but never after Cancel.
                    Initialization.stopDataMon();
                };

            // Read from the control's DataContext after InitializeComponent; the cast gives null
            // if the explorer's DataContext is of another type.
            var c = ProjectExplorerControl.DataContext as ProjectExplorerViewModel;
            ViewModel.ProjectExplorerViewModel = c;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Maps each bus message type to one handler. The subscriptions are never disposed, so they
        /// last as long as the bus does.
        /// </summary>
        void SetupListeners()
        {
            RestBus.listen<NewTabMessage>()
                .Subscribe(tm =>
                    {
                        OpenNewTab(tm);
                    });

            RestBus.listen<OpenGlobalSettingsMessage>()
                .Subscribe(msg =>
                    {
                        // A message with no Uri falls back to a localhost URI, so the settings
                        // window always gets a scope.
                        var appliesTo = msg.Uri ?? new Uri("http://localhost");
                        var w = new GlobalSettingsWindow(msg.AppliesTo, appliesTo) {Owner = this};
                        w.ShowDialog();
                    });

            // Any exception published on the bus is sent to error tracking, written to the system
            // log and shown in full.
            RestBus.listen<Exception>()
                .Subscribe(exc =>
                    {
                        BraviNo.Lib.ErrorTracking.ErrorTracker.SendError(exc.ToString());
                        Log.sysLog.Error(exc);

                        PrettyBox.Show("Error", exc.ToString(), PrettyBox.MsgState.Error);
                    });

            // The new license is applied whether or not validation reported an error; the error is
            // only logged and shown.
            RestBus.listen<LicenseCheckedMessage<IValidateLicenseOutput>>()
                .Subscribe(r =>
                    {
                        if (r.Payload.HasError)
                        {
                            Log.licLog.Error(r.Payload.ValidationError);
                            PrettyBox.Show("License Validation Error", r.Payload.ValidationError, PrettyBox.MsgState.Error);
                        }

                        ViewModel.License = r.Payload.NewLicense;
                    });

            RestBus.listen<OpenAboutBoxMessage>()
                .Subscribe(_ =>
                {
                    ShowAboutBox();
                });


            RestBus.listen<OpenLicensingMessage>()
                .Subscribe(_ =>
                    {
                        ShowLicenseDialog();
                    });

            RestBus.listen<MessageBoxMessage>()
                .Subscribe(msg =>
               {
                   // Any level outside Info, Error and Warning is shown as Info.
                   switch(msg.Level)
                   {
                       case Level.Info:
                           PrettyBox.Show(msg.Title, msg.Message, PrettyBox.MsgState.Info);
                           break;
                       case Level.Error:
                           PrettyBox.Show(msg.Title, msg.Message, PrettyBox.MsgState.Error);
                           break;
                       case Level.Warning:
                           PrettyBox.Show(msg.Title, msg.Message, PrettyBox.MsgState.Warning);
                           break;
                       default:
                           PrettyBox.Show(msg.Title, msg.Message, PrettyBox.MsgState.Info);
                           break;
                   }
               });

            RestBus.listen<OpenCheckUpdatesMessage>()
                .Subscribe(_ =>
                {
                    CheckForUpdates();
                });

            RestBus.listen<ProjectItemDeletedMessage>()
                .Subscribe(msg =>
                    {
                        TryRemoveFromDisplay(msg);
                    });

            RestBus.listen<ProjectTreeModifiedMessage>()
                .Subscribe(msg =>
                    {
                        HandleRenames();
                    });
        }

        /// <summary>
        /// Tabs backed by a project file get a TabHeader change notice, so their headers re-read
        /// the possibly renamed file. Tabs without a TabItemDataContext are skipped.
        /// </summary>
        void HandleRenames()
        {
            foreach (var tab in MainTestTab.Items
                .Cast<TabItem>()
                .Where(t => null != t.Tag && t.Tag is TestFileViewModel))
            {
                var tbdc = tab.DataContext as TabItemDataContext;
                if (null == tbdc) continue;
                tbdc.RaisePropertyChanged(x => x.TabHeader);
            }
        }

        /// <summary>
        /// Only file deletions close a tab; folder deletions are ignored here.
        /// </summary>
        void TryRemoveFromDisplay(ProjectItemDeletedMessage msg)
        {
            if (msg.IsFile)
            {
                var fileModel = msg.Model as TestFileViewModel;

                // A tab matches when its Tag is a file view model with the same TreePath as the
                // deleted file.
                var deletedTestTab = MainTestTab.Items.Cast<TabItem>().FirstOrDefault(t =>
                                                                                          {
                                                                                              if(t.Tag != null && t.Tag is TestFileViewModel)
                                                                                              {
                                                                                                  return (t.Tag as TestFileViewModel).TreePath == fileModel.TreePath;
                                                                                              }
                                                                                              return false;
                                                                                          });
                if(null != deletedTestTab)
                {
                    MainTestTab.Items.Remove(deletedTestTab);
                }

                // When the last tab is the plus tab, Quick Test is selected, so the selection does
                // not rest on the plus tab after the removal.
                if (MainTestTab.Items.Cast<TabItem>().Last().Tag.ToString() == "PlusTab")
                { QuickTestTab.IsSelected = true; }
            }
        }

        /// <summary>
        /// Routes a tab request by TabType. In Lite mode every type is refused with a message, and
        /// no tab is opened.
        /// </summary>
        void OpenNewTab(NewTabMessage tm)
        {
            // The plus tab is found by its Tag, and First throws if none exists; OpenTab keeps
            // exactly one appended after each open.
            var plustabItem = MainTestTab.Items.Cast<MetroTabItem>().First(t => t.Tag != null && t.Tag.ToString() == "PlusTab");

            if (tm.Type == TabType.FunctionalTestCase)
            {
                if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
                {
                    PrettyBox.Show("Info", "Creating Functional Test Cases are not allowed in Lite mode", PrettyBox.MsgState.Info);
                    return;
                }

                // A file already open in a tab, matched by TreePath, is selected instead of being
                // opened twice.
                var tab = MainTestTab.Items.Cast<MetroTabItem>().FirstOrDefault(t => 
                    {
                        // A new test from the start screen has no file yet, so no tab holds it.
                        if (t.Tag != null && t.Tag is TestFileViewModel && tm.Tag is TestFileViewModel)
                        {
                            return (t.Tag as TestFileViewModel).TreePath == (tm.Tag as TestFileViewModel).TreePath;
                        }
                        return false;
                    });

                if (null == tab)
                {
                    OpenNewFunctionalTestCaseTab(plustabItem, tm.Name, tm.Tag);
                }
                else
                {
                    tab.IsSelected = true;
                }

            }
            else if (tm.Type == TabType.HttpTest)
            {
                if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
                { 
                    PrettyBox.Show("Info", "Multiple tabs are not allowed in Lite mode", PrettyBox.MsgState.Info);
                    return;
                }

                // HTTP tests are not checked for duplicates; each request opens a new tab.
                OpenNewHttpTestTab(plustabItem, tm.Name, tm.Tag);
            }
            else if (tm.Type == TabType.HttpTestCase)
            {
                if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
                {
                    PrettyBox.Show("Info", "Creating Perf Test Cases are not allowed in Lite mode", PrettyBox.MsgState.Info);
                    return;
                }

                // Like the functional case, an open file is matched by TreePath. Here tm.Tag must
                // be a file view model for the comparison to run.
                var tab = MainTestTab.Items.Cast<TabItem>().FirstOrDefault(t => 
                    {
                        if (t.Tag != null && t.Tag is TestFileViewModel)
                        {
                            return (t.Tag as TestFileViewModel).TreePath == (tm.Tag as TestFileViewModel).TreePath;
                        }
                        return false;
                    });
                if (null == tab)
                {
                    OpenNewPerfTestCaseTab(plustabItem, tm.Name, tm.Tag);
                }
                else
                {
                    tab.IsSelected = true;
                }
            }
            else
            {
                // Every other type, including TabType.PerfTest, opens a load test tab.
                if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
                {
                    PrettyBox.Show("Info", "Performance testing is not allowed in Lite mode", PrettyBox.MsgState.Info);
                    return;
                }
                OpenNewPerfTest(plustabItem, tm.Name, tm.Tag);
            }
        }

        /// <summary>
        /// When tag is not a file view model, SetFileModel receives null.
        /// </summary>
        void OpenNewPerfTestCaseTab(MetroTabItem plustabItem, string tabName, object tag)
        {
            var newTestTab = new PerfTestCaseControl();
            newTestTab.TestName = tabName;
            newTestTab.SetFileModel(tag as TestFileViewModel);
            OpenTab(plustabItem, tabName, tag, newTestTab);
        }

        void OpenNewPerfTest(MetroTabItem plustabItem, string tabName, object tag)
        {
            // OpenNewPerfTest repeats the Lite check, so it also refuses when called without going
            // through OpenNewTab.
            if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
            { 
                PrettyBox.Show("Info", "Multiple tabs are not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }
            // A saved load test's tab keeps its name as AppliesTo, so its settings are found under it;
            // a tab with no name gets its own, so tabs keep their requests, PerfRun rows and stats apart.
            var newTestTab = new PerfTestControl {AppliesTo = string.IsNullOrEmpty(tabName) ? Guid.NewGuid().ToString() : tabName};
            OpenTab(plustabItem, tabName, tag, newTestTab);
        }

        /// <summary>
        /// Lets the user pick a license file, validates it, copies it into the app data folder and
        /// applies it. A validation error is thrown as InvalidLicenseException; from
        /// OpenLicenseClick that reaches Current_DispatcherUnhandledException, which logs and shows
        /// it.
        /// </summary>
        void ShowLicenseDialog()
        {
            // Configure open file dialog box
            var dlg = new Microsoft.Win32.OpenFileDialog
                          {
                              FileName = "",
                              DefaultExt = ".rest",
                              Filter = "License file (*rest.lic)|*rest.lic"
                          };

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                string filename = dlg.FileName;
                
                var content = File.ReadAllText(filename);
                
                // The license is loaded by the directory of the chosen file, not by the file path
                // itself.
                var lic = LicenseOps.checkLicense(Path.GetDirectoryName(filename));
                var res = LicenseOps.validateLicense(lic);
                if(res.HasError)
                {
                    throw new InvalidLicenseException(res.ValidationError);
                }

                // Usage is checked only after validation passes; the file is copied only when both
                // checks pass.
                LicenseOps.validateUsage(lic);

                // The chosen file overwrites any license already stored under
                // LicenseOps.licenseFileName.
                var path = Path.Combine(Utils.appDataPath("SwagBella"), LicenseOps.licenseFileName);
                File.Copy(filename, path, true);

                // Registration runs before the view model takes the new license, and its dialog
                // blocks until it closes.
                TryShowRegisteringLicense(lic);
                ViewModel.License = lic;
            }
            
        }

        /// <summary>
        /// Shows a modal registration window only when the license requires registration, while the
        /// call to the registration service runs in the background.
        /// </summary>
        void TryShowRegisteringLicense(IBraviNoLicense lic)
        {
            if (lic.MustRegister)
            {
                var control = new RegisterLicenseControl();
                var bw = new BlankWindow("License Registration", "sending info to www.vendor.example", control)
                             {Width = 400, Height = 230};

                // A Loaded event happens once, so Throttle emits eight seconds after it.
                // ObserveOnDispatcher then closes the window on the UI thread, for example at 8 s
                // after load, whether or not registration has finished.
                Observable.FromEventPattern(bw, "Loaded").Throttle(TimeSpan.FromSeconds(8)).ObserveOnDispatcher().Subscribe((a) =>
                {
                    bw.Close();
                });

                bw.Focus();

                bw.Owner = this;
                // The service call runs on a thread-pool task, so ShowDialog below can show the
                // window; ShowDialog blocks this method until the timer closes it.
                Task.Factory.StartNew(() =>
                {
                    RegisterLicense(lic);
                });

                bw.ShowDialog();
            }
        }

        /// <summary>
        /// Sends the machine IP, license mode, the first Email element's text, the start and end
        /// dates and the full license XML. Any exception, including a license with no Email
        /// element, is caught and discarded, so the background task ends quietly.
        /// </summary>
        static void RegisterLicense(IBraviNoLicense lic)
        {
            try
            {
                var handler = new BraviNoServiceClient(new BasicHttpBinding(),
                    new EndpointAddress("http://www.vendor.example/svc/RegistrationService.svc"));
                handler.RegisterInstallation2(Utils.getmachineIP(), lic.Mode.ToString(),
                    lic.RawLicense.SelectSingleNode("//Email").InnerText,
                    lic.StartDate.ToString(),
                    lic.EndDate.ToString(), lic.RawLicense.OuterXml);
            }
            catch
            {
            }
        }

        string Qoute(string p)
        {
            return "\"" + p + "\"";
        }

        /// <summary>
        /// The license check comes first; after it, the fixed tabs' close buttons are reset and
        /// expander handling is enabled. Then a pending release is offered and error tracking
        /// starts.
        /// </summary>
        void Main3_Loaded(object sender, RoutedEventArgs e)
        {
            LisensyaCheck();

            (QuickTestTab.DataContext as TabItemDataContext).ResetCloseButton();
            (PlusTab.DataContext as TabItemDataContext).ResetCloseButton();

            // Expander events that fire before this point are ignored, so the initial collapsed
            // state does not overwrite the remembered row height, which starts as the row's own.
            _rememberWidth = MainContentGrid.RowDefinitions[2].Height;
            canResizeExpander = true;

            TryShowInstallRelease();

            ErrorTracker.Start();
        }

        /// <summary>
        /// Any failure to verify the license closes the window. Invalid licenses and other
        /// exceptions are logged to the license log with different messages.
        /// </summary>
        private void LisensyaCheck()
        {
            try
            {
                ViewModel.License = LicenseCop.verifyLicense();
                TryShowRegisteringLicense(ViewModel.License);
                TryShowLicenseAboutToExpire(ViewModel.License);
                TryShowTrialLicenseRemaining(ViewModel.License);
            }
            catch (InvalidLicenseException ex)
            {
                var msg = "License is invalid. " + ex.Message;
                Log.licLog.Error(msg);
                PrettyBox.Show("Invalid License", msg, PrettyBox.MsgState.Error);
                this.Close();
            }
            catch(Exception ex)
            {
                var msg = "Unexpected error. " + ex.ToString();
                Log.licLog.Error(msg);
                PrettyBox.Show("Error", msg, PrettyBox.MsgState.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Warns only for non-trial licenses that report they are about to expire and still have
        /// days left. TotalDays is fractional, so an end time of noon ten days ahead shows 10.5.
        /// </summary>
        void TryShowLicenseAboutToExpire(IBraviNoLicense lic)
        {
            if(lic.IsAboutToExpire && lic.Mode != LicenseMode.Trial)
            {
                var daysLeft = (lic.EndDate - System.DateTime.Today).TotalDays;
                if (daysLeft > 0)
                {
                    var msg = String.Format("You have {0} more days left before your {1} license expires.  Please contact sales@vendor.example to renew.", daysLeft, lic.Mode);
                    PrettyBox.Show("Subscription/Support about to expire", msg, PrettyBox.MsgState.Warning);
                }
            }
         
        }

        /// <summary>
        /// Trial licenses always get a notice: the days left while positive, otherwise an expiry
        /// notice and a "LITE Edition" label with the version.
        /// </summary>
        void TryShowTrialLicenseRemaining(IBraviNoLicense lic)
        {
            if (lic.Mode == LicenseMode.Trial)
            {
                var daysLeft = (lic.EndDate - System.DateTime.Today).TotalDays;
                if (daysLeft > 0)
                {
                    var msg = String.Format("You have {0} more days left before your Trial license expires.", daysLeft);
                    PrettyBox.Show("Trial license notification", msg, PrettyBox.MsgState.Info);
                }
                else
                {
                    var msg = String.Format("The trial period has expired. BraviNo.Rest will now function in LITE mode.", daysLeft);
                    ViewModel.LicenseString = "LITE Edition " + ViewModel.Version;
                    PrettyBox.Show("Trial license notification", msg, PrettyBox.MsgState.Info);
                }
            }
        }

        /// <summary>
        /// Handled is set inside the try, so if logging or tracking throws first, the exception
        /// stays unhandled. The message box is shown in both cases.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Log.uiLog.Error(e.Exception);
                BraviNo.Lib.ErrorTracking.ErrorTracker.SendError(e.Exception.ToString());
                e.Handled = true;
            }
            catch
            {
            }
            PrettyBox.Show("Error", e.Exception.ToString(), PrettyBox.MsgState.Error);
        }

        /// <summary>
        /// The AppDomain event cannot stop the process; exceptions are only logged and tracked, and
        /// failures doing so are discarded.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exc = e.ExceptionObject.ToString();
                Log.sysLog.Error(exc);
                BraviNo.Lib.ErrorTracking.ErrorTracker.SendError(exc);
            }
            catch
            {
            }
        }

        #region theming

        /// <summary>
        /// Each theme item applies a named accent with a light or dark base theme; First throws if
        /// the accent name is not among MahApps' default accents.
        /// </summary>
        void MiLightOrange(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Orange"), Theme.Light);
        }

        void MiLightRed(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Red"), Theme.Light);
        }

        void MiDarkRed(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Red"), Theme.Dark);
        }

        void MiLightGreen(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Green"), Theme.Light);
        }

        void MiDarkGreen(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Green"), Theme.Dark);
        }

        void MiLightBlue(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Blue"), Theme.Light);
        }

        void MiDarkBlue(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Blue"), Theme.Dark);
        }

        void MiLightPurple(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Purple"), Theme.Light);
        }

        void MiDarkPurple(object sender, RoutedEventArgs e)
        {
            ThemeManager.ChangeTheme(this, ThemeManager.DefaultAccents.First(a => a.Name == "Purple"), Theme.Dark);
        }

        /// <summary>
        /// A left click opens the button's own context menu, anchored to the button.
        /// </summary>
        void ShowThemesClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        #endregion

        void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Preview handler: a mouse press whose source is the plus tab opens a new HTTP tab with no
        /// name, which GetTabName then numbers.
        /// </summary>
        void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var plustabItem = e.Source as MetroTabItem;
            if (plustabItem != null && plustabItem.Tag.ToString() == "PlusTab")
            {
                OpenNewHttpTestTab(plustabItem, "", "");
            }
        }

        /// <summary>
        /// A tag that is not a file view model, as from the start screen, builds an empty
        /// functional test with no file.
        /// </summary>
        void OpenNewFunctionalTestCaseTab(MetroTabItem plustabItem, string tabName, object tag)
        {
            // A new test from the start screen has no project file yet.
            var newTestTab = tag is TestFileViewModel ? new FunctionalTestUserControl(tag as TestFileViewModel) : new FunctionalTestUserControl();
            newTestTab.TestName = tabName;
            OpenTab(plustabItem, tabName, tag, newTestTab);
        }

        /// <summary>
        /// In Lite mode no extra HTTP tab can be opened, so only Quick Test remains.
        /// </summary>
        void OpenNewHttpTestTab(MetroTabItem plustabItem, string tabName, object tag)
        {
            if(ViewModel.License.OperationMode == ProductOperationMode.Lite)
            {
                PrettyBox.Show("Info", "Multiple tabs are not allowed in Lite mode", PrettyBox.MsgState.Info);
                return;
            }

            // Each tab gets a new GUID as AppliesTo, so its settings stay apart from Quick Test
            // and from other tabs.
            var newTestTab = new HttpTestUserControl() { AppliesTo = Guid.NewGuid().ToString() };
            // The tag becomes "QuickTest:" plus the name, for example "QuickTest:" for an unnamed
            // tab, which GetHeaderTemplate maps to the test template.
            OpenTab(plustabItem, tabName, String.Format("{0}:{1}", "QuickTest", tabName), newTestTab);
        }

        /// <summary>
        /// The clicked plus tab itself becomes the new test tab and is selected; a fresh plus tab
        /// is then appended at the end. GetTabName runs before that append, so the fallback count
        /// still includes the converted plus tab.
        /// </summary>
        private void OpenTab(MetroTabItem plustabItem, string tabName, object tag, UserControl control)
        {
            var tabControl = new TabItemControl(control);
            plustabItem.HeaderTemplate = GetHeaderTemplate(tag);
            plustabItem.Content = tabControl;
            plustabItem.IsSelected = true;
            plustabItem.Tag = tag;
            plustabItem.CloseButtonEnabled = true;
            (plustabItem.DataContext as TabItemDataContext).TabHeader = GetTabName(tabName);
            (plustabItem.DataContext as TabItemDataContext).ResetCloseButton();

            // The new plus tab binds its header to TabHeader, so later header changes go through
            // its TabItemDataContext.
            var pitem = new MetroTabItem(MainTestTab);
            ControlsHelper.SetHeaderFontSize(pitem, 18);
            pitem.Header = "[ + ]";
            pitem.Tag = "PlusTab";
            pitem.DataContext = new TabItemDataContext(pitem) { TabHeader = "[ + ]" };
            pitem.SetBinding(MetroTabItem.HeaderProperty,
                             new System.Windows.Data.Binding("TabHeader"));

            (pitem.DataContext as TabItemDataContext).ResetCloseButton();

            MainTestTab.Items.Add(pitem);
        }

        /// <summary>
        /// A null tag uses the default template, the exact string "PerfTest" uses the perf
        /// template, and every other tag, including file view models and "QuickTest:" strings, uses
        /// the test template. FindResource throws if a template is missing.
        /// </summary>
        DataTemplate GetHeaderTemplate(object tag)
        {
            var testTemplate = MainTestTab.FindResource("testTemplate") as DataTemplate;
            var defaultTemplate = MainTestTab.FindResource("defaultTemplate") as DataTemplate;
            var perfTemplate = MainTestTab.FindResource("perfTemplate") as DataTemplate;

            if (tag == null)
            {
                return defaultTemplate;
            }

            if (tag.ToString() == "PerfTest")
            {
                return perfTemplate;
            }
            
            return testTemplate;
        }

        /// <summary>
        /// Names an unnamed tab one past the highest number among tab headers, with a leading "Test
        /// " removed. Headers "Test 2" and "Test 5" give "Test 6", and "[ + ]" is skipped because
        /// it does not parse.
        /// </summary>
        string GetTabName(string tabName)
        {
            if (String.IsNullOrWhiteSpace(tabName))
            {
                var tabNumbers =
                    MainTestTab.Items.Cast<TabItem>().Select(t => t.DataContext as TabItemDataContext).Where(t => null != t && !String.IsNullOrWhiteSpace(t.TabHeader)
                        ).Select(
                            t => t.TabHeader)
                        .Select(
                            testTab =>
                            System.Text.RegularExpressions.Regex.Replace(testTab.Trim(), @"^Test\s+", "")).Select(n =>
                                                                                                       {
                                                                                                           var m = 0;
                                                                                                           return new
                                                                                                                      {
                                                                                                                          IsNumber
                                                                                                                              =
                                                                                                                              Int32.TryParse
                                                                                                                              (n, out m),
                                                                                                                          Values = m
                                                                                                                      };
                                                                                                       }).Where(
                                                                                                           b =>
                                                                                                           b.IsNumber).
                        OrderByDescending(b => b.Values);

                // With no numbered headers the item count is used: Quick Test plus the plus tab
                // being converted gives "Test 2".
                if (tabNumbers.Count() == 0)
                {
                    return String.Format("Test {0}", MainTestTab.Items.Count);
                }

                return String.Format("Test {0}", tabNumbers.First().Values + 1);
            }
            return tabName;
        }

        void ContactUsButton_Click(object sender, RoutedEventArgs e)
        {
            SendEmail("support@vendor.example", "Hey, can I ask you something?", "");
        }

        /// <summary>
        /// The mailto URI is launched through the shell, and a failure to start a mail client is
        /// shown as an error.
        /// </summary>
        void SendEmail(string to, string subject, string body)
        {
            try
            {
                System.Diagnostics.Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", to, subject, body));
            }
            catch
            {
                PrettyBox.Show("Error", "Error launching email client", PrettyBox.MsgState.Error);
            }
        }

        /// <summary>
        /// Opened with no scope, unlike the bus message, which passes AppliesTo and a URI.
        /// </summary>
        void OpenGlobalSettingsClick(object sender, RoutedEventArgs e)
        {
            var w = new GlobalSettingsWindow() {Owner = this};
            w.ShowDialog();
        }

        /// <summary>
        /// e.Source is a TabItem only when the press comes from a tab item; otherwise this stays
        /// null.
        /// </summary>
        void MainTestTab_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            RightClickedTestTab = e.Source as TabItem;
        }

        /// <summary>
        /// Quick Test and plus tabs are never closed from the menu, and nothing is closed when the
        /// right-click missed the tabs.
        /// </summary>
        void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Removal from Items triggers the collection handler in the constructor, which runs
            // the tab's close command.
            if (RightClickedTestTab == null || RightClickedTestTab.Name == "QuickTestTab" || RightClickedTestTab.Tag.ToString() == "PlusTab")
            {
                return;
            }
            MainTestTab.Items.Remove(RightClickedTestTab);
        }

        void CloseAllOtherTabItems_Click(object sender, RoutedEventArgs e)
        {
            // The items are copied with ToArray first, because removing from Items while
            // enumerating it would break the loop. A null RightClickedTestTab matches no tab, so
            // every closable tab is removed.
            foreach (TabItem item in MainTestTab.Items.Cast<TabItem>().ToArray())
            {
                if (item.Name == "QuickTestTab" || item.Tag.ToString() == "PlusTab" ||
                    item == RightClickedTestTab)
                    continue;
                MainTestTab.Items.Remove(item);
            }
        }

        /// <summary>
        /// Tabs before the right-clicked one are kept; with no right-clicked tab the flag never
        /// turns on and nothing is removed.
        /// </summary>
        void CloseTabItemsToTheRight_Click(object sender, RoutedEventArgs e)
        {
            bool shouldDelete = false;
            foreach (TabItem item in MainTestTab.Items.Cast<TabItem>().ToArray())
            {
                // The right-clicked tab itself is found; every closable tab after it is removed.
                if (item == RightClickedTestTab)
                {
                    shouldDelete = true;
                }
                else if (shouldDelete && item.Name != "QuickTestTab" && item.Tag.ToString() != "PlusTab")
                {
                    MainTestTab.Items.Remove(item);
                }
            }
        }

        void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region dragging and shell maximize restore

        /// <summary>
        /// Left button only. A double-click toggles maximized; a single click drags, except on a
        /// maximized window, where MouseMoveWindow does the drag.
        /// </summary>
        void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed) return;
            if (e.RightButton == MouseButtonState.Pressed) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (this.WindowState == WindowState.Maximized && e.ClickCount != 2) return;
            if (e.ClickCount == 2)
            {
                this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                // The maximize toggle raises a mouse move that would otherwise restore the window
                // and start a drag at once.
                ignoreNextMouseMove = true;
            }
            else
                DragMove();
        }

        /// <summary>
        /// Dragging the header of a maximized window restores it, centred under the pointer and
        /// kept on screen, then drags it.
        /// </summary>
        void MouseMoveWindow(object sender, MouseEventArgs e)
        {
            if (ignoreNextMouseMove)
            {
                ignoreNextMouseMove = false;
                return;
            }
            if (this.WindowState != WindowState.Maximized) return;
            if (e.MiddleButton == MouseButtonState.Pressed) return;
            if (e.RightButton == MouseButtonState.Pressed) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (!this.header.IsMouseOver) return;

            double mouseX = PointToScreen(Mouse.GetPosition(this)).X;
            double restoreWidth = RestoreBounds.Width;

            // With pointer X 1000 and restore width 800, x is 600. Pointer X 200 gives -200, which
            // is clamped to 0.
            double x = mouseX - restoreWidth / 2;
            if (x < 0)
                x = 0;

            double screenWidth = SystemParameters.VirtualScreenWidth;
            // With screen width 1920, pointer X 1800 gives x 1400, and 1400+800 > 1920, so x
            // becomes 1120.
            if (x + restoreWidth > screenWidth)
                x = screenWidth - restoreWidth;

            // Position is set before leaving Maximized, so the window reappears at the top edge
            // under the pointer.
            this.Top = 0;
            this.Left = x;

            this.WindowState = WindowState.Normal;
            DragMove();
        }

        void ShellViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (header.IsMouseOver)
            {
                ToggleMaximized();
            }
            // The double-click is marked handled even when it is not over the header.
            e.Handled = true;
        }

        void ToggleMaximized()
        {
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        #endregion

        #region shameless code behind

        /// <summary>
        /// Tracks the selected tab's test model in the view model. Only notices with one added
        /// TabItem count, which also filters out SelectionChanged notices bubbling up from
        /// selectors inside tab content.
        /// </summary>
        private void MainTestTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count == 1)
            {
                var c = e.AddedItems[0] as TabItem;
                if (null == c) return;
                var tc = c.Content as TabItemControl;
                if (null == tc) return;
                // The test control is the first child of the TabItemControl's content panel; HTTP
                // tests leave the perf expander as it is.
                if (tc.TabItemContent.Children[0] is HttpTestUserControl)
                {
                    var htuc = (tc.TabItemContent.Children[0] as HttpTestUserControl);
                    htuc.Owner = this;

                    ViewModel.CurrentTestModel = htuc.ViewModel;
                }
                else if (tc.TabItemContent.Children[0] is FunctionalTestUserControl)
                {
                    PerfExpander.IsExpanded = false;

                    var ftuc = (tc.TabItemContent.Children[0] as FunctionalTestUserControl);

                    ViewModel.CurrentTestModel = ftuc.ViewModel;
                }
                else
                {
                    // Any other content, such as the start screen, collapses the perf expander;
                    // only a perf test control updates the current model.
                    PerfExpander.IsExpanded = false;

                    var ptuc = (tc.TabItemContent.Children[0] as PerfTestControl);
                    if (null != ptuc)
                    {
                        ptuc.Owner = this;

                        ViewModel.CurrentTestModel = ptuc.ViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the height saved on collapse. The handlers are attached to the grid, so sender
        /// is the grid, not the expander.
        /// </summary>
        public void MainContentGrid_Expanded(object sender, RoutedEventArgs e)
        {
            if (canResizeExpander)
            {
                var eg = sender as Grid;
                if (null != eg)
                {
                    eg.RowDefinitions[2].Height = this._rememberWidth;
                }
            }
        }

        /// <summary>
        /// Saves the current row height, then sets it to Auto so the row shrinks to the collapsed
        /// expander.
        /// </summary>
        public void MainContentGrid_Collapsed(object sender, RoutedEventArgs e)
        {
            if (canResizeExpander)
            {
                var eg = sender as Grid;
                if (null != eg)
                {
                    this._rememberWidth = eg.RowDefinitions[2].Height;
                    eg.RowDefinitions[2].Height = GridLength.Auto;
                }
            }
        }

        private void AboutButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowAboutBox();
        }

        /// <summary>
        /// If a release is pending and the user confirms, the install dialog runs modally, then a
        /// new instance of the executable starts and this one shuts down.
        /// </summary>
        void TryShowInstallRelease()
        {
            var rlsMgr = new UpdateManager();
            if (rlsMgr.IsThereReleaseToInstall())
            {
                if(PrettyBox.Show("New release found!", $"Click OK to install version {rlsMgr.NewRelease.CurrentReleaseVersion}?", PrettyBox.MsgState.Info, true))
                {
                    var contentControl = new InstallReleaseControl();
                    var bw = new BlankWindow("Install", $"version {rlsMgr.NewRelease.CurrentReleaseVersion}", contentControl) {Owner = this, Width=500, Height=300};
                    bw.ShowDialog();


                    var StartInfo = new ProcessStartInfo(Path.Combine(Utils.exePath, Utils.exeName));
                    var RestartProcess = new Process() {StartInfo = StartInfo};
                    RestartProcess.Start();
                    // Waits at most one millisecond, so shutdown follows at once while the new
                    // process keeps running.
                    RestartProcess.WaitForExit(1);
                    Application.Current.Shutdown();
                }
            }
        }

        void ShowAboutBox()
        {
            var aboutControl = new AboutUserControl();
            var bw = new BlankWindow("About", "BraviNo.Rest information", aboutControl) { Owner = this, Width=500, Height=400 };
            bw.ShowDialog();
        }

        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates();
        }

        void CheckForUpdates()
        {
            var u = new CheckUpdatesControl();

            var bw = new BlankWindow("Check for updates", "Check if a new version is available", u) { Owner = this, Width = 500, Height = 350 };
            bw.ShowDialog();
        }

        void OpenLicenseClick(object sender, RoutedEventArgs e)
        {
            ShowLicenseDialog();
        }

        /// <summary>
        /// Opens an HTTP test tab, not a functional test case, with the tag "HttpTest".
        /// </summary>
        void NewFuncTest_Click(object sender, RoutedEventArgs e)
        {
            OpenNewTab(new NewTabMessage(typeof(Main3).FullName) { Type = TabType.HttpTest, Tag = "HttpTest" });
        }

        void NewPerfTest_Click(object sender, RoutedEventArgs e)
        {
            // TabType.PerfTest falls to the last branch of OpenNewTab, and the "PerfTest" tag
            // selects the perf header template.
            OpenNewTab(new NewTabMessage(typeof(Main3).FullName) { Type = TabType.PerfTest, Tag = "PerfTest" });
        }

        /// <summary>
        /// The log window is created once; its Closing handler hides it and cancels the close, so
        /// later clicks show the same window.
        /// </summary>
        void OpenLogWindowClick(object sender, RoutedEventArgs e)
        {
            if(null == logWindow)
            {
                var logView = new LogControl();
                logWindow = new BraviNo.Rest.CustomUI.BlankWindow("Logs", "All log messages", logView);
                logWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                logWindow.Closing += (_, args) =>
                {
                    logWindow.Visibility = System.Windows.Visibility.Hidden;
                    args.Cancel = true;
                };
            }

            // Owner is set each time before Show, so the window stays with the main window.
            logWindow.Owner = this;
            logWindow.Show();
        }

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            // Only publishes the request on the bus; this class opens no project itself.
            RestBus.send(new NewProjectMessage(typeof(Main3).FullName));
        }

        private void OpenProjectButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void RunAllTestsButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion
    }
}
