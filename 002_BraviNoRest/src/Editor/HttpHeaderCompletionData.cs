/*
 * Adapts a completion keyword to AvalonEdit's ICompletionData. It picks an icon path from the key
 * type and shows both through a MethodInfoAutoComplete control used as the list item's Content.
 * When the user accepts an entry, the view model's text replaces the typed segment.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Windows.Media;
using BraviNo.Rest.CustomUI;

namespace BraviNo.Rest.Editor
{
    public class HttpHeaderCompletionData : ICompletionData
    {
        private string _desc;
        private MethodInfoAutoComplete _content;

        public HttpHeaderCompletionData(string text, string desc, CompletionKeyType type)
        {
            var image = "";
            // Method and Property each get their own icon. Every other CompletionKeyType falls
            // back to the HTTP header icon.
            if (type == CompletionKeyType.Method) {
                image = "..\\Resources\\vs_stop_purple.png";
            }
            else if (type == CompletionKeyType.Property)
            {
                image = "..\\Resources\\vs_properties.png";
            }
            else
            {
                image = "..\\Resources\\vs_httpHead.png";
            }
            
            _desc = desc;
            _content = new MethodInfoAutoComplete(
                new MethodInfoAutoCompleteViewModel() { Image = image, Text = text });
        }

        /// <summary>
        /// The Image property returns null; the icon is shown through the path held by the Content
        /// control's view model instead.
        /// </summary>
        public ImageSource                  Image { get { return null; } }
        public string                       Text { get { return _content.ViewModel.Text; } }
        public object                       Content { get { return _content; } }
        public object                       Description { get { return _desc; } }
        /// <summary>
        /// Every entry has the same priority, 0, so no entry ranks above another.
        /// </summary>
        public double                       Priority { get { return 0; } }
        
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            // Replaces the whole completion segment, which includes the characters already typed,
            // with the full keyword text.
            textArea.Document.Replace(completionSegment, _content.ViewModel.Text);
        }
    }
}
