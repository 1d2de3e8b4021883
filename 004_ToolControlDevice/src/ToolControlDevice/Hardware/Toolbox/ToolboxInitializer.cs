/*
 * Brings up the toolbox's lock board as one of the lock board initializers. CreateConnection hands
 * over the HAL's lock board link, and OnConnected asks that board for its lock state. The answer
 * ends the start through Finish. A failed read ends it with HardwareCommandFailed. Otherwise, an
 * unlocked box is first recorded in the lock status, and the result then depends only on whether
 * any camera calibration data is loaded.
 */
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  Starts the toolbox's lock board: connects to the board program, then reads whether the box is unlocked; the cameras'
    //  calibration (ToolboxHAL.CameraCalibrationDataSet) must be there
    public class ToolboxInitializer : AbstractLockBoardInitializer
    {
        private readonly ToolboxHAL mHal;

        public ToolboxInitializer(ToolboxHAL hal)
        {
            mHal = hal;
        }

        protected override string BoardName => mHal.HwInfo;
        protected override ConditionLocations Location => ConditionLocations.ToolboxInitializer;

        protected override ICommandExchanger CreateConnection()
        {
            return mHal.CreateLockBoard();
        }

        //------------------------------------------------------------------------------------------
        protected override void OnConnected()
        {
            // The answer arrives in this callback, and every path through it calls Finish exactly
            // once: either with the command failure or with the calibration check.
            mHal.LockBoard.SendCommandToDevice(new GetLockStateCommand((result, isLocked, chained) =>
            {
                if (result != CommandResults.Success)
                {
                    Finish(ConditionCodes.HardwareCommandFailed);
                    return;
                }
                if (!isLocked)
                {
                    // Only set on an unlocked answer and never cleared here, so a box found
                    // unlocked at start stays recorded even if it is locked afterwards.
                    mHal.LockStatusInterface.WasUnlockedAtStartupSticky = true;
                }
                // An empty calibration set fails the start even after a good lock read. For
                // example, Count 0 gives CameraCalibrationDataMissing and Count 3 gives Success.
                Finish(mHal.CameraCalibrationDataSet.Count > 0 ? ConditionCodes.Success : ConditionCodes.CameraCalibrationDataMissing);
            }));
        }
    }
}
