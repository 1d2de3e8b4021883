/*
 * Helpers that map the supported printer types to device parameters. Each type is a label or a
 * receipt printer, selects the matching device parameter slot, and is allowed on one location
 * type. Any value outside the three known types throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Printers
{
    public static class SupportedPrinterTypesHelpers
    {
        /// <summary>
        /// Applies the printers in list order, so a later printer of the same role overwrites an
        /// earlier one. If a type is unknown, the entries before it stay applied, and an empty list
        /// changes nothing.
        /// </summary>
        public static void UpdatePrinters(this WcfDeviceParameters parameters, List<PrinterConfig> printers)
        {
            printers.ForEach(p => parameters.UpdatePrinter(p.Name, p.Type));
        }

        public static void UpdatePrinter(this WcfDeviceParameters parameters, string name, SupportedPrinterTypes type)
        {
            // NameId stores the type's numeric value with the name, e.g. Receipt_Generic named "B"
            // becomes PrinterReceipt.
            var printer = new NameId((int)type, name);
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    parameters.PrinterLabel = printer;
                    break;
                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    parameters.PrinterReceipt = printer;
                    break;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Label_Zebra returns PrinterLabel and both receipt types return PrinterReceipt; an
        /// unknown type already throws inside IsLabel.
        /// </summary>
        public static ParameterNamesDevice GetParameterNamesDevice(this SupportedPrinterTypes type)
        {
            if (type.IsLabel())
                return ParameterNamesDevice.PrinterLabel;
            else if (type.IsReceipt())
                return ParameterNamesDevice.PrinterReceipt;
            else
                throw new NotImplementedException(type.ToString());
        }

        public static bool IsLabel(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    return true;
                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool IsReceipt(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    return true;
                case SupportedPrinterTypes.Label_Zebra:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Each type is allowed on exactly one location type: Label_Zebra on ToolRoom,
        /// Receipt_Zebra on Crib, Receipt_Generic on CheckPoint. For example, Receipt_Zebra with
        /// CheckPoint returns false.
        /// </summary>
        public static bool IsSupported(this SupportedPrinterTypes type, LocationTypes locType)
        {
            List<LocationTypes> supportedDeviceTypes;
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    supportedDeviceTypes = new List<LocationTypes>() { LocationTypes.ToolRoom };
                    break;
                case SupportedPrinterTypes.Receipt_Zebra:
                    supportedDeviceTypes = new List<LocationTypes>() { LocationTypes.Crib };
                    break;
                case SupportedPrinterTypes.Receipt_Generic:
                    supportedDeviceTypes = new List<LocationTypes>() { LocationTypes.CheckPoint };
                    break;
                default:
                    throw new NotImplementedException(type.ToString());
            }
            return supportedDeviceTypes.Contains(locType);
        }
    }
}
