using System;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// Editable list of query parameters; it always starts with one blank row.
    /// </summary>
    public class QueryParamsViewModel : ReactiveValidatedObject
    {
        private int _SelectedIndex;
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { this.RaiseAndSetIfChanged(x => x.SelectedIndex, ref _SelectedIndex, value); }
        }
        public ReactiveCollection<QueryParams> QueryParameters { get; private set; }
        public ReactiveAsyncCommand DeleteCommand { get; set; }
        public ReactiveAsyncCommand AddCommand { get; set; }

        public QueryParamsViewModel()
            : base()
        {
            // -1 means no row is selected, which keeps Delete from removing anything.
            SelectedIndex = -1;
            QueryParameters = new ReactiveCollection<QueryParams>();
            QueryParameters.Add(new QueryParams());

            DeleteCommand = new ReactiveAsyncCommand();
            DeleteCommand.Subscribe(_ =>
            {
                // The last remaining row is never removed, so the list never becomes empty.
                if(QueryParameters.Count > 1 && SelectedIndex >= 0)
                {
                    QueryParameters.RemoveAt(SelectedIndex);
                }
            });

            AddCommand = new ReactiveAsyncCommand();
            AddCommand.Subscribe(_ =>
                {
                    QueryParameters.Add(new QueryParams());
                }
            );
        }

        /// <summary>
        /// Joins named rows as "name=value" separated by CRLF; rows whose name is blank are
        /// skipped, e.g. rows (a,1), ("",2) give "a=1". An encoded row's value is decoded once,
        /// since the name=value parameters are encoded when they are sent.
        /// </summary>
        public string AsKeyValueString()
        {
            var pts =
                from q in QueryParameters
                where !string.IsNullOrWhiteSpace(q.Name)
                select string.Format("{0}={1}", q.Name, q.IsEncoded ? System.Net.WebUtility.UrlDecode(q.Value) : q.Value);

            return string.Join("\r\n", pts.ToArray());
        }
    }
}
