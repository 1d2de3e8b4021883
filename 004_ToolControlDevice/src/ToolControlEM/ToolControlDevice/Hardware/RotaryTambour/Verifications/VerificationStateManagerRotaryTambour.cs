/*
 * Adapts the shared verification flow to a rotary tambour. When a target compartment was opened
 * and is not a flex hub compartment, both door steps build a BinFetchAndAccess for that address
 * and start it in place of the base handling. The two steps differ only in their prompt text. The
 * fetch result goes back into the base flow through NextTask, and in every other case the base
 * class handles the door step.
 */
using GuiShared;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.RotaryTambour.Operations;

namespace ToolControlDevice.Hardware.RotaryTambour.Verifications
{
    public class VerificationStateManagerRotaryTambour : VerificationStateManager
    {
        /// <summary>
        /// The hardware that each BinFetchAndAccess operation drives.
        /// </summary>
        readonly RotaryTambourHardware mHardware;

        public VerificationStateManagerRotaryTambour(RotaryTambourHardware hw, IDeviceInfo info) : base(info)
        {
            mHardware = hw;
        }

        protected override bool CheckForUnexpectedOpenDoorsAtStart
        {
            get
            {
                // Returns the base value unchanged.
                return base.CheckForUnexpectedOpenDoorsAtStart;
            }
        }

        protected override void HardwareSpecificDoorOpen()
        {
            // All three conditions are needed: a compartment was opened, a target address is set,
            // and it is not a flex hub number. For example, a null address goes straight to the
            // base handling.
            if (mCompartmentWasOpened && mTargetCompartmentAddress.HasValue && !WcfCompartment.IsCompartmentNumberFlexHub(mTargetCompartmentAddress.Value))
            {
                var rotaryTambourBin = new RotaryTambourBin(mTargetCompartmentAddress.Value);
                var fetchAndAccess = new BinFetchAndAccess(mInfo, mHardware, rotaryTambourBin, OnBinFetcherResult, "*Remove tool and close door");
                fetchAndAccess.Start();
                // Returning here keeps the base handling from running alongside the fetch that was
                // just started.
                return;
            }
            base.HardwareSpecificDoorOpen();
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            // Resumes the base verification sequence with the fetch result; the second argument is
            // always true here.
            NextTask(info, true);
        }

        protected override void HardwareSpecificDoorOpenAndClose()
        {
            if (mCompartmentWasOpened && mTargetCompartmentAddress.HasValue && !WcfCompartment.IsCompartmentNumberFlexHub(mTargetCompartmentAddress.Value))
            {
                var rotaryTambourBin = new RotaryTambourBin(mTargetCompartmentAddress.Value);
                // The prompt asks the user to return the tool, where the door-open step asks them
                // to remove it.
                var fetchAndAccess = new BinFetchAndAccess(mInfo, mHardware, rotaryTambourBin, OnBinFetcherResult, "*Return tool and close door");
                fetchAndAccess.Start();
            }
            else
                base.HardwareSpecificDoorOpenAndClose();
        }
    }
}
