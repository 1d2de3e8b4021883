/*
 * Turns text lines and barcodes into one ZPL label format and sends it raw through the Windows
 * spooler. AddLine and AddBarCodeLine record fields and advance a running vertical position.
 * SetupReceiptPrePrint then wraps the fields in a format sized to that position, and
 * SendCmdAndClearFields resets the builder and spools the format. One instance therefore builds
 * one label at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Common;

namespace ToolControlGUI.Printer
{
    /// <summary>
    /// Builds a ZPL receipt line by line and sends it as raw data to a Windows printer (a Zebra receipt printer)
    /// </summary>
    public class ZplManager
    {
        private const int LEFT_MARGIN = 20;
        private const int RECEIPT_WIDTH = 576;
        private const int LINE_HEIGHT = 30;
        private const int FONT_HEIGHT = 25;
        private const int FONT_WIDTH = 15;
        /// <summary>
        /// The number of characters that fit between the margins: (576 - 2 * 20) / 15 = 536 / 15,
        /// which integer division makes 35.
        /// </summary>
        private const int MAX_CHARS_LINE = (RECEIPT_WIDTH - 2 * LEFT_MARGIN) / FONT_WIDTH;
        private const int BARCODE_HEIGHT = 80;

        private readonly string mPrinterName;
        private readonly List<string> mFields = new List<string>();
        /// <summary>
        /// The y position in dots where the next field starts; it is reset to the margin after each
        /// send.
        /// </summary>
        private int mPositionY = LEFT_MARGIN;
        private string mCommand;

        public ZplManager(string printerName)
        {
            mPrinterName = printerName;
        }

        public void AddLine(string text)
        {
            // Text is split into lines of at most 35 characters, each one LINE_HEIGHT below the
            // last; null counts as empty text.
            foreach (string line in LineWrapper.WrapLines(text ?? string.Empty, MAX_CHARS_LINE))
            {
                mFields.Add($"^FO{LEFT_MARGIN},{mPositionY}^A0N,{FONT_HEIGHT},{FONT_WIDTH}^FH_^FD{Escape(line)}^FS");
                mPositionY += LINE_HEIGHT;
            }
        }

        public void AddBarCodeLine(string data)
        {
            mFields.Add($"^FO{LEFT_MARGIN},{mPositionY}^BY2^BCN,{BARCODE_HEIGHT},Y,N,N^FH_^FD{Escape(data)}^FS");
            // A Code 128 barcode with its readable line beneath. The position then skips the bar
            // height plus two line heights, so from y = 50 the next field starts at 50 + 80 + 60 =
            // 190.
            mPositionY += BARCODE_HEIGHT + 2 * LINE_HEIGHT;
        }

        //  Sizes the label to the lines added and closes the format
        public void SetupReceiptPrePrint()
        {
            var command = new StringBuilder();
            // ^CI28 selects UTF-8, matching the bytes sent. The label length is the last position
            // plus one line: one text line and a barcode end at 190, giving ^LL220.
            command.Append($"^XA^CI28^PW{RECEIPT_WIDTH}^LL{mPositionY + LINE_HEIGHT}");
            mFields.ForEach(f => command.Append(f));
            command.Append("^XZ");
            mCommand = command.ToString();
        }

        /// <returns>whether the printer took the whole receipt</returns>
        public bool SendCmdAndClearFields()
        {
            // The builder is emptied before sending, so even a failed send leaves it clean. If
            // SetupReceiptPrePrint was not called, nothing is sent and the method returns false.
            string command = mCommand;
            mFields.Clear();
            mPositionY = LEFT_MARGIN;
            mCommand = null;
            if (command == null)
            {
                return false;
            }
            return SendRaw(mPrinterName, Encoding.UTF8.GetBytes(command));
        }

        private static string Escape(string text)
        {
            // Hex escapes for the characters ZPL reads as commands or as the ^FH_ marker. The
            // underscore is replaced first so that the escapes added for ^ and ~ are not escaped
            // again.
            return text.Replace("_", "_5F").Replace("^", "_5E").Replace("~", "_7E");
        }

        //  Raw printing through the Windows spooler

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        private static bool SendRaw(string printerName, byte[] data)
        {
            if (!OpenPrinter(printerName, out IntPtr printer, IntPtr.Zero))
            {
                Log.Write(Log.Type.Error, $"Could not open printer {printerName}: error {Marshal.GetLastWin32Error()}");
                return false;
            }
            try
            {
                int written = 0;
                // The RAW data type passes the ZPL bytes through unchanged. If the document or
                // page cannot start, written stays 0.
                if (StartDocPrinter(printer, 1, new DocInfo { DocName = "Receipt", DataType = "RAW" }))
                {
                    if (StartPagePrinter(printer))
                    {
                        WritePrinter(printer, data, data.Length, out written);
                        EndPagePrinter(printer);
                    }
                    EndDocPrinter(printer);
                }
                // A partial write is logged with the last Win32 error and reported as a failure.
                if (written != data.Length)
                {
                    Log.Write(Log.Type.Error, $"Printer {printerName} took {written} of {data.Length} bytes: error {Marshal.GetLastWin32Error()}");
                }
                return written == data.Length;
            }
            finally
            {
                // Closes the handle on every path after a successful open, including exceptions.
                ClosePrinter(printer);
            }
        }
    }
}
