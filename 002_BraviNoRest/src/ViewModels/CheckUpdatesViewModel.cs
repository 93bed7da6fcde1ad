/*
 * Drives the update screen. An async check command asks an UpdateManager whether a newer release
 * can be downloaded, and exposes the result as UpdateIsAvailable, ReleaseNotes, NewRelease and a
 * status text in CenterMessage. A download command lets the user pick a folder and saves the
 * installer there. The in-flight counts of both commands feed one busy flag. Messages from the
 * download and from an InstalUpdatesViewModel are gathered into Msg. A download depends on an
 * earlier successful check, because StartDownload reads the release name that the check stored on
 * _updateMgr.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Forms;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Updater;
using BraviNo.FS.BraviNoHost.Common;
using System.IO;
using System.Threading.Tasks;

namespace BraviNo.Rest.ViewModels
{
    class CheckUpdatesViewModel : ReactiveValidatedObject
    {
        #region members

        /// <summary>
        /// Used in the constructor only to forward its Msg entries into this view model's Msg.
        /// </summary>
        InstalUpdatesViewModel _install;
        /// <summary>
        /// Shared state: the check command fills NewRelease on it, and StartDownload reads that
        /// release name and deletes downloaded files through it on failure.
        /// </summary>
        UpdateManager _updateMgr;

        #endregion

        #region Public members

        #region Commands

        public ReactiveAsyncCommand DownloadUpdateCommand { get; private set; }

        #endregion

        #region View Properties

        /// <summary>
        /// Log lines shown to the user, appended by the download command, by DownloadPrevRelease
        /// and by forwarded InstalUpdatesViewModel messages.
        /// </summary>
        ReactiveCollection<string> _Msg;
        public ReactiveCollection<string> Msg
        {
            get { return _Msg; }
        }

        #endregion

        #region Observables

        IObservable<int> _CheckUpdatesVisible;
        public IObservable<int> CheckUpdatesVisible
        {
            get { return _CheckUpdatesVisible; }
            set
            {
                _CheckUpdatesVisible = value;
            }
        }

        /// <summary>
        /// Private, so callers start a check through CheckForUpdates.
        /// </summary>
        ReactiveAsyncCommand CheckUpdatesCommand { get; set; }


        ObservableAsPropertyHelper<int> _CheckingUpdateVisibility;
        public int CheckingUpdateVisibility
        {
            get { return _CheckingUpdateVisibility.Value; }
        }

        ObservableAsPropertyHelper<string> _CenterMessage;
        public string CenterMessage
        {
            get { return _CenterMessage.Value; }
        }

        ObservableAsPropertyHelper<bool> _UpdateIsAvailable;
        public bool UpdateIsAvailable
        {
            get { return _UpdateIsAvailable.Value; }
        }

        /// <summary>
        /// Set from the check's worker thread only when an update is found, and without change
        /// notification, so a check that finds nothing leaves the previous value.
        /// </summary>
        public string ReleaseNotes { get; private set; }

        public Release NewRelease { get; private set; }

        #endregion

        #endregion

        #region Constructor

        public CheckUpdatesViewModel()
        {
            _install = new InstalUpdatesViewModel();
            _updateMgr = new UpdateManager();

            _Msg = new ReactiveCollection<string>();

            #region Check Updates Command

            CheckUpdatesCommand = new ReactiveAsyncCommand();

            // Runs the check off the UI thread. Item1 says whether a release is downloadable and
            // Item2 carries the status text. Release notes and NewRelease are fetched only when
            // Item1 is true.
            IObservable<Tuple<bool, string>> cmdPass = CheckUpdatesCommand.RegisterAsyncFunction(_ =>
            {
                var updateAvailable = _updateMgr.IsUpdateAvailableForDownload();

                if (updateAvailable.Item1 == true)
                {
                    ReleaseNotes = _updateMgr.GetReleaseNotes();
                    NewRelease = _updateMgr.NewRelease;
                }

                return updateAvailable;
            });

            // Starts false and is updated by every completed check.
            _UpdateIsAvailable = cmdPass
                .Select(y => y.Item1 == true)
                .ToProperty(this, x => x.UpdateIsAvailable, false);

            // Failures go to the application bus; the same stream also feeds CenterMessage, so the
            // user sees the exception message.
            CheckUpdatesCommand.ThrownExceptions.Subscribe(exc =>
            {
                RestBus.send<Exception>(exc);
            });

            // Shows whichever came last, the check's status text or a thrown exception's message;
            // the initial text stays until the first result arrives.
            _CenterMessage =Observable.Merge<string>(
                    cmdPass.Select(y => y.Item2),
                    CheckUpdatesCommand.ThrownExceptions.Select(exc => exc.Message)
                )
                .ToProperty(this, x => x.CenterMessage, "Checking for updates...");

            #endregion

            #region Download command

            DownloadUpdateCommand = new ReactiveAsyncCommand();

            // On the UI thread: the folder dialog needs an STA thread, and the download itself
            // is awaited.
            DownloadUpdateCommand.RegisterAsyncAction(async a =>
                await StartDownload(
                    str => Msg.Add(str)
                ), RxApp.DeferredScheduler
            );

            #endregion
            // The merged stream carries whichever command last reported its count, not the sum of
            // the two.
            CheckUpdatesVisible = CheckUpdatesCommand.ItemsInflight.Merge(DownloadUpdateCommand.ItemsInflight);

            // Reduces the count to a 1/0 flag, e.g. 2 in flight gives 1 and 0 gives 0.
            _CheckingUpdateVisibility = CheckUpdatesVisible
                .Select(c => c > 0 ? 1 : 0)
                .ToProperty(this, x => x.CheckingUpdateVisibility, 0);

            // Only entries added after construction are forwarded; anything already in
            // _install.Msg is not copied.
            _install.Msg.ItemsAdded.Subscribe(m => Msg.Add(m));


        }

        #endregion

        #region Public methods

        public void CheckForUpdates()
        {
            // The registered function ignores the parameter, so null is enough.
            CheckUpdatesCommand.Execute(null);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Walks a chain of required releases. When versionToDownload is newer than the running
        /// assembly, it loads that release's metadata; if it names a required release, it recurses
        /// to that one and returns without downloading the newer one. For example, 3.0 requiring
        /// 2.5 with 2.0 running downloads only 2.5. A version at or below the current one does
        /// nothing, and text that Version cannot parse throws.
        /// </summary>
        private void DownloadPrevRelease(string versionToDownload, Action<string> log)
        {
            if (new Version(versionToDownload).CompareTo(new Version(Utils.currentAssemblyVersion)) > 0)
            {
                var updMg = new UpdateManager(versionToDownload);
                // Must run before NewRelease is read below.
                updMg.SetupForDownload();

                if (!string.IsNullOrEmpty(updMg.NewRelease.RequiresRelease))
                {
                    DownloadPrevRelease(updMg.NewRelease.RequiresRelease, log);
                    return;
                }

                updMg.DownloadThisRelease(
                    str => Msg.Add(str)
                );
            }
        }

        /// <summary>
        /// A cancelled dialog does nothing. Any failure is reported through log, together with a
        /// manual download hint, and the downloaded files are then deleted.
        /// </summary>
        private async Task StartDownload(Action<string> log)
        {
            try
            {
                FolderBrowserDialog downloadMaster = new FolderBrowserDialog();
                downloadMaster.Description = "Please choose a folder where the updated installer will be saved";

                if (downloadMaster.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // E.g. folder C:\Dl and ReleaseName 2.1 give C:\Dl\setup_2.1.exe; a null
                    // NewRelease throws here and ends in the catch.
                    var masterInstallerLocalPath = Path.Combine(downloadMaster.SelectedPath, "setup_" + _updateMgr.NewRelease.ReleaseName + ".exe");

                    var masterInstallerUri = "https://www.vendor.example/downloads/client.aspx";

                    var downloader = new WebClient();
                    await downloader.DownloadFileTaskAsync(new Uri(masterInstallerUri), masterInstallerLocalPath);
                }
            }
            catch (Exception ex)
            {
                log("Error:" + ex.ToString());
                log("Please try download the release manually from https://www.vendor.example/downloads/client.aspx");
                _updateMgr.DeleteDownloadedFiles();
            }
        }

        /// <summary>
        /// Backs up, installs and, if the install throws, restores. Every step reports through log.
        /// </summary>
        private void StartInstallation(Action<string> log)
        {
            // A process count above 1 stops here: a message box request goes out on the bus and
            // nothing is changed.
            if (Utils.countProcess(Utils.exeName) > 1)
            {
                var msg = "Unable to install update.  Please close other instances of BraviNo.Rest";
                RestBus.send<MessageBoxMessage>(new MessageBoxMessage(typeof(CheckUpdatesViewModel).FullName) { Title = "Install Failed", Message = msg });
            }
            else
            {
                // Any previous Install.log beside the executable is removed and an empty one is
                // created.
                var logpath = System.IO.Path.Combine(Utils.exePath, "Install.log");
                Utils.fileDeleteForced(logpath);
                FileInfo logFile = new FileInfo(logpath);
                var setup = File.CreateText(logpath);

                // A fresh UpdateManager, separate from _updateMgr, does the backup, install and
                // restore.
                var updateManager = new UpdateManager();

                var inSuccess = false;
                log("Creating a backup...");
                updateManager.BackupCurrentFiles(log);

                // The install is attempted only once a backup exists, so a failed install can be
                // rolled back.
                if (updateManager.IsBackupCreated)
                {
                    log("Backup created in " + updateManager.BackUpDir);

                    try
                    {

                        log("Installing...");
                        updateManager.InstallThisRelease(log);

                        inSuccess = true;

                        var installSuccessMsg = "Install successful. BraviNo.Rest upgraded to version " + updateManager.NewRelease.CurrentReleaseVersion;
                        log(installSuccessMsg);
                    }
                    catch (Exception ex)
                    {
                        inSuccess = false;
                        log("Error:" + ex.ToString());
                    }
                    finally
                    {
                        // Runs after any exception from InstallThisRelease. A successful restore
                        // also deletes the downloaded files and counts as recovered.
                        if (!inSuccess)
                        {
                            log("Restoring from backup: " + updateManager.BackUpDir);

                            if (updateManager.RestoreBackupFiles(log))
                            {
                                log("Backup files successfully restored.");
                                updateManager.DeleteDownloadedFiles();
                                inSuccess = true;
                            }
                            else
                            {
                                inSuccess = false;
                                log("Error:Unable to restore from backup. If BraviNo no longer runs, Please re-download the binaries from https://www.vendor.example");
                            }
                        }
                    }
                }
                else
                {
                    // Nothing was backed up.
                    log("Error: Installation failed. Unable to create a backup.");
                }
            }// end process count check
        }



        #endregion
    }
}
