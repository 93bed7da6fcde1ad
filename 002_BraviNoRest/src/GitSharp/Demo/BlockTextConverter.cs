/*
 * WPF value converters turn a diff Section into the text for the left pane (A) or the right pane
 * (B). Each pads its side with blank lines so that both panes show the same number of lines. Each
 * converter strips a trailing line break from its side's text and then appends as many newlines as
 * that side is shorter than the other. A value that is not a Section yields 0, and converting back
 * is not supported.
 */
using System;
using System.Windows.Data;
using static GitSharp.Diff;

namespace GitSharp.Demo
{
    /// <summary>
    ///     Convert left-pane of structured diff block text
    /// </summary>
    public class BlockTextConverterA : IValueConverter
    {
        #region IValueConverter Members

        #region Convert

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Section section = value as Section;

            // Returns the integer 0 rather than a string when the bound value is not a Section.
            if (section == null)
                return 0;

            var lenA = section.EndA - section.BeginA;
            var lenB = section.EndB - section.BeginB;
            var padding = Math.Max(lenA, lenB) - lenA;

            // Removing the trailing line break keeps the appended newlines from adding an extra
            // blank line.
            var blockText = new System.Text.StringBuilder(
                System.Text.RegularExpressions.Regex.Replace(section.TextA, @"\r?\n$", ""));

            // An empty text already counts as one line, so one fewer newline is needed. With lenA
            // 0 and lenB 2, the padding drops from 2 to 1, and the single newline shows two lines.
            if (lenA == 0)
                padding--;

            for (var i = 0; i < padding; i++) blockText.AppendLine();

            return blockText.ToString();
        }

        #endregion

        #region ConvertBack

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws because the conversion is one-way; only Convert is used for display.
            throw new NotImplementedException();
        }

        #endregion

        #endregion
    }

    /// <summary>
    ///     Convert right-pane of structured diff block text
    /// </summary>
    public class BlockTextConverterB : IValueConverter
    {
        #region IValueConverter Members

        #region Convert

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Section section = value as Section;

            if (section == null)
                return 0;

            var lenA = section.EndA - section.BeginA;
            var lenB = section.EndB - section.BeginB;
            // This mirrors BlockTextConverterA with the sides swapped, padding B up to A's line
            // count.
            var padding = Math.Max(lenA, lenB) - lenB;

            System.Text.StringBuilder blockText = new System.Text.StringBuilder(
                System.Text.RegularExpressions.Regex.Replace(section.TextB, @"\r?\n$", ""));

            // As on the A side, an empty block needs one newline fewer to reach the same displayed
            // height.
            if (lenB == 0)
                padding--;

            for (var i = 0; i < padding; i++)
                blockText.AppendLine();

            return blockText.ToString();
        }

        #endregion

        #region ConvertBack

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #endregion
    }
}
