using System.Windows;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;

namespace BraviNo.Rest.CustomUI
{
    /// <summary>
    /// The completion list shown while typing headers and scripts.
    /// </summary>
    public class AutoCompleteBox : CompletionWindow
    {
        public AutoCompleteBox(TextArea textArea)
            : base(textArea)
        {
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// Places the list under the caret, so it follows the text being typed.
        /// </summary>
        public void MoveListBox()
        {
            var caret = TextArea.Caret.CalculateCaretRectangle();
            var origin = TextArea.TextView.PointToScreen(new Point(caret.Left, caret.Bottom) - TextArea.TextView.ScrollOffset);
            Left = origin.X;
            Top = origin.Y;
        }
    }
}
