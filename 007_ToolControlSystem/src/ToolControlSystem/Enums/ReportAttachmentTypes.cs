/*
 * Formats a report can be attached as, numbered from 0 in declaration order.
 */
namespace ToolControlSystem.Enums
{
    public enum ReportAttachmentTypes
    {
        Pdf = 0,
        Xlsx,
        Html,
        Txt,
        Tiff,
        Inline,
        ExcelXltx,
    }
}
