/*
 * The printer kinds the code names: one label type, two receipt types.
 */
namespace ToolControlSystem.Enums
{
    public enum SupportedPrinterTypes
    {
        Label_Zebra,
        Receipt_Zebra,
        Receipt_Generic,
    }
}
