/*
 * Gives a display name for a report attachment type: Inline uses the localized GUIStrings text,
 * every other type its enum name.
 */
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
    public static class ReportAttachmentLocalizer
    {
        public static string GetLocalized(this ReportAttachmentTypes type)
        {
            if (type == ReportAttachmentTypes.Inline)
                return GUIStrings.Inline;
            else
                return type.ToString();
        }
    }
}
