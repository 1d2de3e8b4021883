// Stand-in for the RFID locker's battery-control board (door sensor and lock, batteries, system power), a device
// this repository does not hold: it sits on the far side of the locker's command link and answers the commands the
// locker's code sends from its own state. Its door reads closed, and locked until a LockBox command unlocks it.
using System.Threading.Tasks;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Stubs
{
    public class StandInBatteryControlBoard
    {
        private const byte DOOR_CLOSED = 0;

        private readonly object mLock = new object();
        private readonly CommandExchanger mLink;
        private Task mAnswering = Task.CompletedTask;
        private bool mUnlocked;

        //-----------------------------------------------------------------------------------
        public StandInBatteryControlBoard(CommandExchanger link)
        {
            mLink = link;
            mLink.MessageReceived += OnMessageReceived;
            mLink.StartConnecting();
        }

        //-----------------------------------------------------------------------------------
        //  Answered in order, off the sender's thread, as a board on a link does
        private void OnMessageReceived(HardwareCommands command, byte[] payload)
        {
            lock (mLock)
            {
                mAnswering = mAnswering.ContinueWith(t => Answer(command, payload));
            }
        }

        //-----------------------------------------------------------------------------------
        private void Answer(HardwareCommands command, byte[] payload)
        {
            switch (command)
            {
                case HardwareCommands.DoorStatus:
                    Respond(HardwareResponseCodes.Success);
                    SendDoorStatus();
                    break;
                case HardwareCommands.LockBox:
                    mUnlocked = payload.Length > 0 && payload[0] != 0;
                    Respond(HardwareResponseCodes.Success);
                    SendDoorStatus();
                    break;
                case HardwareCommands.SetPowerState:
                case HardwareCommands.BatteryEjectMode:
                    Respond(HardwareResponseCodes.Success);
                    break;
                case HardwareCommands.ResponseCmd:
                    break;
                default:
                    Respond(HardwareResponseCodes.BadCommand);
                    break;
            }
        }

        //-----------------------------------------------------------------------------------
        private void Respond(HardwareResponseCodes code)
        {
            mLink.CommandSend(HardwareCommands.ResponseCmd, new byte[] { (byte)HardwareResponseBoardIds.BatteryControlBoard, (byte)code });
        }

        //-----------------------------------------------------------------------------------
        private void SendDoorStatus()
        {
            mLink.CommandSend(HardwareCommands.DoorStatus, new byte[] { DOOR_CLOSED, (byte)(mUnlocked ? 1 : 0) });
        }
    }
}
