/*
 * Serializable printer setting whose type is stored in XML as an integer through TypeInt.
 */
using System;
using System.Xml.Serialization;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace GuiShared.Printers
{
    [Serializable]
    public class PrinterConfig
    {
        public string Name { get; set; }

        /// <summary>
        /// The setter casts any integer without a range check; an undefined value later makes the
        /// printer helpers throw NotImplementedException.
        /// </summary>
        public int TypeInt { get => (int)Type; set => Type = (SupportedPrinterTypes)value; }

        [XmlIgnore]
        public SupportedPrinterTypes Type { get; set; }
    }
}
