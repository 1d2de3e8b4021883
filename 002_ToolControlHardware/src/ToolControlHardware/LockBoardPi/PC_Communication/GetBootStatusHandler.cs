/*
 * Answers a boot status query with a fixed seven-byte report. The status value comes from the
 * constructor and the version and checksums from firmware constants, so the payload of the request
 * is ignored. Respond sends the report as ReportBootStatus rather than as a generic ResponseCmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class GetBootStatusHandler : ICommandHandler
    {
        private BootStatusResponse mResponse;

        //-----------------------------------------------------------------------------------------------------------------
        public bool BootModeSupport => true;

        //-----------------------------------------------------------------------------------------------------------------
        public GetBootStatusHandler(BootStatusResponse.BootModeStatusValues status)
        {
            // The same checksum constant is passed for both the calculated and the stored
            // checksum, so the two checksum fields of the report always carry equal values.
            mResponse = new BootStatusResponse(
                                status,
                                FirmwareConsts.LockBoardPiVersion,
                                FirmwareConsts.LockBoardPiCheckSum,
                                FirmwareConsts.LockBoardPiCheckSum);
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void ProcessData(byte[] data)
        {
        }

        //-----------------------------------------------------------------------------------------------------------------
        public string LogData() => string.Empty;

        //-----------------------------------------------------------------------------------------------------------------
        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // Byte layout: status, version byte 0, version byte 1, calculated checksum bytes 0 and
            // 1, then stored checksum bytes 0 and 1, seven bytes in all.
            var responseList = new List<byte>
            {
                (byte)mResponse.BootModeStatus,
                mResponse.Version.GetByte(0),
                mResponse.Version.GetByte(1),

                mResponse.CalculatedChecksum.GetByte(0),
                mResponse.CalculatedChecksum.GetByte(1),

                mResponse.StoredChecksum.GetByte(0),
                mResponse.StoredChecksum.GetByte(1)
            };

            // Sent directly with its own command code and the response's LogInfo text, not wrapped
            // by ResponseHandler, so no board id byte is prefixed.
            sendMessage(HardwareCommands.ReportBootStatus, responseList.ToArray(), mResponse.LogInfo());
        }
    }
}
