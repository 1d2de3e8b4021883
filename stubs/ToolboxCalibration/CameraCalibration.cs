//  Stand-in for the toolbox's camera calibration (the camera tool-detection engine's calibration and
//  camera set-up screens, not in this repository): each screen's pre-check reports it is not available,
//  a process ends at once with its callback, a screen opens as an empty menu.
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public static class CameraCalibrationStandIn
    {
        public static ConditionInfo NotAvailable()
        {
            return new ConditionInfo(ConditionCodes.NotSupportedError, ConditionLocations.ToolboxCalibrationNotAvailable);
        }
    }

    public class FullCalibration
    {
        public FullCalibration(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
        {
            callback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }

    public class SingleDrawerCalibration
    {
        public SingleDrawerCalibration(int drawerNumber, IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
        {
            callback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }

    public class WhiteBalanceOnlyCalibration
    {
        public WhiteBalanceOnlyCalibration(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
        {
            callback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }

    public class AllCameraViewsManager
    {
        public AllCameraViewsManager(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
        {
            callback?.Invoke(null);
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }

    public class DrawerRoiCorrectionVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public DrawerRoiCorrectionVM(IDeviceInfo info, List<int> drawerNumbers, Action<object> callback)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.RoiScalingDiagnosticsButton, () => callback?.Invoke(null))
        {
        }

        public static List<int> GetListOfValidDrawerNumbers(IDeviceInfo info) => new List<int>();

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }
}

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CameraChipConfig
{
    public class CameraChipConfigEditVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public CameraChipConfigEditVM(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.CameraChipConfiguration, () => callback?.Invoke(null))
        {
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }
}

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.ColorTagConfig
{
    public class ColorTagBinEditorVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public ColorTagBinEditorVM(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.ColorIdTag, () => callback?.Invoke(null))
        {
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => CameraCalibrationStandIn.NotAvailable();
    }
}

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    public class DrawerImageDiagnosticsVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public DrawerImageDiagnosticsVM(ToolboxHardware toolboxHardware, IDeviceInfo info, Action<object> callback)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.Diagnostics, () => callback?.Invoke(null))
        {
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => Camera_Calibration.CameraCalibrationStandIn.NotAvailable();
    }
}

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public class ChangeDrawerFoamMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public ChangeDrawerFoamMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.FoamFile)
        {
        }
    }

    public class ConfigurationManagerVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public ConfigurationManagerVM(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
            : base(info, ToolControlSystem.LocalizedText.GUIStrings.DrawerHeights, () => callback?.Invoke(null))
        {
        }

        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware) => Camera_Calibration.CameraCalibrationStandIn.NotAvailable();
    }
}
