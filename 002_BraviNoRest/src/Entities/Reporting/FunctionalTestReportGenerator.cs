/*
 * Turns the results of one functional test into a PDF report. The constructor builds a MigraDoc
 * document with styles and a numbered content section. PrepareReport then appends a summary
 * heading, a custom validation table and an actual versus expected diff table. CreateReportFile
 * renders, saves and opens the PDF. The calls must run in that order, because the content methods
 * append to the document's last section and rendering uses whatever the document holds at that
 * moment.
 */
using static GitSharp.Diff;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Entities.TestCase;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Entities.Reporting
{
    class FunctionalTestReportGenerator
    {
        public Document ReportDocument { get; set; }

        public FunctionalTestViewModel FuncTestModel { get; private set; }

        private string _testCase;

        /// <summary>
        /// Widths of the two table columns passed to TableSetup; col2Width also scales the line
        /// length used by TryFitToRow.
        /// </summary>
        int col1Width = 3;
        int col2Width = 13;

        public FunctionalTestReportGenerator(FunctionalTestViewModel testModel)
        {
            // A test from the start screen has no file and goes by its AppliesTo.
            _testCase = testModel.HasTestFile ? testModel.TestFileViewModel.TestFile.FileName : testModel.AppliesTo;
            FuncTestModel = testModel;

            var document = new Document();
            document.Info.Title = "Test Run Report: " + DateTime.Now.ToString();
            document.Info.Subject = "Test Report for " + _testCase;
            document.Info.Author = "BraviNo.Rest (http://www.bravino.example)";
            Styles.DefineStyles(document);
            PageSetup.DefineContentSection(document);
            ReportDocument = document;
        }

        /// <summary>
        /// Renders the current document and saves it in the reports folder beside the executable,
        /// under a random name derived from the test case name. It returns whatever OpenReport
        /// returns for that path.
        /// </summary>
        public string CreateReportFile()
        {
            var pdfRenderer = new PdfDocumentRenderer(true)
            {
                Document = ReportDocument
            };

            pdfRenderer.RenderDocument();

            var fName = AllTestsReportGenerator.GetRandomReportFileName(Path.GetFileNameWithoutExtension(_testCase), ".pdf");
            var fPath = Path.Combine(Utils.exePath, AppConstants.reportsSubPath, fName);
            pdfRenderer.PdfDocument.Save(fPath);
            return AllTestsReportGenerator.OpenReport(fPath);
        }

        public void PrepareReport()
        {
            // The body line is the model's short summary followed by the elapsed time of the HTTP
            // response, for example ". Test took 120 msec".
            Paragraphs.DefineParagraphs(ReportDocument, _testCase + " Test Report", HeadingTypes.Heading1, 
                FuncTestModel.TestResultShortSummary + string.Format(". Test took {0} msec", FuncTestModel.HttpTestViewModel.HttpResponseViewModel.Elapsed));

            ProcessValidationResults();

            ProcessDiffs();
        }

        public void ProcessDiffs()
        {
            // A null ResponseDiff yields only a paragraph; an empty but non-null one yields a
            // table with no rows and all three counts at 0.
            if (FuncTestModel.ResponseDiff != null)
            {
                int numConflicts = 0, numUnchanged = 0, numDiffs = 0;
                foreach (var d in FuncTestModel.ResponseDiff)
                {
                    // Any status other than Conflict or Difference is counted as unchanged.
                    if (d.Status == SectionStatus.Conflict)
                        numConflicts++;
                    else if (d.Status == SectionStatus.Difference)
                        numDiffs++;
                    else
                        numUnchanged++;
                }

                // Only changed or conflicting sections are listed. The diff is built from the actual
                // response (TextA) against the expected one (TextB).
                var diffQuery =
                    from d in FuncTestModel.ResponseDiff
                    where d.Status != SectionStatus.Unchanged
                    select new { Status = d.Status.ToString(), Expected = d.TextB, Actual = d.TextA };

                var tableSetup = new TableSetup();
                tableSetup.AddColumn("", col1Width);
                tableSetup.AddColumn("", col2Width);
                // Each changed section takes five rows: status, the actual and expected text
                // wrapped to the column, both lengths, and a blank spacer row.
                foreach (var q in diffQuery)
                {
                    tableSetup.AddRow(new List<string> { "Status", q.Status });
                    tableSetup.AddRow(new List<string> { "Actual Text", TryFitToRow(q.Actual, col2Width) });
                    tableSetup.AddRow(new List<string> { "Expected Text", TryFitToRow(q.Expected, col2Width) });
                    tableSetup.AddRow(new List<string> { "Length Diff", string.Format("Actual Text = {0} chars, Expected Text = {1} chars", q.Actual.Length, q.Expected.Length) });
                    tableSetup.AddRow(new List<string> { "", "" });
                }
                var table = Tables.DefineTable(ReportDocument, "Actual vs Expected Response", HeadingTypes.Heading3, tableSetup, true,
                    string.Format("There are {0} differences, {1} conflicts and {2} unchanged lines", numDiffs, numConflicts, numUnchanged));

                table.Columns[0].Shading.Color = Colors.LightGray;
            }
            else
            {
                Paragraphs.DefineParagraphs(ReportDocument, "Actual vs Expected Response", HeadingTypes.Heading3,
                    "There are no differences between the actual and expected responses");
            }
        }

        /// <summary>
        /// Breaks text longer than 74 * col2Width / 13 characters (74 when col2Width is 13) by
        /// inserting "\n"; shorter text is returned unchanged. The counter starts at 1, so the
        /// first line takes 73 characters. After each break, i is reset to 1 and then incremented,
        /// so later lines take 72. For example, 200 characters become lines of 73, 72 and 55. No
        /// break follows the final character, because a break needs queue.Count &gt; 0.
        /// </summary>
        static string TryFitToRow(string text, int col2Width)
        {
            int overallMax = 74 * col2Width / 13;
            if (text.Length <= overallMax)
                return text;

            var sb = new StringBuilder();
            var queue = new Queue<char>(text.ToCharArray());

            for (int i = 1; i < overallMax; i++)
            {
                if (queue.Count <= 0)
                    break;

                sb.Append(queue.Dequeue());
                if ((i + 1) == overallMax && queue.Count > 0)
                {
                    sb.Append("\n");
                    i = 1;
                }
            }

            return sb.ToString();
        }

        public void ProcessValidationResults()
        {
            var document = ReportDocument;
            // A null validation result or an empty rule list produces a one-line paragraph instead
            // of a table.
            if (FuncTestModel.ValidationResult != null && FuncTestModel.ValidationResult.ValidationRules.Count > 0)
            {
                var tableSetup = new TableSetup();
                tableSetup.AddColumn("", col1Width);
                tableSetup.AddColumn("", col2Width);
                int numPass = 0;
                foreach (TestValidation vRule in FuncTestModel.ValidationResult.ValidationRules)
                {
                    // An empty or whitespace Status counts as a pass and is shown as "Pass". Every
                    // other value except "Pass" is a failure, and the failed count is the rule
                    // count minus the passes.
                    if (string.IsNullOrWhiteSpace(vRule.Status) || vRule.Status == "Pass")
                        numPass++;
                    tableSetup.AddRow(new List<string> { "Status", string.IsNullOrWhiteSpace(vRule.Status) ? "Pass" : TryFitToRow(vRule.Status, col2Width) });
                    tableSetup.AddRow(new List<string> { "Match Type", vRule.MatchType.ToString() });
                    tableSetup.AddRow(new List<string> { "Match With", vRule.MatchWith });
                    tableSetup.AddRow(new List<string> { "Node Path", vRule.NodePath });
                    tableSetup.AddRow(new List<string> { "", "" });
                }

                var table = Tables.DefineTable(document, "Custom Validation Results", HeadingTypes.Heading3, tableSetup, true,
                                    string.Format("Number of Passed validations :{0}, Failed validations: {1}", 
                    numPass, this.FuncTestModel.ValidationResult.ValidationRules.Count - numPass));
                table.Columns[0].Shading.Color = Colors.LightGray;
            }
            else
            {
                Paragraphs.DefineParagraphs(document, "Custom Validation Results", HeadingTypes.Heading3, "There are no custom validations defined for this test");
            }
        }
    }
}
