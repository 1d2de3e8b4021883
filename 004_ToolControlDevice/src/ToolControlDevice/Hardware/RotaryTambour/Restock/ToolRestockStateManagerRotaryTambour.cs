/*
 * Restocks bins on a rotary tambour device and hands flex hub compartments to the locker-hub
 * restock flow. For tambour compartments it runs the door transaction with the given status screen
 * and turns its result into a condition. Only the close-door instruction and cancel are answered
 * with a message by the error callback.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlHardware;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Restock
{
    public class ToolRestockStateManagerRotaryTambour : ToolRestockStateManagerLockerHub
    {
        public ToolRestockStateManagerRotaryTambour(IDeviceInfo info, ToolDisplayCache toolDisplayCache, RotaryTambourHardware hardware) : base(info, toolDisplayCache)
        {
            mHardware = hardware;
        }

        /// <summary>
        /// No compartment check is made here, so both tambour and flex hub compartments offer only
        /// the close-door instruction.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.InstructedToCloseDoor };
        }

        protected override ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress))
            {
                return base.RestockBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
            }
            // Only the transaction's result is kept. No tambour image setting is passed, so no
            // post-commit callback is held, unlike issue and return.
            var diagResult = TambourOperations.DoorTransactionWaitForResult(compartmentAddress, mInfo, mHardware, mDiagnosticsHandler, statusConfirmVM, (reason) =>
            {
                // Both reasons show the same overlay, telling the user to close the door without
                // stocking the item.
                if (reason == FxDoorOperationCancelReasons.InstructedToCloseDoor || reason == FxDoorOperationCancelReasons.CancelOperation)
                {
                    new MessageOverlayVM("*Close door without stocking item", mInfo, null).Launch();
                }
                else
                {
                    throw new NotImplementedException(reason.ToString());
                }
            }).Result;
            return new ConditionInfo(diagResult, ConditionLocations.TCT_Hw_Rt_ToolReturnStateManagerRotaryTambour);
        }

        private readonly RotaryTambourHardware mHardware;
    }
}
