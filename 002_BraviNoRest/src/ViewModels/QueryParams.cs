using System;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// One editable query parameter row bound to the grid.
    /// </summary>
    public class QueryParams : ReactiveObject
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { this.RaiseAndSetIfChanged(x => x.Name, ref _Name, value); }
        }

        private string _Value;
        public string Value
        {
            get { return _Value; }
            set { this.RaiseAndSetIfChanged(x => x.Value, ref _Value, value); }
        }

        private bool _IsEncoded;
        public bool IsEncoded
        {
            get { return _IsEncoded; }
            set { this.RaiseAndSetIfChanged(x => x.IsEncoded, ref _IsEncoded, value); }
        }

        public ReactiveAsyncCommand EncodeCommand { get; private set; }

        public QueryParams() : base()
        {
            // Encode URL-encodes the row's value for the grid and marks the row encoded;
            // AsKeyValueString decodes it again, so the server reads the value as typed.
            EncodeCommand = new ReactiveAsyncCommand();
            EncodeCommand.Subscribe(_ =>
            {
                Value = System.Net.WebUtility.UrlEncode(Value);
                IsEncoded = true;
            });
        }
    }
}
