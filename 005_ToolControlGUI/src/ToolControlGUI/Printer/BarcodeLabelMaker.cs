/*
 * Prints barcode labels for tool tags. HandleUserPrompts lets the user choose which field's text
 * heads the labels and hands back each tool paired with that text. The caller then prints through
 * Print, which finds the label printer, builds each label with ZplManager and sends it as its own
 * job. GetTag picks the tag to encode, and IsPrintSupported tells whether a label printer is
 * configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Printers;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Printer
{
    //  Prints tags as barcode labels on the label printer: the tag's barcode under a line of text the user chose
    public static class BarcodeLabelMaker
    {
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            // Picks the first configured printer whose type IsLabel accepts; if there is none, or
            // the list is null, the name stays null and the method returns false.
            printerName = printers?.FirstOrDefault(p => p.Type.IsLabel())?.Name;
            return !string.IsNullOrWhiteSpace(printerName);
        }

        /// <summary>
        /// The tag a tool's label carries: its own, else its master tool's
        /// </summary>
        public static string GetTag(this WcfTool tool, WcfMasterTool masterTool)
        {
            // Whitespace counts as no tag: a tool tag of "  " falls back to its master tool's tag,
            // and if that is blank too the result is null.
            var tag = string.IsNullOrWhiteSpace(tool.Tag) ? masterTool?.Tag : tool.Tag;
            return string.IsNullOrWhiteSpace(tag) ? null : tag;
        }

        /// <summary>
        /// Asks which field's text goes on the labels, then gives each tool with that text
        /// </summary>
        public static void HandleUserPrompts(IDisplayManagerInfo info, List<(WcfTool tool, WcfMasterTool masterTool)> tools, string[] userDefinedFieldTitles,
            Action<FieldTypes?, List<(WcfTool, WcfMasterTool, string)>> onAccepted, Action onCancelled = null)
        {
            // The position in this list is the id each dialog button carries; None gives no header
            // text and no field type.
            var fields = new List<(string title, FieldTypes? type, Func<WcfTool, WcfMasterTool, string> text)>
            {
                (GUIStrings.None, null, (t, m) => null),
                (GUIStrings.PartNumber, FieldTypes.PartNumber, (t, m) => m?.PartNumber),
                (GUIStrings.Description, FieldTypes.Description, (t, m) => m?.Description),
                (GUIStrings.SerialNumber, FieldTypes.SerialNumber, (t, m) => t.SerialNumber),
            };
            for (int i = 0; i < (userDefinedFieldTitles?.Length ?? 0); i++)
            {
                // Copied on each pass so that each lambda reads its own slot.
                int index = i;
                // Blank titles get no button, yet index keeps the slot number: titles "Size", "",
                // "Color" give buttons that read slots 0 and 2.
                if (!string.IsNullOrWhiteSpace(userDefinedFieldTitles[i]))
                {
                    fields.Add((userDefinedFieldTitles[i], FieldTypes.UserDefinedFields, (t, m) => t.UserDefinedFields?.ElementAtOrDefault(index)?.ToString()));
                }
            }

            var select = info.CommandFactory.Create(x =>
            {
                var field = fields[((NameId)x).Id];
                Log.Write($"Print {tools.Count} labels with {field.title}");
                // Every tool is passed on in the given order, with the chosen field's text, which
                // may be null.
                onAccepted(field.type, tools.Select(t => (t.tool, t.masterTool, field.text(t.tool, t.masterTool))).ToList());
            }, ConditionLocations.BarcodeLabelMaker_SelectField, HandlerType.DisplayOverlay_Background, true);

            new DialogMultiButtonVM(info, $"{GUIStrings.PrintTags}: {GUIStrings.Select}",
                fields.Select((f, i) => new ScreenObjectSelectorDisplay(new NameId(i, f.title), select)).ToList(), true, onCancelled).Launch();
        }

        public static void Print(IDisplayManagerInfo info, string tag, FieldTypes? fieldType, string headerData)
        {
            Print(info, new List<(string, string)> { (tag, headerData) }, fieldType);
        }

        public static void Print(IDisplayManagerInfo info, List<(string tag, string headerData)> labels, FieldTypes? fieldType)
        {
            // Without a label printer, nothing is printed and the call throws.
            if (!IsPrintSupported(info.Printers, out string printerName))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.LabelPrinterNotSetup, ConditionLocations.BarcodeLabelMaker));
            }

            Log.Write($"Printing {labels.Count} labels ({fieldType?.ToString() ?? GUIStrings.None}) on {printerName}");
            var mgr = new ZplManager(printerName);
            foreach (var (tag, headerData) in labels)
            {
                // A blank header leaves only the barcode on the label.
                if (!string.IsNullOrWhiteSpace(headerData))
                {
                    mgr.AddLine(headerData);
                }
                mgr.AddBarCodeLine(tag);
                mgr.SetupReceiptPrePrint();
                // Each label is a separate spool job, so a failure throws after the earlier labels
                // have already printed.
                if (!mgr.SendCmdAndClearFields())
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.PrintLabelWriteFailed, ConditionLocations.BarcodeLabelMaker));
                }
            }
        }
    }
}
