/*
 * Edits authentication settings for one "host:port" scope. It loads the saved auth mode and the
 * stored Windows accounts, then lets the user pick, add, test and save an account. The scope
 * string and _AppliesTo together key every store call. Picking an account fills the form with its
 * decrypted password and broadcasts it on RestBus. The commands do their store work asynchronously
 * and forward exceptions to RestBus. GetAllAccountsOfScope needs AllAccounts and ScopeHost set,
 * and only the (appliesTo, uri) constructor sets both.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
    public class WindowsAuthViewModel : ReactiveValidatedObject
    {
        #region Members
        /// <summary>
        /// Paired with the scope in every store call; it starts as AppConstants.AppliesToGlobal and
        /// is replaced by the constructor argument.
        /// </summary>
        private string _AppliesTo;

        private int _UseDefaultCredentials;
        public int UseDefaultCredentials
        {
            get
            {
                return _UseDefaultCredentials;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.UseDefaultCredentials, ref _UseDefaultCredentials, value);
            }
        }

        /// <summary>
        /// Collapsed at first, Hidden while a test runs, and Visible only after a successful check.
        /// </summary>
        private Visibility _IsImageValidVisible;
        public Visibility IsImageValidVisible
        {
            get
            {
                return _IsImageValidVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.IsImageValidVisible, ref _IsImageValidVisible, value);
            }
        }

        private string _Username;
        [Required]
        public string Username
        {
            get { return _Username; }
            set { this.RaiseAndSetIfChanged(x => x.Username, ref _Username, value); }
        }

        private string _Password;
        [Required]
        public string Password
        {
            get { return _Password; }
            set { this.RaiseAndSetIfChanged(x => x.Password, ref _Password, value); }
        }

        private string _Domain;
        public string Domain
        {
            get { return _Domain; }
            set { this.RaiseAndSetIfChanged(x => x.Domain, ref _Domain, value); }
        }

        private bool _IsUsingLocalAccount;
        public bool IsUsingLocalAccount
        {
            get { return _IsUsingLocalAccount; }
            set { this.RaiseAndSetIfChanged(x => x.IsUsingLocalAccount, ref _IsUsingLocalAccount, value); }
        }

        private bool _IsUsingDomainAccount;
        public bool IsUsingDomainAccount
        {
            get { return _IsUsingDomainAccount; }
            set { this.RaiseAndSetIfChanged(x => x.IsUsingDomainAccount, ref _IsUsingDomainAccount, value); }
        }

        private bool _IsUsingDefaultCredentials;
        public bool IsUsingDefaultCredentials
        {
            get { return _IsUsingDefaultCredentials; }
            set
            {
                this.RaiseAndSetIfChanged(x => x.IsUsingDefaultCredentials, ref _IsUsingDefaultCredentials, value);
                // IsUsingNetworkCredentials has no field of its own, so its change is raised here
                // by hand to update bindings.
                this.raisePropertyChanged("IsUsingNetworkCredentials");
            }
        }

        /// <summary>
        /// The inverse of IsUsingDefaultCredentials, so a second radio button can bind to it.
        /// </summary>
        public bool IsUsingNetworkCredentials
        {
            get { return !IsUsingDefaultCredentials; }
            set { IsUsingDefaultCredentials = !value; }
        }

        /// <summary>
        /// GetCurrentAuthMode sets exactly one of the three mode flags; SaveAccountCommand reads
        /// them in the order Windows, Basic, Anonymous.
        /// </summary>
        private bool _IsUsingBasicAuthentication;
        public bool IsUsingBasicAuthentication
        {
            get { return _IsUsingBasicAuthentication; }
            set { this.RaiseAndSetIfChanged(x => x.IsUsingBasicAuthentication, ref _IsUsingBasicAuthentication, value); }
        }

        private bool _IsUsingAnonoymousAuthentication;
        public bool IsUsingAnonoymousAuthentication
        {
            get { return _IsUsingAnonoymousAuthentication; }
            set { this.RaiseAndSetIfChanged(x => x.IsUsingAnonoymousAuthentication, ref _IsUsingAnonoymousAuthentication, value); }
        }

        private bool _IsUsingWindowsAuthentication;
        public bool IsUsingWindowsAuthentication
        {
            get { return _IsUsingWindowsAuthentication; }
            set { this.RaiseAndSetIfChanged(x => x.IsUsingWindowsAuthentication, ref _IsUsingWindowsAuthentication, value); }
        }

        private WindowsAccountViewModel _SelectedAccount;
        public WindowsAccountViewModel SelectedAccount
        {
            get { return _SelectedAccount; }
            set
            {
                // The form is filled only for a non-null selection; clearing the selection leaves
                // the fields as they were.
                this.RaiseAndSetIfChanged(x => x.SelectedAccount, ref _SelectedAccount, value);
                if(value != null)
                {
                    IsUsingWindowsAuthentication = true;
                    IsUsingDefaultCredentials = value.UseDefaultCredentials;
                    IsUsingNetworkCredentials = !value.UseDefaultCredentials;
                    // A blank domain marks a local account, which decides the check that
                    // TestWindowsAccount runs.
                    IsUsingLocalAccount = string.IsNullOrWhiteSpace(value.Domain);
                    IsUsingDomainAccount = !IsUsingLocalAccount;
                    Username = value.Username;
                    // Passwords are stored encrypted, so the form holds the decrypted text that
                    // the save commands hand back to upsertAccount.
                    Password = StringEncryptionOps.encryptor.Decrypt(value.Password);
                    Domain = value.Domain;

                    // Source carries _AppliesTo, and the message is always marked as not basic
                    // authentication.
                    var msg = new UserAccountSelectedMessage(this.GetType().ToString());
                    msg.Source = _AppliesTo;
                    msg.Username = value.Username;
                    msg.Password = Password;
                    msg.Domain = value.Domain;
                    msg.IsUsingBasicAuthentication = false;

                    RestBus.send<UserAccountSelectedMessage>(msg);

                    AccountScopeIsChecked = value.UseAsDefault;

                    if (!string.IsNullOrEmpty(value.Scope))
                    {
                        // Scope is stored as "host:port": "api:8080" gives ScopeHost "api" and
                        // ScopePort 8080. A value without a colon, or with a non-numeric port,
                        // throws here.
                        var scopeParts = value.Scope.Split(':');
                        ScopeHost = scopeParts[0];
                        ScopePort = Convert.ToInt32(scopeParts[1]);
                    }
                }
            }
        }

        /// <summary>
        /// The host part of each stored account's scope, one entry per account with duplicates
        /// kept, rebuilt by GetAllAccountsOfScope.
        /// </summary>
        public ReactiveCollection<string> ScopeHosts { get; private set; }

        private string _ScopeHost;
        public string ScopeHost
        {
            get
            {
                return _ScopeHost;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.ScopeHost, ref _ScopeHost, value);
            }
        }

        /// <summary>
        /// True by default; the (appliesTo, uri) constructor leaves it true only for localhost:80.
        /// </summary>
        private bool _ScopeIsEnabled;
        public bool ScopeIsEnabled
        {
            get
            {
                return _ScopeIsEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.ScopeIsEnabled, ref _ScopeIsEnabled, value);
            }
        }

        private int _ScopePort;
        public int ScopePort
        {
            get
            {
                return _ScopePort;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.ScopePort, ref _ScopePort, value);
            }
        }

        private string _TestAccountMessage;
        public string TestAccountMessage
        {
            get
            {
                return _TestAccountMessage;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.TestAccountMessage, ref _TestAccountMessage, value);
            }
        }

        /// <summary>
        /// Fed by the WhenAny pipeline built in the constructor; it has no setter.
        /// </summary>
        private ObservableAsPropertyHelper<string> _AccountScopeMessage;
        public string AccountScopeMessage
        {
            get
            {
                return _AccountScopeMessage.Value;
            }
        }

        private bool _AccountScopeIsChecked;
        [Required]
        public bool AccountScopeIsChecked
        {
            get
            {
                return _AccountScopeIsChecked;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.AccountScopeIsChecked, ref _AccountScopeIsChecked, value);
            }
        }
        #endregion

        #region Reactive Properties

        public ReactiveAsyncCommand AddAccountCommand { get; private set; }
        public ReactiveAsyncCommand SaveAccountCommand { get; private set; }
        public ReactiveCommand TestAccountCommand { get; set; }
        public ReactiveCollection<WindowsAccountViewModel> AllAccounts { get; set; }
        #endregion

        public WindowsAuthViewModel() : base()
        {
            AccountScopeIsChecked = true;
            ScopeIsEnabled = true;
            ScopeHosts = new ReactiveCollection<string>();
            IsUsingDomainAccount = true;
            _AppliesTo = AppConstants.AppliesToGlobal;
            IsImageValidVisible = Visibility.Collapsed;
            // WhenAny emits at once, so "Use this account" shows only until that first value. With
            // host "api" and port 8080 the text ends in "api:8080"; a blank host gives the
            // placeholder.
            _AccountScopeMessage = this.WhenAny(x => x.ScopeHost, x => x.ScopePort, (host, port) =>
                {
                    if (!string.IsNullOrWhiteSpace(host.Value))
                    {
                        return string.Format("Use this account for all request in {0}:{1}", host.Value, port.Value);
                    }

                    return "<Scope not set. Enter Host and Port>";
                }).ToProperty(this, x => x.AccountScopeMessage, "Use this account");

            // Add and Test are enabled only while both Username and Password hold non-blank text.
            var canAddAcct = this.WhenAny(x => x.Username, x => x.Password, (u, p) =>
                {
                    var username = u.Value;
                    if (string.IsNullOrWhiteSpace(p.Value) || string.IsNullOrWhiteSpace(username))
                    {
                        return false;
                    }
                    return true;
                });

            AddAccountCommand = new ReactiveAsyncCommand(canAddAcct);
            // Only when Windows authentication is chosen does it store the account and set the
            // scope's mode to Windows. Otherwise it stores nothing and returns an empty string,
            // yet the subscription below still refreshes the list.
            AddAccountCommand.RegisterAsyncFunction((_) =>
                {
                    if (IsUsingWindowsAuthentication)
                    {
                        // Host "api" and port 80 give "api:80", the same shape
                        // GetAllAccountsOfScope matches and SelectedAccount splits.
                        var scope = string.Format("{0}:{1}", ScopeHost, ScopePort);
                        WindowsAuthCop.upsertAccount(Domain, Username, Password, IsUsingDefaultCredentials, AccountScopeIsChecked, scope, _AppliesTo);
                        ClientAuthModeCop.upsertAuthMode(AuthMode.Windows, scope, _AppliesTo);
                        return Username;
                    }
                    return "";
                })
                .Subscribe(acct =>
                {
                    // The refresh assigns a new collection, so AllAccounts is raised by hand for
                    // bindings to pick it up.
                    GetAllAccountsOfScope();
                    this.raisePropertyChanged("AllAccounts");
                });

            TestAccountCommand = new ReactiveCommand(canAddAcct);
            TestAccountCommand.Subscribe(_ =>
                {
                    TestWindowsAccount();
                });

            // Saves the chosen authentication mode for the scope, and the account on the form when
            // Windows authentication is chosen; a stored account refreshes the list as Add does.
            SaveAccountCommand = new ReactiveAsyncCommand();
            SaveAccountCommand.RegisterAsyncFunction(_ =>
                {
                    var scope = string.Format("{0}:{1}", ScopeHost, ScopePort);
                    // When more than one flag is set, Windows takes precedence over Basic, and
                    // Basic over Anonymous.
                    var mode = IsUsingWindowsAuthentication ? AuthMode.Windows : IsUsingBasicAuthentication ? AuthMode.Basic : AuthMode.Anonymous;
                    ClientAuthModeCop.upsertAuthMode(mode, scope, _AppliesTo);
                    // Without a username only the mode is saved; the Where filter below then drops
                    // false, so the list is not refreshed.
                    if (IsUsingWindowsAuthentication && !string.IsNullOrWhiteSpace(Username))
                    {
                        WindowsAuthCop.upsertAccount(Domain, Username, Password, IsUsingDefaultCredentials, AccountScopeIsChecked, scope, _AppliesTo);
                        return true;
                    }
                    return false;
                })
                .Where(stored => stored)
                .Subscribe(_ =>
                {
                    GetAllAccountsOfScope();
                    this.raisePropertyChanged("AllAccounts");
                });
            SaveAccountCommand.ThrownExceptions.Subscribe(exc => RestBus.send<Exception>(exc));

            AddAccountCommand.ThrownExceptions.Subscribe(exc =>
            {
                RestBus.send<Exception>(exc);
            });

            // At this point ScopeHost is null and ScopePort 0, so the lookup key is ":0". The
            // (appliesTo, uri) constructor calls this again once the scope is known.
            GetCurrentAuthMode();
        }

        /// <summary>
        /// The domain and local checks each run when their flag is true. If both are true, the
        /// local result overwrites the domain one; if neither is, the message stays "Checking..."
        /// and the icon stays hidden.
        /// </summary>
        private void TestWindowsAccount()
        {
            TestAccountMessage = "Checking...";
            // Hidden keeps the icon's layout space, unlike Collapsed.
            IsImageValidVisible = Visibility.Hidden;

            if (IsUsingDomainAccount)
            {
                var isValid = Utils.domainUserIsValid(Username, Password, Domain);
                if(isValid)
                {
                    IsImageValidVisible = Visibility.Visible;
                    TestAccountMessage = "Account is valid";
                }
                else
                {
                    TestAccountMessage = "Account is invalid";
                }
            }

            if (IsUsingLocalAccount)
            {
                var isValid = Utils.localUserIsValid(Username, Password);
                if (isValid)
                {
                    IsImageValidVisible = Visibility.Visible;
                    TestAccountMessage = "Account is valid";
                }
                else
                {
                    TestAccountMessage = "Account is invalid";
                }
            }
        }

        /// <summary>
        /// uri must not be null; its host and port become the scope. The parameterless constructor
        /// runs first, so the commands and defaults already exist.
        /// </summary>
        public WindowsAuthViewModel(string appliesTo, Uri uri) : this()
        {
            ScopeHost = uri.Host;
            ScopePort = uri.Port;
            _AppliesTo = appliesTo;

            // AllAccounts must exist before GetAllAccountsOfScope, which clears it first.
            AllAccounts = new ReactiveCollection<WindowsAccountViewModel>();
            GetAllAccountsOfScope();

            ScopeIsEnabled = string.Format("{0}:{1}", ScopeHost.ToLowerInvariant(), ScopePort) == "localhost:80";
            GetCurrentAuthMode();
        }

        /// <summary>
        /// Reads all stored accounts in one call and rebuilds both AllAccounts and ScopeHosts from
        /// that result. ScopeHost must be non-null, as it is lowercased for the localhost check.
        /// </summary>
        private void GetAllAccountsOfScope()
        {
            AllAccounts.Clear();
            var dbResults = WindowsAuthCop.getAllUsersRaw();
            // For localhost:80 every stored account is listed. Otherwise the account's scope must be
            // this host and port, so "api:80" lists neither "api2:80" nor "api:81". A new collection is assigned,
            // so the Clear() above empties the old instance that bindings may still hold, and
            // callers raise AllAccounts afterwards.
            AllAccounts = new ReactiveCollection<WindowsAccountViewModel>(
                from d in dbResults
                where (string.Format("{0}:{1}", ScopeHost.ToLowerInvariant(), ScopePort) == "localhost:80" || d.Scope == string.Format("{0}:{1}", ScopeHost, ScopePort))
                select new WindowsAccountViewModel(d)
                );

            ScopeHosts.Clear();
            var allScopeHosts = from d in dbResults
                                select d.Scope.Split(":".ToCharArray(), 2).First();

            foreach(var scopeHost in allScopeHosts)
            {
                ScopeHosts.Add(scopeHost);
            }
        }

        /// <summary>
        /// A missing record, or a value that does not parse as AuthMode, falls back to anonymous,
        /// as does any parsed mode other than Basic or Windows.
        /// </summary>
        private void GetCurrentAuthMode()
        {
            var mode = ClientAuthModeCop.getAuthMode(string.Format("{0}:{1}", ScopeHost, ScopePort), _AppliesTo);
            AuthMode amode;
            if (mode != null && Enum.TryParse<AuthMode>(mode.AuthMode, out amode))
            {
                switch (amode)
                {
                    case AuthMode.Basic:
                        IsUsingBasicAuthentication = true;
                        IsUsingAnonoymousAuthentication = false;
                        IsUsingWindowsAuthentication = false;
                        break;
                    case AuthMode.Windows:
                        IsUsingBasicAuthentication = false;
                        IsUsingAnonoymousAuthentication = false;
                        IsUsingWindowsAuthentication = true;
                        break;
                    default:
                        IsUsingBasicAuthentication = false;
                        IsUsingAnonoymousAuthentication = true;
                        IsUsingWindowsAuthentication = false;
                        break;
                }
            }
            else
            {
                IsUsingBasicAuthentication = false;
                IsUsingAnonoymousAuthentication = true;
                IsUsingWindowsAuthentication = false;
            }
        }

        /// <summary>
        /// dto must be a WindowsAccountViewModel. The account is deleted from storage by username,
        /// domain and applies-to, not by scope, then removed from the shown list.
        /// </summary>
        internal void DeleteUser(object dto)
        {
            var acct = dto as WindowsAccountViewModel;
            WindowsAuthCop.deleteUser(acct.Username, acct.Domain, _AppliesTo);
            AllAccounts.Remove(acct);
        }
    }
}
