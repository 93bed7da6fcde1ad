// Stand-in for GitSharp's text diff, which no registry serves: the members the program calls, doing
// a real line diff (longest common subsequence of lines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GitSharp
{
    /// <summary>
    /// The sections of two texts, in order: runs of lines that are the same in both, and blocks that
    /// differ. A block holds the lines of A (BeginA to EndA) that stand where B has its own lines.
    /// </summary>
    public class Diff : IEnumerable<Section>
    {
        public enum SectionStatus
        {
            Unchanged,
            /// <summary>
            /// Lines only one of the texts has.
            /// </summary>
            Difference,
            /// <summary>
            /// Lines of one text replaced by other lines in the other.
            /// </summary>
            Conflict
        }

        readonly List<Section> sections = new List<Section>();

        public Diff(string a, string b)
        {
            var linesA = Lines(a);
            var linesB = Lines(b);
            // common[i, j]: length of the longest common run of lines of A from i and B from j.
            var common = new int[linesA.Length + 1, linesB.Length + 1];
            for (int i = linesA.Length - 1; i >= 0; i--)
                for (int j = linesB.Length - 1; j >= 0; j--)
                    common[i, j] = Same(linesA[i], linesB[j]) ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);

            int x = 0, y = 0, startA = 0, startB = 0;
            var unchanged = true;
            while (x < linesA.Length || y < linesB.Length)
            {
                var same = x < linesA.Length && y < linesB.Length && Same(linesA[x], linesB[y]);
                if (same != unchanged)
                {
                    Add(linesA, linesB, startA, x, startB, y, unchanged);
                    startA = x;
                    startB = y;
                    unchanged = same;
                }
                if (same) { x++; y++; }
                else if (y >= linesB.Length || (x < linesA.Length && common[x + 1, y] >= common[x, y + 1])) x++;
                else y++;
            }
            Add(linesA, linesB, startA, x, startB, y, unchanged);
        }

        static string[] Lines(string text)
        {
            return string.IsNullOrEmpty(text) ? new string[0] : Regex.Split(text, "(?<=\n)").Where(l => l.Length > 0).ToArray();
        }

        static bool Same(string a, string b)
        {
            return a.TrimEnd('\r', '\n') == b.TrimEnd('\r', '\n');
        }

        void Add(string[] a, string[] b, int beginA, int endA, int beginB, int endB, bool unchanged)
        {
            if (endA == beginA && endB == beginB)
            {
                return;
            }
            var status = unchanged ? SectionStatus.Unchanged
                : endA > beginA && endB > beginB ? SectionStatus.Conflict : SectionStatus.Difference;
            sections.Add(new Section(status, beginA, endA, beginB, endB,
                string.Concat(a.Skip(beginA).Take(endA - beginA)), string.Concat(b.Skip(beginB).Take(endB - beginB))));
        }

        public IEnumerable<Section> Sections => sections;

        public bool HasDifferences => sections.Any(s => s.Status != SectionStatus.Unchanged);

        public IEnumerator<Section> GetEnumerator() => sections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Section
    {
        internal Section(Diff.SectionStatus status, int beginA, int endA, int beginB, int endB, string textA, string textB)
        {
            Status = status;
            BeginA = beginA;
            EndA = endA;
            BeginB = beginB;
            EndB = endB;
            TextA = textA;
            TextB = textB;
        }

        public Diff.SectionStatus Status { get; }
        public int BeginA { get; }
        public int EndA { get; }
        public int BeginB { get; }
        public int EndB { get; }
        public string TextA { get; }
        public string TextB { get; }
    }
}
