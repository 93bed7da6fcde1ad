/*
 * Holds the entry's Text and Image path and raises change notifications so that bound controls
 * refresh.
 */
using ReactiveUI;

namespace BraviNo.Rest.CustomUI
{
    public class MethodInfoAutoCompleteViewModel : ReactiveObject
    {
        private string _Text;
        private string _Image;

        /// <summary>
        /// RaiseAndSetIfChanged stores the value and notifies only when it differs from the current
        /// one.
        /// </summary>
        public string Text { get { return _Text; } set { this.RaiseAndSetIfChanged(x => x.Text, ref _Text, value); } }
        public string Image { get { return _Image; } set { this.RaiseAndSetIfChanged(x => x.Image, ref _Image, value); } }
    }
}
