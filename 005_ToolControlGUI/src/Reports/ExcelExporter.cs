/*
 * Writes one worksheet to an xlsx file with ClosedXML. Column A holds the bold title, then each
 * header line and one blank row, followed by bold column headers and one row per string array. The
 * workbook is saved and disposed before the export is logged.
 */
using System.Collections.Generic;
using ClosedXML.Excel;
using Common;

namespace Reports
{
    //  Writes a table to an xlsx file: the title, the header lines, the column headers at their widths, the rows
    public class ExcelExporter
    {
        private readonly string mTitle;
        private readonly List<string> mHeaderLines;
        private readonly List<(string header, double width)> mColumns;
        private readonly List<string[]> mRows;

        public ExcelExporter(string title, List<string> headerLines, List<(string, double)> columns, List<string[]> rows)
        {
            mTitle = title;
            mHeaderLines = headerLines;
            mColumns = columns;
            mRows = rows;
        }

        public void Execute(string destinationPath)
        {
            using (var workbook = new XLWorkbook())
            {
                // Excel sheet names are limited to 31 characters, so a longer title is cut for the
                // sheet name while cell A1 keeps the full title.
                var sheet = workbook.Worksheets.Add(mTitle.Length > 31 ? mTitle.Substring(0, 31) : mTitle);
                int row = 1;
                sheet.Cell(row++, 1).SetValue(mTitle).Style.Font.SetBold();
                foreach (string line in mHeaderLines)
                {
                    sheet.Cell(row++, 1).SetValue(line);
                }
                row++;
                for (int col = 0; col < mColumns.Count; col++)
                {
                    sheet.Cell(row, col + 1).SetValue(mColumns[col].header).Style.Font.SetBold();
                    // Each width is divided by 7; for example, 140 becomes a column width of 20.
                    sheet.Column(col + 1).Width = mColumns[col].width / 7;
                }
                foreach (string[] values in mRows)
                {
                    row++;
                    // Each row writes as many cells as it has values, whatever the column count.
                    for (int col = 0; col < values.Length; col++)
                    {
                        sheet.Cell(row, col + 1).SetValue(values[col]);
                    }
                }
                workbook.SaveAs(destinationPath);
            }
            Log.Write($"Exported {mRows.Count} rows to {destinationPath}");
        }
    }
}
