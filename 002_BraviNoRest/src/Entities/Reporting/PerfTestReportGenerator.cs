/*
 * Builds a PDF report for a performance test from prepared string tables and OxyPlot charts. The
 * constructor stores its inputs and sets up a styled document with a numbered content section.
 * PrepareReport then appends a title, the summary table, the charts, the test parameters and the
 * HTTP request tables. Each chart is exported to its own temporary PDF, and only an empty
 * TextFrame of matching proportions goes into the layout. After MigraDoc renders the pages,
 * DrawCharts finds where each frame landed and draws the chart PDF there, so CreateReportFile must
 * follow PrepareReport while the chart files still exist.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using OxyPlot;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;

namespace BraviNo.Rest.Entities.Reporting
{
    public class PerfTestReportGenerator
    {
        /// <summary>
        /// The export size given to PdfExporter for every plot; the ratio of height to width also
        /// sets each chart frame's height.
        /// </summary>
        private double _height;
        Dictionary<string, string> _httpModel;
        private List<Tuple<string, PlotModel>> _plots;
        /// <summary>
        /// The page region kept for each chart, with the chart's PDF file.
        /// </summary>
        private Dictionary<TextFrame, string> _chartRegions = new Dictionary<TextFrame, string>();

        private string _testCase;
        private Dictionary<string, string> _testStat;
        private Dictionary<string, string> _testStrategy;
        private double _width;
        private int col1Width = 8;
        private int col2Width = 8;

        public PerfTestReportGenerator(string testCase, Dictionary<string, string> testStat, Dictionary<string, string> testStrategy,
            double width, double height, Dictionary<string, string> httpModel, List<Tuple<string, PlotModel>> plots)
        {
            // TempFiles collects the chart PDF paths written by ProcessPlots; nothing in this
            // class deletes them.
            TempFiles = new List<string>();
            _testCase = testCase;
            _testStat = testStat;
            _testStrategy = testStrategy;
            _width = width;
            _height = height;
            _httpModel = httpModel;
            _plots = plots;

            SetupReportDocument();
        }

        public List<string> TempFiles { get; set; }
        private Document ReportDocument { get; set; }

        public string CreateReportFile()
        {
            var pdfRenderer = new PdfDocumentRenderer(true)
            {
                Document = ReportDocument
            };

            pdfRenderer.RenderDocument();
            // Charts are drawn after RenderDocument, which produces the pages and their layout
            // info, and before Save, so they end up in the saved file.
            DrawCharts(pdfRenderer);

            var fName = AllTestsReportGenerator.GetRandomReportFileName("Perf_" + Path.GetFileNameWithoutExtension(_testCase), ".pdf");
            var fPath = Path.Combine(Utils.exePath, AppConstants.reportsSubPath, fName);
            pdfRenderer.PdfDocument.Save(fPath);

            return AllTestsReportGenerator.OpenReport(fPath);
        }

        /// <summary>
        /// Draws each chart's PDF into the region the layout kept for it.
        /// </summary>
        private void DrawCharts(PdfDocumentRenderer pdfRenderer)
        {
            // Render info is requested by 1-based page number, while PdfDocument.Pages is indexed
            // from 0, hence page - 1 below.
            for (var page = 1; page <= pdfRenderer.PdfDocument.PageCount; page++)
            {
                foreach (var info in pdfRenderer.DocumentRenderer.GetRenderInfoFromPage(page))
                {
                    string file;
                    // Only frames recorded in _chartRegions are drawn; any other text frames in
                    // the render info are passed over.
                    if (info.DocumentObject is TextFrame frame && _chartRegions.TryGetValue(frame, out file))
                    {
                        var area = info.LayoutInfo.ContentArea;
                        // Append mode draws on top of the content MigraDoc already put on the
                        // page, and the chart PDF is scaled to fill the frame's content area.
                        using (var gfx = XGraphics.FromPdfPage(pdfRenderer.PdfDocument.Pages[page - 1], XGraphicsPdfPageOptions.Append))
                        using (var chart = XPdfForm.FromFile(file))
                        {
                            gfx.DrawImage(chart, area.X, area.Y, area.Width, area.Height);
                        }
                    }
                }
            }
        }

        public void PrepareReport()
        {
            Paragraphs.DefineParagraphs(ReportDocument, _testCase + " Perf Test Report", HeadingTypes.Heading1, "");

            ProcessTestSummary("Test Summary", _testStat);
            ProcessPlots();
            ReportDocument.LastSection.AddParagraph();
            ProcessTestParameters();
            ProcessHTTPParameters();
        }

        /// <summary>
        /// Builds a two-column TableSetup with one row per dictionary entry, key first, in the
        /// dictionary's enumeration order.
        /// </summary>
        private TableSetup GetTableSetup(Dictionary<string, string> rows)
        {
            var tableSetup = new TableSetup();
            tableSetup.AddColumn("", col1Width);
            tableSetup.AddColumn("", col2Width);
            foreach (var item in rows)
            {
                tableSetup.AddRow(new List<string> { item.Key, item.Value });
            }
            return tableSetup;
        }

        private void ProcessHTTPParameters()
        {
            var httpModel = _httpModel;
            var tableSetup = GetTableSetup(httpModel);
            // The whole HTTP model is listed, including the raw Headers entry when present; those
            // headers are then shown again, parsed, in a table of their own.
            var tableHttp = Tables.DefineTable(ReportDocument, "HTTP Request Parameters", HeadingTypes.Heading2, tableSetup, true, "");
            tableHttp.Columns[0].Shading.Color = Colors.LightGray;

            /* Show the headers if present */
            if (_httpModel.ContainsKey("Headers"))
            {
                var headers = HttpHeaderParser.parse(_httpModel["Headers"]);
                tableSetup = GetTableSetup(headers);
                var tableHeaders = Tables.DefineTable(ReportDocument, "HTTP Headers", HeadingTypes.Heading3, tableSetup, true, "");
                tableHeaders.Columns[0].Shading.Color = Colors.LightGray;
            }
        }
        private void ProcessPlots()
        {
            Paragraphs.DefineParagraphs(ReportDocument, "Charts", HeadingTypes.Heading2, "");
            // Figure numbers start at 1 and follow the order of _plots.
            var count = 1;
            foreach (var plot in _plots)
            {
                var plotModel = plot.Item2;
                var fileCaption = plot.Item1;
                // The plot is exported as PDF and drawn as a vector image into a region of the
                // page; the file must exist until rendering, which is why it is tracked in
                // TempFiles.
                var fImgName = AllTestsReportGenerator.GetRandomReportFileName("tempPlot", ".pdf");
                var fimgPath = Path.Combine(Utils.exePath, AppConstants.reportsSubPath, fImgName);

                using (var stream = File.Create(fimgPath))
                {
                    PdfExporter.Export(plotModel, stream, _width, _height);
                }

                // The fixed 15 cm width fits inside the 16 cm table width; the height keeps the
                // export's proportions.
                var chart = ReportDocument.LastSection.AddTextFrame();
                chart.Width = Unit.FromCentimeter(15);
                // For example, an export 800 wide and 400 high gives a frame 15 cm wide and 7.5 cm
                // high.
                chart.Height = Unit.FromCentimeter(15 * _height / _width);
                // DrawCharts matches this exact frame instance against the renderer's render info,
                // so the frame stored here must be the one left in the document.
                _chartRegions[chart] = fimgPath;
                var paragraph = ReportDocument.LastSection.AddParagraph();
                paragraph.AddFormattedText(string.Format("Figure {0}. {1}", count, fileCaption)).Italic = true;

                TempFiles.Add(fimgPath);
                count++;
            }
        }

        private void ProcessTestParameters()
        {
            var testStrategy = _testStrategy;
            var tableSetup = GetTableSetup(testStrategy);
            var table = Tables.DefineTable(ReportDocument, "Test Parameters", HeadingTypes.Heading2, tableSetup, true, "");
            table.Columns[0].Shading.Color = Colors.LightGray;
        }

        private void ProcessTestSummary(string sectionTitle, Dictionary<string, string> rows)
        {
            var tableSetup = GetTableSetup(rows);
            var table = Tables.DefineTable(ReportDocument, sectionTitle, HeadingTypes.Heading2, tableSetup, true, "");
            table.Columns[0].Shading.Color = Colors.LightGray;
        }

        /// <summary>
        /// DefineContentSection has to run here so that PrepareReport's appends have a last section
        /// to go into.
        /// </summary>
        private void SetupReportDocument()
        {
            ReportDocument = new Document();
            ReportDocument.Info.Title = "Test Run Report: " + DateTime.Now.ToString();
            ReportDocument.Info.Subject = "Test Report for " + _testCase;
            ReportDocument.Info.Author = "BraviNo.Rest (http://www.bravino.example)";

            Styles.DefineStyles(ReportDocument);
            PageSetup.DefineContentSection(ReportDocument);
        }
    }
}
