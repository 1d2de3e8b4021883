/*
 * Prints a portal receipt through System.Drawing printing rather than ZPL. PrintPortalReceipt
 * stores the title, column header and tool lists in fields, and PrintReceipt then creates a
 * PrintDocument and starts printing. The PrintPage handler draws the whole receipt from those
 * fields onto one page. The EndPrint handler then detaches both handlers and disposes the
 * document. The fields are shared between the call and the handlers, so another PrintPortalReceipt
 * call on the same instance replaces them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using GuiShared;
using GuiShared.Printers;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Printer
{
    public class ReceiptMakerGeneric
    {
        private IDisplayManagerInfo mInfo;
        private string mTitleString;
        private string mPrimaryColumnHeader;
        private List<ToolDisplay> mIssuedTools;
        private List<ToolDisplay> mReturnedTools;
        private PrintDocument mPrintDocument;

        /// <summary>
        /// Uses the same rule as ReceiptMaker.IsPrintSupported: take the first receipt-type
        /// printer, and return false for a null or whitespace name.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = printers.FirstOrDefault(p => SupportedPrinterTypesHelpers.IsReceipt(p.Type))?.Name;
            return !string.IsNullOrWhiteSpace(printerName);
        }

        public void PrintPortalReceipt(IDisplayManagerInfo info, string titleString, string printerName, string primaryColumnHeader, List<ToolDisplay> issuedTools, List<ToolDisplay> returnedTools)
        {
            mInfo = info;
            mTitleString = titleString;
            mPrimaryColumnHeader = primaryColumnHeader;
            // Null lists become empty lists, so the Count checks in the drawing code need no null
            // guards.
            mIssuedTools = issuedTools ?? new List<ToolDisplay>(0);
            mReturnedTools = returnedTools ?? new List<ToolDisplay>(0);

            PrintReceipt(printerName);
        }

        /// <summary>
        /// Draws from the top down by advancing rect.Y after each item. The lambdas capture rect,
        /// currentFont and lineSpacing, so changing those locals changes how every later call
        /// draws.
        /// </summary>
        private void FormatPortalReceipt(RectangleF rect, Graphics g)
        {
            const int defaultLineSpacing = 10;

            var black = new SolidBrush(Color.Black);
            var bigFont = new Font("Calibri", 14);
            var detailFont = new Font("Calibri", 10);

            var lineSpacing = defaultLineSpacing;
            var leftAlignedFormat = new StringFormat { Alignment = StringAlignment.Near };
            var centerAlignedFormat = new StringFormat { Alignment = StringAlignment.Center };
            var linePen = new Pen(black) { Width = 2 };

            var currentFont = bigFont;

            Action writeLine = () =>
            {
                // Draws a 2-unit rule along the current top edge, then moves down by lineSpacing
                // alone.
                g.DrawLine(linePen, new Point((int)rect.Left, (int)rect.Top), new Point((int)rect.Right, (int)rect.Top));
                rect.Y += lineSpacing;
            };

            Action<string, StringFormat> writeAligned = (text, format) =>
            {
                g.DrawString(text, currentFont, black, rect, format);
                // Advances by the height the text needs when wrapped to the rectangle's width,
                // plus lineSpacing.
                rect.Y += g.MeasureString(text, currentFont, rect.Size).Height + lineSpacing;
            };

            writeLine();
            writeAligned(mTitleString, centerAlignedFormat);
            writeLine();

            currentFont = detailFont;
            // Detail lines use tighter spacing: 10 - 4 = 6 units.
            lineSpacing = defaultLineSpacing - 4;
            writeAligned(mInfo.CurrentEmployee.DisplayName, leftAlignedFormat);
            writeAligned(mInfo.CurrentLocation.DisplayName, leftAlignedFormat);
            writeAligned(DateTime.Now.ToString(), leftAlignedFormat);

            writeLine();

            Action<List<ToolDisplay>, string, bool> writeTools = (tools, headerText, printHeaderIfEmptyList) =>
            {
                // With printHeaderIfEmptyList false, as both calls below pass, an empty list draws
                // nothing at all.
                if (tools.Count > 0 || printHeaderIfEmptyList)
                {
                    currentFont = bigFont;
                    writeAligned($"{tools.Count} {headerText}", centerAlignedFormat);
                }
                if (tools.Count > 0)
                {
                    currentFont = detailFont;
                    writeLine();
                    writeAligned(mPrimaryColumnHeader, leftAlignedFormat);
                    writeLine();

                    // The left column is as wide as the widest of the header and the primary
                    // values, capped at 30% of the width. For example, with a width of 280 the cap
                    // is 84, so a value 100 units wide wraps within 84. Max() is reached only for
                    // a non-empty list.
                    var maxSizeLeft = (float)Math.Min(Math.Max(g.MeasureString(mPrimaryColumnHeader, currentFont, rect.Size).Width, tools.Select(t => g.MeasureString(t.PrimaryGridData, currentFont, rect.Size).Width).Max()), rect.Width * 0.30);
                    var rectLeft = new RectangleF(rect.X, rect.Y, maxSizeLeft, rect.Height);
                    // The right column starts 4 units after the left column and takes the
                    // remaining width.
                    var rectRight = new RectangleF(maxSizeLeft + 4, rect.Y, rect.Width - (maxSizeLeft + 4), rect.Height);
                    foreach (var tool in tools)
                    {
                        var leftText = tool.PrimaryGridData;
                        var rightText = tool.ToolDescriptionString;
                        g.DrawString(leftText, currentFont, black, rectLeft, leftAlignedFormat);
                        var leftSize =  g.MeasureString(leftText, currentFont, rectLeft.Size).Height;

                        g.DrawString(rightText, currentFont, black, rectRight, leftAlignedFormat);
                        var rightSize = g.MeasureString(rightText, currentFont, rectRight.Size).Height;

                        // Each row advances by its taller cell, so wrapped text in either column
                        // does not overlap the next row. rect.Y moves too, so the closing rule
                        // lands below the table.
                        var newHeight = Math.Max(leftSize, rightSize);
                        rectLeft.Y += newHeight + lineSpacing;
                        rectRight.Y += newHeight + lineSpacing;
                        rect.Y += newHeight + lineSpacing;
                    }
                    writeLine();
                }
            };

            // A count of exactly 1 uses GUIStrings.Tool; any other count uses GUIStrings.Tools.
            writeTools(mIssuedTools, $"{(mIssuedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Issued}", false);
            writeTools(mReturnedTools, $"{(mReturnedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Returned}", false);

            writeLine();
            writeLine();
        }

        private void PrintReceipt(string printerName)
        {
            mPrintDocument = new PrintDocument();
            mPrintDocument.PrinterSettings.PrinterName = printerName;
            mPrintDocument.PrintPage += OnDocumentPrintPage;
            mPrintDocument.EndPrint += OnDocumentEndPrint;
            mPrintDocument.Print();
        }

        private void OnDocumentPrintPage(object sender, PrintPageEventArgs e)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ReceiptMakerGenericPrintPage, mInfo, () =>
            {
                var g = e.Graphics;
                e.PageSettings.Margins = new Margins(25, 25, 25, 25);

                var width = e.PageSettings.PaperSize.Width;
                // The height of 200 only bounds each single text block; the receipt's length comes
                // from advancing Y.
                var rect = new RectangleF(0, 0, width, 200);

                FormatPortalReceipt(rect, g);
            }, null);
        }

        private void OnDocumentEndPrint(object sender, PrintEventArgs e)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ReceiptMakerGenericEndPrint, mInfo, () =>
            {
                // Once printing ends, both handlers are detached and the document is disposed. The
                // field is then nulled, so a later print builds a fresh document.
                if (mPrintDocument != null)
                {
                    mPrintDocument.PrintPage -= OnDocumentPrintPage;
                    mPrintDocument.EndPrint -= OnDocumentEndPrint;
                    mPrintDocument.Dispose();
                }
                mPrintDocument = null;
            }, null);
        }
    }
}
