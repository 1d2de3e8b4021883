/*
 * Builds the generic ResponseCmd reply used for acknowledgements and errors, both by other
 * handlers and by the communication manager. Every payload starts with the LockBoard board id and
 * the response code, followed by optional extra bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class ResponseHandler : ICommandHandler
    {
        //-----------------------------------------------------------------------------------------------------------------
        private readonly HardwareResponseCodes mCode;
        /// <summary>
        /// Being const, every reply from this class identifies the LockBoard, whatever code or data
        /// it carries.
        /// </summary>
        private const HardwareResponseBoardIds mBoardId = HardwareResponseBoardIds.LockBoard;
        private readonly byte[] mData;

        //-------------------------------------------------------------------------------
        public bool BootModeSupport => true;

        //-----------------------------------------------------------------------------------------------------------------
        public ResponseHandler(HardwareResponseCodes code, byte[] data = null)
        {
            // The data array is stored as given, so it is read only when Respond appends it.
            mCode = code;
            mData = data;
        }

        //-------------------------------------------------------------------------------
        public void ProcessData(byte[] b)
        {
        }

        //-------------------------------------------------------------------------------
        public string LogData() => string.Empty;

        //-------------------------------------------------------------------------------
        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // Example: code Success with data {0x10, 0x20} gives the payload [LockBoard, Success,
            // 0x10, 0x20]; with data null it is just [LockBoard, Success].
            List<byte> data = new List<byte> { (byte)mBoardId, (byte)mCode };
            if (mData != null)
            {
                data.AddRange(mData);
            }
            // The log text shows only the board id and the code, not the extra data bytes.
            sendMessage(HardwareCommands.ResponseCmd, data.ToArray(), LogInfo());
        }

        //-----------------------------------------------------------------------------------------------------------------
        private string LogInfo()
        {
            // nameof gives the field names, so Success produces "mBoardId=LockBoard;
            // mCode=Success".
            return $"{nameof(mBoardId)}={mBoardId}; {nameof(mCode)}={mCode}";
        }
    }
}
