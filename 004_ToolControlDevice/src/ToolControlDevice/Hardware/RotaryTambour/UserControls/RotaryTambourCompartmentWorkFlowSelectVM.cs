/*
 * Rotary tambour version of the compartment workflow selector. It reports a fixed set of
 * capabilities: no audit, no drop-off bags, no drop compartments and no tools to receive, while
 * restock is always enabled and inventory compartments are always reported. Each factory override
 * builds the rotary tambour state manager for issue, return, verification or restock. Each one
 * passes in the device's hardware interface cast to RotaryTambourHardware, and with an `as` cast
 * that argument is null when the interface is of any other type. The base class decides when these
 * factories are called.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.Hardware.RotaryTambour.Issue;
using ToolControlDevice.Hardware.RotaryTambour.Restock;
using ToolControlDevice.Hardware.RotaryTambour.Return;
using ToolControlDevice.Hardware.RotaryTambour.Verifications;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public class RotaryTambourCompartmentWorkFlowSelectVM : AbstractCompartmentWorkFlowSelectVM
{
    public RotaryTambourCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback) : base(info, cache, loggedInInfo, logOutCallback)
    {
    }

    protected override bool SupportsAudit => false;
    protected override bool SupportsDropOffBags => false;
    protected override bool RestockCanExecute => true;

    /// <summary>
    /// Returns constant answers instead of checking the device or database, so these results never
    /// change at runtime.
    /// </summary>
    protected override bool CheckHasDropCompartments()
    {
        return false;
    }

    protected override bool CheckHasInventoryCompartments()
    {
        return true;
    }

    protected override bool CheckHasToolsForReceive()
    {
        return false;
    }

    /// <summary>
    /// preSelectedReturnTool is passed through unchanged, so a return can start with one tool
    /// already chosen.
    /// </summary>
    protected override AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null)
    {
        return new ToolReturnStateManagerRotaryTambour(info, TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware, toolDisplayCache, targetEmployee, preSelectedReturnTool);
    }

    /// <summary>
    /// preSelectedTools is passed through unchanged, so an issue can start with tools already
    /// chosen.
    /// </summary>
    protected override AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null)
    {
        return new ToolIssueStateManagerRotaryTambour(info, TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware, toolDisplayCache, preSelectedTools);
    }

    protected override VerificationStateManager GetVerificationStateManager(IDeviceInfo info)
    {
        return new VerificationStateManagerRotaryTambour(TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware, info);
    }

    protected override AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
    {
        return new ToolRestockStateManagerRotaryTambour(info, toolDisplayCache, TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware);
    }
}
}
