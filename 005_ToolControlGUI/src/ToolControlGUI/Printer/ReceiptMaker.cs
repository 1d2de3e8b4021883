/*
 * Builds ZPL receipts and sends them to the first printer configured as a receipt type.
 * PrintReceipt resolves the printer name and writes the header lines. It then lets the caller's
 * callback fill the body on the same ZplManager, finalises and sends the receipt, and requests a
 * print sound. All of this runs inside the delegate produced by info.ErrorHandlerFactory for the
 * ReceiptMaker location. PrintToolDetailsReceipt is one such body: it lists non-personal tools
 * before a counted section of personal tools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GuiShared;
using GuiShared.Events;
using GuiShared.Printers;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Printer
{
    public static class ReceiptMaker
    {
        /// <summary>
        /// Returns false when no receipt printer exists or its name is null or whitespace, so
        /// callers get availability and the name in one call.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = GetPrinterName(printers);
            return !string.IsNullOrWhiteSpace(printerName);
        }

        private static string GetPrinterName(List<PrinterConfig> printers)
        {
            return printers.FirstOrDefault(p => SupportedPrinterTypesHelpers.IsReceipt(p.Type))?.Name;
        }

        public static void PrintReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, Action<ZplManager> createReceiptBody, string printerNameOverride = null)
        {
            // The work is handed to Get with the ReceiptMaker location, and the returned delegate
            // is invoked at once, so the exceptions thrown below are raised inside it.
            info.ErrorHandlerFactory.Get(() =>
            {
                var printerName = printerNameOverride;
                // An explicit override skips the configured-printer lookup, so it is used even
                // when no receipt printer is configured.
                if (printerName == null)
                {
                    if (!IsPrintSupported(info.Printers, out printerName))
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ReceiptPrinterNotSetup, ConditionLocations.ReceiptMaker));
                    }
                }

                var mgr = new ZplManager(printerName);

                foreach (string s in headerLines)
                {
                    mgr.AddLine(s);
                }
                createReceiptBody(mgr);
                // Runs after the header and body lines are all added and just before sending.
                mgr.SetupReceiptPrePrint();

                // A failed send becomes a condition exception, so the print sound below is
                // requested only after a successful send.
                if (!mgr.SendCmdAndClearFields())
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.PrintReceiptWriteSuccess, ConditionLocations.ReceiptMaker));
                }

                info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Print, null));
            }, ConditionLocations.ReceiptMaker).Invoke();
        }

        public static void PrintToolDetailsReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, IEnumerable<IToolDisplay> items)
        {
            PrintReceipt(info, headerLines, mgr =>
            {
                void addPrimaryTool(IToolDisplay item)
                {
                    mgr.AddLine(string.Empty);
                    mgr.AddLine($"{item.PrimaryGridData},  {item.ToolDescriptionString}");
                    if (item is IDropOffToolDisplay dropOffItem)
                    {
                        var statusString = dropOffItem.StatusChangesString;
                        if (!string.IsNullOrWhiteSpace(statusString))
                        {
                            mgr.AddLine(statusString);
                        }
                        if (dropOffItem.InProcessId != null)
                        {
                            // D8 zero-pads the id to eight digits, e.g. 1234 becomes 00001234.
                            mgr.AddBarCodeLine($"{dropOffItem.InProcessId.Value:D8}");
                        }
                    }
                }
                // Non-personal tools print first; personal tools follow under a count header that
                // is skipped when there are none.
                foreach (var item in items.Where(i => !i.IsPersonalTool).ToList())
                {
                    addPrimaryTool(item);
                }
                var personalTools = items.Where(i => i.IsPersonalTool).ToList();
                if (personalTools.Count > 0)
                {
                    mgr.AddLine(string.Empty);
                    mgr.AddLine($"{GUIStrings.PersonalTool}: {personalTools.Count}");
                    foreach (var item in personalTools)
                    {
                        addPrimaryTool(item);
                    }
                }
            });
        }
    }
}
