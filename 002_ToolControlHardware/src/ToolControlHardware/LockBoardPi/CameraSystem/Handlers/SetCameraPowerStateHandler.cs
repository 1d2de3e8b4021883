/*
 * Applies a camera power command to a CameraManager. ProcessData reads the mode from the first
 * byte and the camera number from the second, LogData describes them, and Execute turns sleep, on
 * or off into manager calls and a response code. Respond calls Execute itself, so using both
 * applies the change twice.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.CameraSystem
{
    public class SetCameraPowerStateHandler : ICommandHandler
    {
        private readonly CameraManager mManager;
        private SetCameraPowerStateDataFields.SetCameraPowerStateMode mMode;
        private int mCamNum;

        //Don't apply cam state change at boot
        public bool BootModeSupport => false;

        public SetCameraPowerStateHandler(CameraManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Needs at least two bytes; a shorter array throws here.
            mMode = (SetCameraPowerStateDataFields.SetCameraPowerStateMode) data[0];
            mCamNum = data[1];
        }

        public string LogData()
        {
            if (mCamNum == SetCameraPowerStateDataFields.APPLY_TO_ALL_CAMERAS)
                return string.Format("{0}={1}; {2}={3};", nameof(mMode), mMode, nameof(mCamNum), "APPLY_TO_ALL_CAMERAS");
            return string.Format("{0}={1}; {2}={3};", nameof(mMode), mMode, nameof(mCamNum), mCamNum);
        }

        public HardwareResponseCodes Execute()
        {
            var response = HardwareResponseCodes.Success;
            switch (mMode) {
            case SetCameraPowerStateDataFields.SetCameraPowerStateMode.Sleep:
                // Sleep reports nothing back, so this case always returns Success.
                mManager.Sleep();
                break;

            case SetCameraPowerStateDataFields.SetCameraPowerStateMode.On:
                response = SetCamera(true, mCamNum);
                break;

            case SetCameraPowerStateDataFields.SetCameraPowerStateMode.Off:
                response = SetCamera(false, mCamNum);
                break;

            default:
                // Any mode value other than the three handled gives BadData without touching the
                // cameras.
                response = HardwareResponseCodes.BadData;
                break;
            }
            return response;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            var responder = new ResponseHandler(Execute(), null);
            responder.Respond(sendMessage);
        }

        private HardwareResponseCodes SetCamera(bool isOn, int camNum)
        {
            var response = HardwareResponseCodes.Success;
            if (camNum == SetCameraPowerStateDataFields.APPLY_TO_ALL_CAMERAS)
                mManager.SetAllCameras(isOn);
            else {
                // A camera number outside 1 to the camera count makes SetCamera return false,
                // which is reported as BadData with no camera changed.
                if (!mManager.SetCamera(isOn, camNum))
                    response = HardwareResponseCodes.BadData;
            }
            return response;
        }
    }
}
