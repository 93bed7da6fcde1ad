/*
 * Manages basic-auth accounts and the client auth mode for one "host:port" scope, stored through
 * `BasicAuthCop` and `ClientAuthModeCop` under an `AppliesTo` key. That key is global by default,
 * or given by the second constructor. `ScopeHost` and `ScopePort` form the scope string used to
 * filter the account list, to label the scope checkbox, and to look up the stored auth mode.
 * Adding an account stores it and sets Basic mode for the scope, then reloads the list. Selecting
 * an account copies its fields back into the form, decrypts its password, and announces it on the
 * bus.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels {
	public class BasicAuthViewModel : ReactiveValidatedObject {

		/// <summary>
		/// Starts at scope localhost:80 with the global key. In `GetAccountsInScope` this default
		/// scope shows every stored account.
		/// </summary>
		public BasicAuthViewModel() {
			this.AccountScopeIsChecked = true;
			this.ScopeHost = "localhost";
			this.ScopePort = 80;
			this.ScopeIsEnabled = true;
			this.ScopeHosts = new ReactiveCollection<String>();
			this.AllAccounts = new ReactiveCollection<BasicAuthDTO>();
			this._AppliesTo = AppConstants.AppliesToGlobal;

			SetupWatermarks();

			this.AddAccountCommand = new ReactiveAsyncCommand();
			// Both fields must be non-blank. This only drives `IsAddEnabled`, because the command
			// itself is created without a can-execute condition.
			var canAddAccount = this.WhenAny(x => x.Username, x => x.Password, (u, p) => !String.IsNullOrWhiteSpace(u.Value) && !String.IsNullOrWhiteSpace(p.Value));

			this._IsAddEnabled = canAddAccount.ToProperty(this, x => x.IsAddEnabled);

			this.AddAccountCommand.RegisterAsyncFunction(_ => {

				// Nothing is stored unless Basic is the selected mode. The returned username or ""
				// is ignored by the subscriber, which reloads the list either way.
				if (IsUsingBasicAuthentication) {
					// Example: host "api.local" and port 8080 give scope "api.local:8080", the key
					// used for both the account and the auth mode.
					var scope = String.Format("{0}:{1}", this.ScopeHost, this.ScopePort);
					BasicAuthCop.upsertAccount(Username, Password, AccountScopeIsChecked, scope, _AppliesTo);
					ClientAuthModeCop.upsertAuthMode(AuthMode.Basic, scope, _AppliesTo);
					return Username;
				}

				return "";
			}).Subscribe(acct => {
				GetAccountsInScope();
				// `GetAccountsInScope` replaces `AllAccounts` with a new collection, and that
				// property's setter raises nothing, so bindings are told here.
				this.raisePropertyChanged("AllAccounts");
			});

			var accountScopeMsg = this.WhenAny(x => x.ScopeHost, x => x.ScopePort,
					(host, port) => {
						if (!String.IsNullOrWhiteSpace(host.Value)) {
							return "Use this account for all request in " + host.Value + ":" + port.Value;
						} else {
							return "<Scope not set. Enter Host and Port>";
						}
					});

			// "Use this account" is shown until the first host/port values arrive.
			this._AccountScopeMessage = accountScopeMsg.ToProperty(this, x => x.AccountScopeMessage, "Use this account");

			GetAccountsInScope();

			// Exceptions thrown by the async add function are forwarded onto the bus rather than
			// lost.
			AddAccountCommand.ThrownExceptions.Subscribe(exc => {
				RestBus.send(exc);
			});

			GetCurrentAuthMode();
		}

		private void GetAccountsInScope() {
			var allAccts = BasicAuthCop.getAllUsersRaw();

			AllAccounts = new ReactiveCollection<BasicAuthDTO>(allAccts.Where(d => {
				if (d.Scope != null) {
					// The default localhost:80 scope shows every account; otherwise only accounts
					// whose scope is this host and port. The host is lowercased for the default
					// check but not for the scope match. Accounts with no scope always show.
					return (String.Format("{0}:{1}", ScopeHost.ToLowerInvariant(), this.ScopePort) == "localhost:80") ? true : d.Scope == String.Format("{0}:{1}", ScopeHost, this.ScopePort);
				} else {
					return true;
				}
			}));

			// Hosts are rebuilt from all accounts, not just the filtered ones. The text before the
			// first colon is taken, and duplicates are kept: accounts at "a:80" and "a:81" add "a"
			// twice.
			this.ScopeHosts.Clear();

			var scopeHosts = 
				from d in allAccts
				where d.Scope != null
				select d.Scope.Split(":".ToCharArray(), 2).First();

			foreach (var sh in scopeHosts) {
				this.ScopeHosts.Add(sh);
			}
		}

		private void GetCurrentAuthMode() {
			// A missing record or an unparseable mode string falls back to Anonymous. So does any
			// enum value not listed, through the default label.
			var authModeDto = ClientAuthModeCop.getAuthMode(String.Format("{0}:{1}", this.ScopeHost, this.ScopePort), _AppliesTo);
			AuthMode authMode;

			if (authModeDto != null && Enum.TryParse<AuthMode>(authModeDto.AuthMode, out authMode)) {
				switch (authMode) {
					case AuthMode.Basic: {
							IsUsingBasicAuthentication = true;
							IsUsingAnonoymousAuthentication = false;
							IsUsingWindowsAuthentication = false;
							break;
						}
					case AuthMode.Windows: {
							IsUsingBasicAuthentication = false;
							IsUsingAnonoymousAuthentication = false;
							IsUsingWindowsAuthentication = true;
							break;
						}
					default:
					case AuthMode.Anonymous: {
							IsUsingBasicAuthentication = false;
							IsUsingAnonoymousAuthentication = true;
							IsUsingWindowsAuthentication = false;
							break;
						}
				}
			} else {
				IsUsingBasicAuthentication = false;
				IsUsingAnonoymousAuthentication = true;
				IsUsingWindowsAuthentication = false;
			}
		}

		/// <summary>
		/// The parameterless constructor runs first, loading accounts and mode for localhost:80 and
		/// the global key. Both are then reloaded for the URI's host, port and the given key. Scope
		/// editing stays enabled only when the URI itself is localhost:80.
		/// </summary>
		public BasicAuthViewModel(String appliesTo, Uri uri)
			: this() {
			this.ScopeHost = uri.Host;
			this.ScopePort = uri.Port;
			this.ScopeIsEnabled = String.Format("{0}:{1}", this.ScopeHost, this.ScopePort) == "localhost:80";
			this._AppliesTo = appliesTo;
			AllAccounts.Clear();
			GetAccountsInScope();
			GetCurrentAuthMode();
		}

		private void SetupWatermarks() {
			var userWatermark = "Enter username";
			var pwWatermark = "Enter password ";

			// The seed value matches the current field, so the hint is correct before the first
			// change notification.
			this._UsernameWatermark = this.WhenAny(x => x.Username, x => {
				return String.IsNullOrWhiteSpace(x.Value) ? userWatermark : "";
			}).ToProperty(this, x => x.UsernameWatermark, String.IsNullOrWhiteSpace(Username) ? userWatermark : "");

			this._PasswordWatermark = this.WhenAny(x => x.Password, x => {
				return String.IsNullOrWhiteSpace(x.Value) ? pwWatermark : "";
			}).ToProperty(this, x => x.PasswordWatermark, String.IsNullOrWhiteSpace(Password) ? pwWatermark : "");
		}

		/// <summary>
		/// The record is deleted by username and by the account's own `AppliesTo`, then removed
		/// from the shown list. An argument that is not a `BasicAuthDTO` is ignored.
		/// </summary>
		internal void DeleteUser(object dto) {
			var acctDeleted = dto as BasicAuthDTO;

			if (acctDeleted != null) {
				BasicAuthCop.deleteUser(acctDeleted.Username, acctDeleted.AppliesTo);
				AllAccounts.Remove(acctDeleted);
			} 
		}

		public ReactiveAsyncCommand AddAccountCommand { get; private set; }

		private ObservableAsPropertyHelper<String> _UsernameWatermark;
		public String UsernameWatermark {
			get { return _UsernameWatermark.Value; }
		}

		private ObservableAsPropertyHelper<bool> _IsAddEnabled;
		public bool IsAddEnabled {
			get { return _IsAddEnabled.Value; }
		}

		private ObservableAsPropertyHelper<String> _PasswordWatermark;
		public String PasswordWatermark {
			get { return _PasswordWatermark.Value; }
		}

		private String _Username;

		[Required]
		public String Username {
			get { return _Username; }
			set { this.RaiseAndSetIfChanged(x => x.Username, ref _Username, value); }
		}

		private String _Password;

		[Required]
		public String Password {
			get { return _Password; }
			set { this.RaiseAndSetIfChanged(x => x.Password, ref _Password, value); }
		}

		private bool _IsUsingBasicAuthentication;
		public bool IsUsingBasicAuthentication {
			get { return _IsUsingBasicAuthentication; }
			set { this.RaiseAndSetIfChanged(x => x.IsUsingBasicAuthentication, ref _IsUsingBasicAuthentication, value); }
		}

		private bool _IsUsingAnonoymousAuthentication;
		public bool IsUsingAnonoymousAuthentication {
			get { return _IsUsingAnonoymousAuthentication; }
			set { this.RaiseAndSetIfChanged(x => x.IsUsingAnonoymousAuthentication, ref _IsUsingAnonoymousAuthentication, value); }
		}

		private bool _IsUsingWindowsAuthentication;
		public bool IsUsingWindowsAuthentication {
			get { return _IsUsingWindowsAuthentication; }
			set { this.RaiseAndSetIfChanged(x => x.IsUsingWindowsAuthentication, ref _IsUsingWindowsAuthentication, value); }
		}

		public ReactiveCollection<String> ScopeHosts { get; private set; }

		private String _ScopeHost;
		public String ScopeHost {
			get { return _ScopeHost; }
			set { 
				this.RaiseAndSetIfChanged(x => x.ScopeHost, ref _ScopeHost, value); }
		}

		private bool _ScopeIsEnabled;
		public bool ScopeIsEnabled {
			get { return _ScopeIsEnabled; }
			set { this.RaiseAndSetIfChanged(x => x.ScopeIsEnabled, ref _ScopeIsEnabled, value); }
		}

		private int _ScopePort;
		public int ScopePort {
			get { return _ScopePort; }
			set { this.RaiseAndSetIfChanged(x => x.ScopePort, ref _ScopePort, value); }
		}

		private readonly ObservableAsPropertyHelper<String> _AccountScopeMessage;
		public String AccountScopeMessage {
			get { return _AccountScopeMessage.Value; }
		}

		private bool _AccountScopeIsChecked;

		[Required]
		public bool AccountScopeIsChecked {
			get { return _AccountScopeIsChecked; }
			set { this.RaiseAndSetIfChanged(x => x.AccountScopeIsChecked, ref _AccountScopeIsChecked, value); }
		}

		public ReactiveCollection<BasicAuthDTO> AllAccounts { get; set; }

		private String _AppliesTo;
		private BasicAuthDTO _SelectedAccount;
		public BasicAuthDTO SelectedAccount {

			get { return _SelectedAccount; }
			// Clearing the selection only stores null. Otherwise the form is filled and the
			// decrypted password is broadcast along with the username.
			set {
				this.RaiseAndSetIfChanged(x => x.SelectedAccount, ref _SelectedAccount, value);
				if (value != null) {
					this.Username = value.Username;
					this.Password = StringEncryptionOps.encryptor.Decrypt(value.Password);
					var uasMsg = new UserAccountSelectedMessage(this.GetType().ToString()) {
						Source = _AppliesTo,
						Username = value.Username,
						Password = this.Password,
						IsUsingBasicAuthentication = true
					};

					RestBus.send(uasMsg);
					this.AccountScopeIsChecked = value.UseAsDefault;

					if (!String.IsNullOrEmpty(value.Scope)) {
						// Example: "api.local:8080" sets host "api.local" and port 8080. A scope
						// with no colon or a non-numeric port throws here. Changing the scope
						// updates `AccountScopeMessage` but does not reload `AllAccounts`.
						var spl = value.Scope.Split(':');
						this.ScopeHost = spl[0];
						this.ScopePort = Convert.ToInt32(spl[1]);
					}
				}
			}
		}
	}
}
