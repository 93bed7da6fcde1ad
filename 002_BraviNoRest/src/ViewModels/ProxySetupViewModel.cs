/*
 * Loads the stored proxy configuration into bindable properties, derives placeholder hints and
 * manual-entry flags from them, and writes an edited configuration back through a background
 * command. The constructor reads ClientConfig once and sets the plain properties. It then builds
 * the ObservableAsPropertyHelper fields from WhenAny streams, so those fields follow later edits.
 * The save command applies its own requirement check. If the check passes, it builds a ProxyConfig
 * from the current properties and hands it to RequestSettingsCop. Exceptions from that work are
 * published on RestBus.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Messaging;
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// Whether a save is written is decided by the constructor's canExec check, which does not read
    /// the [Required] attributes.
    /// </summary>
    public class ProxySetupViewModel : ReactiveValidatedObject
    {
        private string _Url;
        [Required]
        public string Url
        {
            get { return _Url; }
            set { this.RaiseAndSetIfChanged(x => x.Url, ref _Url, value); }
        }

        private bool IsUrlValid()
        {
            try
            {
                var url = new Uri(Url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each watermark helper holds its hint text while the matching field is null or
        /// whitespace, and "" otherwise; all four are created in SetupWatermarks.
        /// </summary>
        private ObservableAsPropertyHelper<string> _UrlWatermark;
        public string UrlWatermark
        {
            get { return _UrlWatermark.Value; }
        }

        private ObservableAsPropertyHelper<string> _UsernameWatermark;
        public string UsernameWatermark
        {
            get { return _UsernameWatermark.Value; }
        }

        private ObservableAsPropertyHelper<string> _PasswordWatermark;
        public string PasswordWatermark
        {
            get { return _PasswordWatermark.Value; }
        }

        private ObservableAsPropertyHelper<string> _DomainWatermark;
        public string DomainWatermark
        {
            get { return _DomainWatermark.Value; }
        }

        private bool _AutoDetectProxy;
        public bool AutoDetectProxy
        {
            get { return _AutoDetectProxy; }
            set { this.RaiseAndSetIfChanged(x => x.AutoDetectProxy, ref _AutoDetectProxy, value); }
        }

        private ObservableAsPropertyHelper<bool> _ManuallySpecifyProxy;
        public bool ManuallySpecifyProxy
        {
            get { return _ManuallySpecifyProxy.Value; }
        }

        private ObservableAsPropertyHelper<bool> _ManuallySpecifyCredentials;
        public bool ManuallySpecifyCredentials
        {
            get { return _ManuallySpecifyCredentials.Value; }
        }

        private bool _UseDefaultCredentials;
        public bool UseDefaultCredentials
        {
            get { return _UseDefaultCredentials; }
            set { this.RaiseAndSetIfChanged(x => x.UseDefaultCredentials, ref _UseDefaultCredentials, value); }
        }

        private string _Username;
        [Required]
        public string Username
        {
            get { return _Username; }
            set { this.RaiseAndSetIfChanged(x => x.Username, ref _Username, value); }
        }

        private bool _EnableProxy;
        [Required]
        public bool EnableProxy
        {
            get { return _EnableProxy; }
            set { this.RaiseAndSetIfChanged(x => x.EnableProxy, ref _EnableProxy, value); }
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

        /// <summary>
        /// Its function always returns 0.
        /// </summary>
        public ReactiveAsyncCommand SaveProxyCommand { get; private set; }
        private string _AppliesTo;

        public ProxySetupViewModel() 
        {
            _AppliesTo = AppConstants.AppliesToGlobal;
            // The config is read only here, so later edits change only this object's properties
            // until a save.
            var clientConfig = new ClientConfig();

            // Properties are filled before the derived helpers below are built, so each helper's
            // initial value reflects the loaded config rather than defaults.
            // No proxy saved yet leaves the address empty.
            Url = clientConfig.ProxyConfig.Url?.AbsoluteUri;
            Domain = clientConfig.ProxyConfig.UserAccount.Domain;
            Username = clientConfig.ProxyConfig.UserAccount.Username;
            Password = clientConfig.ProxyConfig.UserAccount.Password;
            UseDefaultCredentials = clientConfig.ProxyConfig.UseDefaultCredentials;
            AutoDetectProxy = clientConfig.ProxyConfig.AutoDetectProxy;
            // Taken from ClientConfig itself, not from its ProxyConfig.
            EnableProxy = clientConfig.EnableProxy;

            // Each is the negation of its flag: credentials and address are typed in only when they
            // are not taken from the system.
            _ManuallySpecifyCredentials = this.WhenAny(x => x.UseDefaultCredentials, x => !x.Value).ToProperty(this, x => x.ManuallySpecifyCredentials, !UseDefaultCredentials);
            _ManuallySpecifyProxy = this.WhenAny(x => x.AutoDetectProxy, x => !x.Value).ToProperty(this, x => x.ManuallySpecifyProxy, !AutoDetectProxy);

            // Must run before any watermark getter is read, since those getters dereference the
            // helper fields it creates.
            SetupWatermarks();

            // With the proxy disabled nothing is required. With it enabled, a username is required
            // unless default credentials are used, plus a URL the Uri constructor accepts unless the
            // proxy is detected automatically.
            Func<object, bool> canExec = (arg) =>
            {
                if(EnableProxy)
                {
                    if(UseDefaultCredentials || !string.IsNullOrWhiteSpace(Username))
                    {
                        return AutoDetectProxy || IsUrlValid();
                    }
                    return false;
                }
                return true;
            };

            SaveProxyCommand = new ReactiveAsyncCommand();
            // The check runs inside the background function and null is passed as the completion
            // scheduler argument. The command can therefore always be invoked, and a failing check
            // simply skips the save.
            SaveProxyCommand.RegisterAsyncFunction<int>(_ =>
                {
                    if (canExec(null))
                    {
                        RequestSettingsCop.saveProxySetting(
                        new ProxyConfig(EnableProxy, 
                            AutoDetectProxy, UseDefaultCredentials, 
                            IsUrlValid() ? new Uri(Url) : null, 
                            Username, Password, Domain));
                    }                
                    return 0;
                }, null);

            // Failures of the background save, e.g. thrown by RequestSettingsCop, are published on
            // RestBus.
            SaveProxyCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
        }

        /// <summary>
        /// The initial value given to ToProperty applies the same blank rule to the current field.
        /// For example, a loaded Domain of "corp" starts DomainWatermark at "", and a null Domain
        /// starts it at "Enter domain (optional)".
        /// </summary>
        private void SetupWatermarks()
        {
            var userWatermark = "Enter username";
            var pwWatermark = "Enter password ";
            var domainWatermark = "Enter domain (optional)";
            var urlWatermark = "http://myproxy:80";

            _UrlWatermark =
                this.WhenAny(x => x.Url, x => string.IsNullOrWhiteSpace(x.Value) ? urlWatermark : "")
                    .ToProperty(this, x => x.UrlWatermark, string.IsNullOrWhiteSpace(Url) ? urlWatermark : "");

            _DomainWatermark =
                this.WhenAny(x => x.Domain, x => string.IsNullOrWhiteSpace(x.Value) ? domainWatermark : "")
                    .ToProperty(this, x => x.DomainWatermark, string.IsNullOrWhiteSpace(Domain) ? domainWatermark : "");

            _UsernameWatermark =
                this.WhenAny(x => x.Username, x => string.IsNullOrWhiteSpace(x.Value) ? userWatermark : "")
                    .ToProperty(this, x => x.UsernameWatermark, string.IsNullOrWhiteSpace(Username) ? userWatermark : "");

            _PasswordWatermark =
                this.WhenAny(x => x.Password, x => string.IsNullOrWhiteSpace(x.Value) ? pwWatermark : "")
                    .ToProperty(this, x => x.PasswordWatermark, string.IsNullOrWhiteSpace(Password) ? pwWatermark : "");
        }
    }
}
