/*
 * Builds fold regions for an AvalonEdit document by pairing configurable opening and closing
 * characters, by default curly braces. It scans the text once, keeping a stack of unmatched
 * opening offsets, and emits a folding only for pairs whose span contains a line break.
 */
using System;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace BraviNo.Rest.Editor
{
    public class BraceFoldingStrategy : AbstractFoldingStrategy
    {
        public char OpeningBrace { get; set; }
        public char ClosingBrace { get; set; }

        public BraceFoldingStrategy()
        {
            this.OpeningBrace = '{';
            this.ClosingBrace = '}';
        }

        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            // -1 tells AvalonEdit that no parse error was found; this scan never reports one.
            firstErrorOffset = -1;
            return CreateNewFoldings((ITextSource)document);
        }
        
        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            var newFoldings = new List<NewFolding>();

            var startOffsets = new Stack<int>();
            int lastNewLineOffset = 0;
            char openingBrace = this.OpeningBrace;
            char closingBrace = this.ClosingBrace;

            // An unmatched closing character is ignored because the stack is empty. Openings still
            // on the stack when the scan ends produce no folding.
            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);

                if (c == openingBrace)
                {
                    startOffsets.Push(i);
                }
                else if (c == closingBrace && startOffsets.Count > 0)
                {
                    int startOffset = startOffsets.Pop();

                    // A fold is created only if a newline came after the opening brace. For "{a}",
                    // lastNewLineOffset stays 0 and nothing is added. For "{\n}", the '\n' at 1
                    // sets lastNewLineOffset to 2, and the '}' at 2 pops 0, so 0 < 2 adds the
                    // folding (0, 3).
                    if (startOffset < lastNewLineOffset) {
                        newFoldings.Add(new NewFolding(startOffset, i + 1));
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    lastNewLineOffset = i + 1;
                }
            }

            // Inner pairs close before outer ones, so they are added first; sorting by start
            // offset puts the outer fold back in front.
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return newFoldings;
        }
    }

}
