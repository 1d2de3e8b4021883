/*
 * The LockerHub version of the compartment workflow selector. It turns on audit and drop-off bag
 * support and reads whether drop-off and inventory compartments exist from the hardware's setup.
 * It supplies LockerHub-specific state managers for return, issue and restock, and the general
 * VerificationStateManager for verification.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.StateManagers;
using ToolControlOperations;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    public class LockerHubCompartmentWorkFlowSelectVM : AbstractCompartmentWorkFlowSelectVM
    {
        public LockerHubCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback) : base(info, cache, loggedInInfo, logOutCallback)
        {

        }


        protected override bool SupportsAudit => true;
        protected override bool SupportsDropOffBags => true;

        /// <summary>
        /// The as cast yields null when the hardware interface is not an ILockerHubMainHw.
        /// </summary>
        public ILockerHubMainHw Hardware => TheDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;

        protected override bool CheckHasDropCompartments()
        {
            return Hardware.FxSetup.HasDropOffCompartments;
        }

        protected override bool CheckHasInventoryCompartments()
        {
            return Hardware.FxSetup.HasInventoryCompartments;
        }

        protected override bool CheckHasToolsForReceive()
        {
            // Tools are waiting to be received when any in-process entry's first item has the
            // logged-in employee as its destination. The null-conditional chain with
            // GetValueOrDefault gives false when the tool list manager or its list is null.
            if (TheDeviceInfo.HardwareLayer is LockerHubStateManager lockerHubStateManager)
            {

                return (lockerHubStateManager?.ToolListManager?.ToolsInProcess?.Any(x =>
                        (x.Item1.DestEmpId == mCurrentLoggedInInfo.Employee.Id))).GetValueOrDefault();
            }
            else
            {
                // Any other hardware layer type is logged as an error and reported as having
                // nothing to receive.
                Log.Write(Log.Type.Error, "Expected HardwareLayer to be LockerHubStateManager");
                return false;
            }
        }

        protected override AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null)
        {
            return new ToolReturnStateManagerLockerHub(info, toolDisplayCache, targetEmployee, preSelectedReturnTool);
        }

        protected override AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null)
        {
            return new ToolIssueStateManagerLockerHub(info, toolDisplayCache, preSelectedTools);
        }

        protected override VerificationStateManager GetVerificationStateManager(IDeviceInfo info)
        {
            return new VerificationStateManager(info);
        }

        protected override AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
        {
            return new ToolRestockStateManagerLockerHub(info, toolDisplayCache);
        }
    }
}
