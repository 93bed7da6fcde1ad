/*
 * Edits default request parameters: timeout, redirect following, maximum redirects and a set of
 * default headers. The three settings are read from RequestSettingsCop under an AppliesTo scope,
 * global by default, and SaveAllCommand writes them back under the same scope. Headers are kept in
 * the _DefaultHeaders dictionary. It is seeded from the stored headers, grown by AddCommand and
 * shown as "Name : Value" lines in the RequestHeaders document. Saving, however, parses
 * RequestHeaderText rather than that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.ComponentModel.DataAnnotations;

using ReactiveUI;
using ReactiveUI.Xaml;
using ICSharpCode.AvalonEdit.Document;

using Visibility = System.Windows.Visibility;
using BraviNo.Rest.Constants;
using System.Linq.Expressions;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;


namespace BraviNo.Rest.ViewModels
{
    public class DefaultReqParametersViewModel : ReactiveValidatedObject
    {
        #region Public members

        #region Model

        /// <summary>
        /// Maps header name to value. The constructor, AddCommand and SaveAllCommand change it
        /// through the field, so those changes raise no notification.
        /// </summary>
        Dictionary<string, string> _DefaultHeaders;
        public Dictionary<string, string> DefaultHeaders
        {
            get
            {
                return _DefaultHeaders;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.DefaultHeaders, ref _DefaultHeaders, value);
            }
        }

        #endregion

        #region Commands

        public ReactiveAsyncCommand SaveAllCommand { get; private set; }
        public ReactiveAsyncCommand AddCommand { get; private set; }

        #endregion

        #region View Properties

        /// <summary>
        /// Plain auto-property without change notification; SaveAllCommand parses it into the
        /// header list to store.
        /// </summary>
        public string RequestHeaderText { get; set; }

        private ObservableAsPropertyHelper<TextDocument> _RequestHeaders;
        public TextDocument RequestHeaders
        {
            get { return _RequestHeaders.Value; }
        }

        bool _FollowRedirects;
        public bool FollowRedirects
        {
            get { return _FollowRedirects; }
            set { this.RaiseAndSetIfChanged(x => x.FollowRedirects, ref _FollowRedirects, value); }
        }

        /// <summary>
        /// Null means no stored limit; it is saved as an empty string and read back as null.
        /// </summary>
        int? _MaxRedirects;
        public int? MaxRedirects
        {
            get { return _MaxRedirects; }
            set { this.RaiseAndSetIfChanged(x => x.MaxRedirects, ref _MaxRedirects, value); }
        }

        #endregion

        #region Validatable Properties

        /// <summary>
        /// Read as 0 when the setting is missing or is not an integer.
        /// </summary>
        int _TimeoutMsec;
        [Required]
        [RegularExpression(@"^\d+$")]
        public int TimeoutMsec
        {
            get { return _TimeoutMsec; }
            set { this.RaiseAndSetIfChanged(x => x.TimeoutMsec, ref _TimeoutMsec, value); }
        }

        string _RequestHeaderItemValue;
        public string RequestHeaderItemValue
        {
            get
            {
                return _RequestHeaderItemValue;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.RequestHeaderItemValue, ref _RequestHeaderItemValue, value);
            }
        }

        string _RequestHeaderSelectedItem;
        public string RequestHeaderSelectedItem
        {
            get
            {
                return _RequestHeaderSelectedItem;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.RequestHeaderSelectedItem, ref _RequestHeaderSelectedItem, value);
            }
        }

        /// <summary>
        /// Header names offered for selection, taken from the keys of the configured header table.
        /// </summary>
        public string[] AllRequestHeaders
        {
            get
            {
                return AppConfig.allHttpRequestHeaders.Keys.ToArray();
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Scope for the three request settings only; headers are read and written without it.
        /// </summary>
        string _AppliesTo;
        /// <summary>
        /// Parameter added to the RequestSettings table as AppliesTo property
        /// </summary>
        /// <param name="appliesTo"></param>
        public DefaultReqParametersViewModel(string appliesTo) : this()
        {
            _AppliesTo = appliesTo;
            // Read again now that the scope is set; this() read them under the global scope.
            TimeoutMsec = GetStoredTimeoutValue();
            FollowRedirects = GetStoredFollowRedirectValue();
            MaxRedirects = GetStoredMaxRedirectValue();
        }
        public DefaultReqParametersViewModel()
        {
            // The global scope and the empty dictionary must exist before the reads below and
            // before GetSavedDefaultHeaders fills _DefaultHeaders.
            _AppliesTo = AppConstants.AppliesToGlobal;
            _DefaultHeaders = new Dictionary<string, string>();

            TimeoutMsec = GetStoredTimeoutValue();
            FollowRedirects = GetStoredFollowRedirectValue();
            MaxRedirects = GetStoredMaxRedirectValue();

            #region Default Req Parameters Tab

            // "SaveAllCommand" stores the settings of the Default Req Params tab
            // (Timeout, Follow-Redirects, Max-Redirects and the default headers)
            SaveAllCommand = new ReactiveAsyncCommand();
            SaveAllCommand.RegisterAsyncAction(_ =>
            {
                // The parsed text replaces the dictionary. All stored default headers are deleted
                // first, so the text becomes the complete set.
                var headers = HttpHeaderParser.parse(RequestHeaderText);
                _DefaultHeaders = headers;

                RequestSettingsCop.deleteAllDefaultHeaders();
                RequestSettingsCop.upsertHeaders(_DefaultHeaders);

                // Values are stored as text: digits for the timeout, True/False for
                // FollowRedirects and an empty string for a null MaxRedirects, each of which the
                // Get methods read back.
                RequestSettingsCop.upsertReqSetting(SettingKeys.timeout, TimeoutMsec.ToString(), _AppliesTo);
                RequestSettingsCop.upsertReqSetting(SettingKeys.followRedirects, FollowRedirects.ToString(), _AppliesTo);
                RequestSettingsCop.upsertReqSetting(SettingKeys.maxRedirects, MaxRedirects.ToString(), _AppliesTo);

            });

            // Every items is added as a row entry underneath, formatted as a key-value pair of HTTP header name and Value
            //
            // NOTE: RegisterAsyncFunction triggers the changing of the value for the bound property
            //       hence OAPH is required to observe the transaction and do something 
            //       before pushing the content to the TextBox control on MVVM
            AddCommand = new ReactiveAsyncCommand();
            // An entry is stored only when both a header name and a value are set; a repeated name
            // overwrites its value, e.g. adding Accept twice keeps only the latest value. The same
            // dictionary is returned in every case, so an incomplete entry just re-renders the
            // current list.
            var ristyle = AddCommand.RegisterAsyncFunction(_ =>
            {
                var key = RequestHeaderItemValue;
                var selectedItem = RequestHeaderSelectedItem;

                if (selectedItem != null && key != null)
                {
                    var subst = new Dictionary<string, string>();
                    subst[selectedItem] = key;

                    _DefaultHeaders[selectedItem] = key;
                }

                return _DefaultHeaders;
            })
            .ObserveOnDispatcher();

            // ToHeaderText builds the TextDocument after the switch to the dispatcher. The initial
            // value loads the saved headers, which also fills _DefaultHeaders.
            _RequestHeaders = ristyle
                .Select(arg => ToHeaderText(arg))
                .ToProperty(this, s => s.RequestHeaders, GetSavedDefaultHeaders());

            #endregion


            // Exceptions
            AddCommand.ThrownExceptions.Subscribe(exc =>
            {
                RestBus.send<Exception>(exc);
            });

            SaveAllCommand.ThrownExceptions.Subscribe(exc =>
            {
                RestBus.send<Exception>(exc);
            });
        }

        private int GetStoredTimeoutValue()
        {
            // Reads the timeout under _AppliesTo; a missing setting gives 0.
            var timeout = RequestSettingsCop.getSetting(SettingKeys.timeout, _AppliesTo);
            if (timeout == null)
            {
                return 0;
            }

            int retVal = 0;
            // TryParse leaves 0 on failure, e.g. "abc" and an overflowing "99999999999" both give
            // 0.
            int.TryParse(timeout.ItemValue, out retVal);
            return retVal;
        }
        private bool GetStoredFollowRedirectValue()
        {
            var setting = RequestSettingsCop.getSetting(SettingKeys.followRedirects, _AppliesTo);
            if (setting == null)
            {
                // A missing setting defaults to following redirects.
                return true;
            }

            // Accepts True/False in any letter case and gives false for a null value; any other
            // text throws FormatException.
            return Convert.ToBoolean(setting.ItemValue);
        }
        private int? GetStoredMaxRedirectValue()
        {
            var maxRedirects = RequestSettingsCop.getSetting(SettingKeys.maxRedirects, _AppliesTo);
            if (maxRedirects == null || string.IsNullOrWhiteSpace(maxRedirects.ItemValue))
            {
                return null;
            }

            int retVal = 0;
            // Non-numeric text yields 0, not null.
            int.TryParse(maxRedirects.ItemValue, out retVal);
            return retVal;
        }

        /// <summary>
        /// One line per entry, e.g. {Accept: text/html, Host: a} gives "Accept : text/html\r\nHost
        /// : a\r\n"; an empty dictionary gives an empty document.
        /// </summary>
        private TextDocument ToHeaderText(Dictionary<string, string> arg)
        {
            // Paresing over the dictionary and creating the string 
            string text = "";
            foreach (var kv in arg)
            {
                text += string.Format("{0} : {1}\r\n", kv.Key, kv.Value);
            }

            return new TextDocument { Text = text };
        }
        private TextDocument GetSavedDefaultHeaders()
        {
            // Create a lookup dictionary to correllegate PK to the textual value
            Dictionary<int, string> lkpTable = new Dictionary<int, string>();
            // Inverts the name-to-ID table; each ID must be unique, since Dictionary.Add throws on
            // a repeated key.
            foreach (var pair in RequestSettingsCop.allHeaders)
            {
                lkpTable.Add(pair.Value, pair.Key);
            }

            // Loop over the existing Default Headers
            // and add them to the Dic object that goes into the Text Box
            var currentHeaders = RequestSettingsCop.getCurrentHeaders();
            foreach (var current in currentHeaders)
            {
                // Add throws if a name is already present, e.g. when two stored rows map to the
                // same header name.
                _DefaultHeaders.Add(lkpTable[current.HttpHeaderID], current.HttpHeaderValue);
            }

            return ToHeaderText(_DefaultHeaders);
        }
        #endregion
    }
}
