using GuiShared;
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Audit
{
    //  What a locker's audit screen says when it asks for an audit's confirmation
    public static class AuditLockerConfirmOverlayVM
    {
        public static SoundInfo GetAudioPrompt(AuditToolTypes toolType)
        {
            return new SoundInfo(SoundFiles.VOICE_NOTIFY, $"{GUIStrings.Confirm}: {LocalizedEnumConverter.GetText(typeof(AuditToolTypes), toolType)}");
        }
    }
}
