/*
 * Builds bordered MigraDoc tables from a simple description. TableSetup collects column names with
 * widths and checks that each row matches the column count. Tables.DefineTable writes a heading
 * paragraph and an optional description, adds a shaded header row and one row per entry, and
 * appends the table to the document's last section.
 */
using System.Linq;
using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace BraviNo.Rest.Entities.Reporting
{
    internal class TableSetup
    {
        /// <summary>
        /// Each tuple holds a column caption and its width in centimetres.
        /// </summary>
        public List<System.Tuple<string, int>> ColumnNames { get; set; }
        public List<List<string>> RowValues { get; set; }
        
        public TableSetup()
        {
            ColumnNames = new List<System.Tuple<string, int>>();
            RowValues = new List<List<string>>();
        }

        public void AddColumn(string colName, int width)
        {
            ColumnNames.Add(System.Tuple.Create(colName, width));
        }

        public void AddRow(List<string> rowValue)
        {
            // Rows must have exactly as many values as there are columns when they are added, so
            // columns have to be defined before any rows.
            if (rowValue.Count != ColumnNames.Count)
            {
                throw new System.ArgumentException(" # of row items should match the number of columns");
            }
            
            RowValues.Add(rowValue);
        }
    }

    internal class Tables
    {
        public static Table DefineTable(Document document, string tabletitle, HeadingTypes head, TableSetup setup, bool mergeEmptyColumns = true, string tableDesc = "")
        {
            // The heading uses the enum member's name as the style name, so HeadingTypes.Heading2
            // applies the "Heading2" style.
            document.LastSection.AddParagraph(tabletitle, System.Enum.GetName(typeof(HeadingTypes), head));
            
            if (!string.IsNullOrWhiteSpace(tableDesc))
            {
                document.LastSection.AddParagraph()
                    .AddText(tableDesc);
            }

            var table = new Table();
            table.Borders.Width = 0.75;

            foreach (var col in setup.ColumnNames)
            {
                // The integer width becomes centimetres; for example, AddColumn("Status", 11)
                // gives an 11 cm column.
                table.AddColumn(Unit.FromCentimeter(col.Item2)).Format.Alignment = ParagraphAlignment.Left;
            }

            // Create the header of the table
            var row = table.AddRow();
            row.Shading.Color = Colors.PaleGoldenrod;

            int offset = 0;
            foreach (var col in setup.ColumnNames)
            {
                row.Cells[offset].AddParagraph(col.Item1);
                offset++;
            }

            foreach (var rVal in setup.RowValues)
            {
                var rowEntry = table.AddRow();

                var colOffset = 0;
                foreach (var cell in rVal)
                {
                    rowEntry.Cells[colOffset].AddParagraph(cell);
                    colOffset++;
                }

                if (mergeEmptyColumns)
                {
                    // The seed is true and the result stays true only while every value is blank
                    // or whitespace. In that case the first cell spans the row: with 2 columns,
                    // MergeRight = 1 covers the second cell, and the row is shaded to look like a
                    // separator.
                    if (rVal.Aggregate(true, (acc, item) => acc && string.IsNullOrWhiteSpace(item)))
                    {
                        rowEntry.Cells[0].MergeRight = rVal.Count - 1;
                        rowEntry.Shading.Color = Colors.WhiteSmoke;
                    }
                }
            }

            // The table goes into the last section, after the heading and description paragraphs
            // added above.
            document.LastSection.Add(table);
            return table;
        }
    }
}
