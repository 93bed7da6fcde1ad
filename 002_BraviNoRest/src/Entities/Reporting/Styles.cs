/*
 * Configures a MigraDoc document's fonts and named styles for the test reports. The font resolver
 * is installed first, then Normal, the three heading levels, header and footer tab stops, and two
 * derived styles, TextBox and TOC, which inherit from Normal.
 */
using MigraDocCore.DocumentObjectModel;

namespace BraviNo.Rest.Entities.Reporting
{
    public static class Styles
    {
        public static void DefineStyles(Document document)
        {
            ReportFontResolver.install();
            document.Styles["Normal"].Font.Name = "Segoe UI";

            var style = document.Styles["Heading1"];
            style.Font.Name = "Tahoma";
            style.Font.Size = 14;
            style.Font.Bold = true;
            style.Font.Color = Colors.DarkBlue;
            // Each Heading1 paragraph starts a new page; Heading2 explicitly turns this off.
            style.ParagraphFormat.PageBreakBefore = true;
            style.ParagraphFormat.SpaceAfter = 6;

            style = document.Styles["Heading2"];
            style.Font.Size = 12;
            style.Font.Bold = true;
            style.ParagraphFormat.PageBreakBefore = false;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 6;

            style = document.Styles["Heading3"];
            style.Font.Size = 10;
            style.Font.Bold = true;
            style.Font.Italic = true;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 3;

            // The right-aligned tab at 16 cm puts header text after a tab at the right edge of the
            // content. The footer's centred tab at 8 cm centres its text.
            document.Styles["Header"].ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);
            document.Styles["Footer"].ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);
            
            // Create a new style called TextBox based on style Normal
            style = document.Styles.AddStyle("TextBox", "Normal");
            // TextBox renders as a justified, bordered paragraph with a sky-blue fill. The border
            // sits 3pt away from the text.
            style.ParagraphFormat.Alignment = ParagraphAlignment.Justify;
            style.ParagraphFormat.Borders.Width = 2.5;
            style.ParagraphFormat.Borders.Distance = "3pt";
            style.ParagraphFormat.Shading.Color = Colors.SkyBlue;

            // Table of contents
            style = document.Styles.AddStyle("TOC", "Normal");
            // In the TOC style, a right tab with a dot leader fills the gap between an entry and
            // its tab-aligned text with dots.
            style.ParagraphFormat.AddTabStop("16cm", TabAlignment.Right, TabLeader.Dots);
            style.ParagraphFormat.Font.Color = Colors.Blue;
        }
    }
}
