/*
 * Builds the fixed parts of a MigraDoc report: a cover section, a numbered content section, and
 * headed paragraphs appended to whichever section is currently last. The report generators call
 * Styles.DefineStyles and then DefineContentSection when they create a document, so later
 * DefineParagraphs calls land in that content section. Sections appear in the order they are
 * added, so DefineCover would have to run before DefineContentSection to come first.
 * DefineParagraphs takes its style name from the HeadingTypes member name, so styles must exist
 * under those names.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using System.IO;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;

namespace BraviNo.Rest.Entities.Reporting
{
    internal static class Cover
    {
        /// <summary>
        /// Adds the cover as its own section: an empty paragraph with 3 cm space after it pushes
        /// the content down, then a 10 cm wide logo, then a date line.
        /// </summary>
        public static void DefineCover(Document document)
        {
            var section = document.AddSection();
            var paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = "3cm";

            // Calls Utils.createDir for the template folder under the executable's directory
            // before the logo path is built from AppConstants.reportLogo.
            Utils.createDir(Path.Combine(Utils.exePath, AppConstants.templateSubPath));
            string imgPath = Path.Combine(Utils.exePath, AppConstants.reportLogo);

            // When the configured logo file is absent, rest.png beside the executable is shown
            // instead, followed by a dark red 16-point line placed 8 cm below the image and 3 cm
            // above the date.
            if (!File.Exists(imgPath))
            {
                imgPath = Path.Combine(Utils.exePath, "rest.png");
                var image = section.AddImage(ImageSource.FromFile(imgPath));
                image.Width = "10cm";
                var flyingTitle = section.AddParagraph("http://www.bravino.example");
                flyingTitle.Format.Font.Size = 16;
                flyingTitle.Format.Font.Color = Colors.DarkRed;
                flyingTitle.Format.SpaceBefore = "8cm";
                flyingTitle.Format.SpaceAfter = "3cm";
            }
            else
            {
                var img = section.AddImage(ImageSource.FromFile(imgPath));
                img.Width = "10cm";
            }

            // MigraDoc fills the date field when the document is rendered, so the cover shows the
            // render date rather than the date the object model was built.
            section.AddParagraph("Date Created: ").AddDateField();
        }
    }

    internal static class PageSetup
    {
        /// <summary>
        /// Creates the section that holds report content; both generators call this in their
        /// constructors, which gives DefineParagraphs and the table code a LastSection to append
        /// to.
        /// </summary>
        internal static Section DefineContentSection(Document document)
        {
            var section = document.AddSection();
            // With odd and even footers switched on, the Primary footer serves odd pages and
            // EvenPage serves even pages, so both are filled below.
            section.PageSetup.OddAndEvenPagesHeaderFooter = true;
            // Page numbering restarts at 1 in this section even when a cover section comes before
            // it.
            section.PageSetup.StartingNumber = 1;
            var paragraph = new Paragraph();
            paragraph.AddTab();
            paragraph.AddPageField();
            section.Footers.Primary.Add(paragraph);
            // The even-page footer gets a clone so it does not share the paragraph object already
            // added to the primary footer.
            section.Footers.EvenPage.Add(paragraph.Clone());

            return section;
        }
    }

    internal class Paragraphs
    {
        /// <summary>
        /// Non-Normal headings use the style named after the enum member, so HeadingTypes.Heading3
        /// gives style "Heading3", and they get a bookmark named by the title. The method returns
        /// the last paragraph it added: the justified body paragraph when text has non-whitespace
        /// content, otherwise the heading itself.
        /// </summary>
        public static Paragraph DefineParagraphs(Document document, string title, HeadingTypes head, string text = "")
        {
            Paragraph paragraph;
            if (head == HeadingTypes.Normal)
            {
                paragraph = document.LastSection.AddParagraph(title);
            }
            else
            {
                paragraph = document.LastSection.AddParagraph(title, System.Enum.GetName(typeof(HeadingTypes), head));
                paragraph.AddBookmark(title);
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                paragraph = document.LastSection.AddParagraph();
                paragraph.Format.Alignment = ParagraphAlignment.Justify;
                paragraph.AddText(text);
            }

            return paragraph;
        }

        private static class FillerText
        {
            public static string MediumText = "FOO";

            public static string Text = "FOO";

        }

        /// <summary>
        /// Adds a Heading2 and four Heading3 subsections, each followed by filler text aligned
        /// left, right, centred and justified.
        /// </summary>
        private static void DemonstrateAlignment(Document document)
        {
            var paragraph = document.LastSection.AddParagraph("Alignment", "Heading2");

            paragraph = document.LastSection.AddParagraph("Left Aligned", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Left;
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("Right Aligned", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Right;
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("Centered", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("Justified", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            paragraph.AddText(FillerText.MediumText);
        }

        /// <summary>
        /// The last case pairs a 1.5 cm left indent with a -1.5 cm first-line indent, so the first
        /// line starts at the margin and the following lines hang 1.5 cm in.
        /// </summary>
        private static void DemonstrateIndent(Document document)
        {
            var paragraph = document.LastSection.AddParagraph("Indent", "Heading2");

            paragraph = document.LastSection.AddParagraph("Left Indent", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.LeftIndent = "2cm";
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("Right Indent", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.RightIndent = "1in";
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("First Line Indent", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.FirstLineIndent = "12mm";
            paragraph.AddText(FillerText.Text);

            paragraph = document.LastSection.AddParagraph("First Line Negative Indent", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.LeftIndent = "1.5cm";
            paragraph.Format.FirstLineIndent = "-1.5cm";
            paragraph.AddText(FillerText.Text);
        }

        private static void DemonstrateFormattedText(Document document)
        {
            var paragraph = document.LastSection.AddParagraph("Formatted Text", "Heading2");
            paragraph = document.LastSection.AddParagraph();
            paragraph.AddText("Text can be formatted ");
            paragraph.AddFormattedText("bold", TextFormat.Bold);
            paragraph.AddText(", ");
            paragraph.AddFormattedText("italic", TextFormat.Italic);
            paragraph.AddText(", or ");
            paragraph.AddFormattedText("bold & italic", TextFormat.Bold | TextFormat.Italic);
            paragraph.AddText(".");
            paragraph.AddLineBreak();
            paragraph.AddText("You can set the ");
            paragraph.AddFormattedText("size ").Size = 15;
            paragraph.AddText("the ");
            paragraph.AddFormattedText("color ").Color = Colors.Firebrick;
            paragraph.AddText("the ");
            paragraph.AddFormattedText("font", new Font("Verdana"));
            paragraph.AddText(".");
            paragraph.AddLineBreak();
            paragraph.AddText("You can set the ");
            paragraph.AddFormattedText("subscript").Subscript = true;
            paragraph.AddText(" or ");
            paragraph.AddFormattedText("superscript").Superscript = true;
            paragraph.AddText(".");
        }

        /// <summary>
        /// Starts a new page, then shows a 2.5-point navy border 3 points from the text, a light
        /// coral shaded paragraph, and a paragraph in the TextBox style, which must be defined
        /// among the document's styles.
        /// </summary>
        private static void DemonstrateBordersAndShading(Document document)
        {
            document.LastSection.AddPageBreak();

            var paragraph = document.LastSection.AddParagraph("Borders and Shading", "Heading2");

            paragraph = document.LastSection.AddParagraph("Border around Paragraph", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Borders.Width = 2.5;

            paragraph.Format.Borders.Color = Colors.Navy;
            paragraph.Format.Borders.Distance = 3;
            paragraph.AddText(FillerText.MediumText);

            document.LastSection.AddParagraph("Shading", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Format.Shading.Color = Colors.LightCoral;
            paragraph.AddText(FillerText.Text);

            document.LastSection.AddParagraph("Borders & Shading", "Heading3");
            paragraph = document.LastSection.AddParagraph();
            paragraph.Style = "TextBox";
            paragraph.AddText(FillerText.MediumText);
        }
    }
}
