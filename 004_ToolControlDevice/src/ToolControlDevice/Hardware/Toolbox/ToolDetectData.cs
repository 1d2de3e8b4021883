using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  A pocket's detection result on the device: the tool expected there, the pocket (its trained signature) it is seen in,
    //  and the confirmation it was given
    public class ToolDetectData
    {
        public ToolDisplay ToolData { get; set; }
        public ToolDetectPocketData PocketData { get; set; }
        public bool Confirmed { get; set; }
        public bool ManuallyConfirmed { get; set; }
        public bool ClearNeedsConfirmIfIssued { get; set; }

        //  the two tools are in each other's pockets
        public void SwapPockets(ToolDetectData other)
        {
            var pocketData = PocketData;
            PocketData = other.PocketData;
            other.PocketData = pocketData;
        }
    }

    //  A drawer pocket as the detection holds it: its trained signature
    public class ToolDetectPocketData
    {
        public WcfPocketSignature Cache { get; set; }
    }
}
