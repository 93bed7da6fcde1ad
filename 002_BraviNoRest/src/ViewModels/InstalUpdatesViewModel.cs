/*
 * Runs the update install as a ReactiveAsyncCommand and exposes its progress for binding.
 * CheckingUpdateVisibility is 1 while an install is in flight and 0 otherwise, and Msg collects
 * every log line StartInstallation writes. CenterMessage starts at "Installing new release..." and
 * then shows either the result text or the message of an exception the install threw. StartInstall
 * runs the command from code, and StartInstallation backs up the current files, installs, and
 * restores the backup when the install fails.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Linq;
using System.Reactive.Linq;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Updater;

namespace BraviNo.Rest.ViewModels
{
	public class InstalUpdatesViewModel : ReactiveValidatedObject
	{
		private ObservableAsPropertyHelper<int> _CheckingUpdateVisibility;
		private ObservableAsPropertyHelper<string> _CenterMessage;
		private ReactiveCollection<string> _Msg;

		public ReactiveAsyncCommand InstallCommand { get; private set; }

		public int CheckingUpdateVisibility { get { return _CheckingUpdateVisibility.Value; } }

		public string CenterMessage { get { return _CenterMessage.Value; } }

		public ReactiveCollection<string> Msg {
			get { return _Msg; }
		}

		public InstalUpdatesViewModel()
		{
			_Msg = new ReactiveCollection<string>();
			InstallCommand = new ReactiveAsyncCommand();
			// ItemsInflight counts running executions, so any count above zero maps to 1.
			_CheckingUpdateVisibility = InstallCommand.ItemsInflight.Select(c => (c <= 0) ? 0 : 1).
									ToProperty(this, x => x.CheckingUpdateVisibility, 0);
			var installResults = InstallCommand.RegisterAsyncFunction<string>(a =>
			{
				// The message follows the install's result; the log tells why one failed.
				return this.StartInstallation(str => Msg.Add(str)) ? "Install completed." : "Install failed.";
			});
			// Merging ThrownExceptions means an exception escaping StartInstallation, for example
			// from the backup step outside the try, also reaches CenterMessage.
			_CenterMessage = installResults.
				Merge(InstallCommand.ThrownExceptions.Select(exc => exc.Message)).
				ToProperty(this, x => x.CenterMessage, "Installing new release...");

		}

		private bool StartInstallation(Action<string> log)
		{
			// The count includes this process, so more than one means another instance is running,
			// and nothing is touched.
			if (Utils.countProcess(Utils.exeName) > 1)
			{
				string umsg = "Unable to install update.  Please close other instances of BraviNo.Rest";
				RestBus.send(new MessageBoxMessage(typeof(CheckUpdatesViewModel).FullName) { Title = "Install Failed", Message = umsg, Level = Level.Error });
				return false;
			}
			string installpath = System.IO.Path.Combine(Utils.exePath, "Install.log");
			// Install.log next to the executable is emptied by deleting it and creating a fresh
			// empty file.
			Utils.fileDeleteForced(installpath);
			System.IO.File.CreateText(installpath).Dispose();
			UpdateManager rm = new UpdateManager();
			bool IsSuccessful = false;
			log("Creating a backup...");
			rm.BackupCurrentFiles(log);
			// The install is attempted only after a backup exists, so a failed install has files
			// to restore from.
			if (rm.IsBackupCreated)
			{
				log("Backup created in " + rm.BackUpDir);
				try
				{
					log("Installing...");
					rm.InstallThisRelease(log);
					IsSuccessful = true;
					string msg = "Install successful. BraviNo.Rest upgraded to version " + rm.NewRelease.CurrentReleaseVersion;
					log(msg);
				}
				catch (Exception exc)
				{
					IsSuccessful = false;
					log("Error:" + exc.ToString());
				}
				finally
				{
					// On failure the backup is restored; a successful restore also removes the
					// downloaded files, and the install still counts as failed.
					if (!IsSuccessful)
					{
						log("Restoring from backup: " + rm.BackUpDir);
						//Attempt to restore the files that were backed up
						if (rm.RestoreBackupFiles(log))
						{
							log("Backup files successfully restored.");
							rm.DeleteDownloadedFiles();
						}
						else
						{
							IsSuccessful = false;
							log("Error:Unable to restore from backup. If BraviNo no longer runs, Please re-download the binaries from https://www.vendor.example");
						}
					}
				}
			}
			else
			{
				IsSuccessful = false;
				log("Error: Installation failed. Unable to create a backup.");
			}
			return IsSuccessful;
		}

		/// <summary>
		/// Starts the install.
		/// </summary>
		internal void StartInstall() {
			this.InstallCommand.Execute(null);
		}
	}
}
