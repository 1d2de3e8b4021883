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
                case ReportAttachmentTypes.Txt:
                case ReportAttachmentTypes.Tiff:
                case ReportAttachmentTypes.Inline:
                    return ".txt";
                case ReportAttachmentTypes.Pdf:
                default:
                    return ".pdf";
            }
        }
    }
}
