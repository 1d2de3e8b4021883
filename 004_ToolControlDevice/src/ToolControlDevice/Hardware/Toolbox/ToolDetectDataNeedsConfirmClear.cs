using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  A choice in the picker of a tool needing confirmation: a tool detected in the drawer, or none (the employee does not know)
    public class ToolDetectDataNeedsConfirmClear : IPickToolForPocketInfo
    {
        public ToolDetectDataNeedsConfirmClear(ToolDetectData detectData)
        {
            DetectData = detectData;
        }

        public ToolDetectData DetectData { get; }

        public int Id => DetectData?.ToolData.Id ?? 0;

        public string DisplayName => DetectData?.ToolData.DisplayName ?? GUIStrings.DontKnow;
    }
}
