//  Stand-in for the toolbox's drawer signature training (the camera tool-detection engine's training of
//  pocket signatures, not in this repository): a training request as the device makes it, and the
//  training screen, which opens as an empty menu.
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTrainerBGW
{
    public enum ToolState
    {
        INVENTORY_ABSENT,
        KITTING_PRESENT,
    }

    public class PocketSignatureTrainingRequest
    {
        public int DrawerNumber { get; }
        public bool MarkEmpty { get; }
        public ToolState CorrectionTargetStateIfPresent { get; }
        public bool UpdateTrainingImage { get; }
        public bool OverwriteBackgroundImage { get; }
        public bool HasStaticPockets { get; }
        public List<int> TrainForToolIds { get; }

        public PocketSignatureTrainingRequest(int drawerNumber, bool markEmpty, ToolState correctionTargetStateIfPresent, bool updateTrainingImage,
            bool overwriteBackgroundImage, bool hasStaticPockets, List<int> trainForToolIds)
        {
            DrawerNumber = drawerNumber;
            MarkEmpty = markEmpty;
            CorrectionTargetStateIfPresent = correctionTargetStateIfPresent;
            UpdateTrainingImage = updateTrainingImage;
            OverwriteBackgroundImage = overwriteBackgroundImage;
            HasStaticPockets = hasStaticPockets;
            TrainForToolIds = trainForToolIds;
        }
    }
}

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTraining
{
    using ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTrainerBGW;

    public class DrawerFoamTrainingOverlayVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public DrawerFoamTrainingOverlayVM(int drawerNumber, bool keepSignatures, IToolboxHAL hal, IDeviceInfo info)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.RetrainDrawer)
        {
        }

        public DrawerFoamTrainingOverlayVM(PocketSignatureTrainingRequest request, IToolboxHAL hal, IDeviceInfo info)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.RetrainDrawer)
        {
        }
    }
}
