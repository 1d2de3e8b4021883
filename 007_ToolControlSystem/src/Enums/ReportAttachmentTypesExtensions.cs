/*
 * Maps each report attachment type to the file extension, leading dot included, used by default
 * for that type.
 */
namespace ToolControlSystem.Enums
{
    public static class ReportAttachmentTypesExtensions
    {
        public static string GetDefaultExtension(this ReportAttachmentTypes type)
        {
            switch(type)
            {
                case ReportAttachmentTypes.Xlsx:
                    return ".xlsx";
                case ReportAttachmentTypes.Html:
                    return ".html";
                case ReportAttachmentTypes.Tiff:
                    return ".tiff";
                case ReportAttachmentTypes.Txt:
                // Inline shares the plain-text extension with Txt.
                case ReportAttachmentTypes.Inline:
                    return ".txt";
                case ReportAttachmentTypes.Pdf:
                // Pdf and any value without its own case, including undefined casts, fall back to
                // .pdf, so this method never throws.
                default:
                    return ".pdf";
            }
        }
    }
}
