/*
 * Produces a PDF report covering a list of functional test results. The constructor creates a
 * styled MigraDoc document. CreateReport then appends a summary table and one section per test;
 * each section's details come from a FunctionalTestReportGenerator that writes into the same
 * document. CreateReportFile renders whatever the document holds at that moment to a file under
 * the reports folder, so CreateReport has to run first for the output to contain results.
 */
using System;
using System.IO;
using System.Diagnostics;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.ViewModels;
using System.Collections.Generic;
using BraviNo.Rest.Constants;

namespace BraviNo.Rest.Entities.Reporting
{
    partial class AllTestsReportGenerator
    {
        public List<FunctionalTestViewModel> FunctionalTestModels { get; private set; }
        public Document ReportDocument { get; private set; }

        public AllTestsReportGenerator(List<FunctionalTestViewModel> f)
        {
            FunctionalTestModels = f;
            this.ReportDocument = SetupDocument();
         }

        public static Document SetupDocument()
        {
            var document = new Document();
            // The title carries the local time at which the document was set up, not the time it
            // is rendered.
            document.Info.Title = "Test Run Report: " + DateTime.Now.ToString();
            document.Info.Subject = "Test Report for all test cases. ";
            document.Info.Author = "Sample Test Tool (http://www.sampletool.example)";

            // Styles are defined before the content section is added, so paragraphs added later
            // can refer to them by name.
            Styles.DefineStyles(document);
            
            PageSetup.DefineContentSection(document);
            
            return document;
        }


        public string CreateReportFile()
        {
            var pdfRenderer = new PdfDocumentRenderer(true);
            pdfRenderer.Document = this.ReportDocument;

            pdfRenderer.RenderDocument();

            var fname = GetRandomReportFileName("AllTests", ".pdf");
            var fullpath = Path.Combine(Utils.exePath, AppConstants.reportsSubPath, fname);
            // The file is saved at the executable path, then the reports subfolder, then a
            // generated "AllTests" .pdf name.
            pdfRenderer.PdfDocument.Save(fullpath);

            return OpenReport(fullpath);
        }

        public void CreateReport()
        {
            // Heading1 has a page break before it, so the summary and the "Individual Tests"
            // heading each start on a new page.
            CreateTestSummaryTable();
            Paragraphs.DefineParagraphs(this.ReportDocument, "Individual Tests", HeadingTypes.Heading1);

            foreach (var x in FunctionalTestModels)
            {
                Paragraphs.DefineParagraphs(this.ReportDocument, $"{x.TestFileViewModel.TestFile.FileName} (Status:{x.TestStatusMessage})", 
                    HeadingTypes.Heading2,
                    $"This section contains the test result of {x.TestFileViewModel.TestFile.FileName}" + 
                        $". Test took {x.HttpTestViewModel.HttpResponseViewModel.Elapsed} msec");

                var rg = new FunctionalTestReportGenerator(x);
                // The per-test generator is pointed at this shared document, so its validation
                // results and then its diffs are appended directly after the heading above.
                rg.ReportDocument = this.ReportDocument;

                rg.ProcessValidationResults();
                rg.ProcessDiffs();
            }
        }

        void CreateTestSummaryTable()
        {
            Paragraphs.DefineParagraphs(this.ReportDocument, "Test Run Summary", HeadingTypes.Heading1);

            var setup = new TableSetup();
            setup.AddColumn("Test Case", 5);
            // Widths are in centimetres: 5 cm for the test name and 11 cm for the status.
            setup.AddColumn("Status", 11);

            foreach (var x in FunctionalTestModels)
            {
                // Each row has exactly two values, matching the two columns; AddRow throws on any
                // other count.
                setup.AddRow(new List<string> { x.TestFileViewModel.TestFile.FileName, x.TestStatusMessage });
            }

            Tables.DefineTable(this.ReportDocument, "Test Summary Table", HeadingTypes.Heading2, setup, true);
        }

        static void DefineTableOfContents(Document document)
        {
        }
    }
}
