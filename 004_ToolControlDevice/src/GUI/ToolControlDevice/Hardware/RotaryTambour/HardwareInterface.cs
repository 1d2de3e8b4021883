using System;
using System.IO.Ports;
using Common;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    //Base Layer that receives raw data from hardware.  
    //The AbstractSerialPortHardware class does most of the heavy lift here.
    internal class HardwareInterface : AbstractSerialPortHardware<HardwareCommands>
    {
        /// <summary>
        /// The baud rate is fixed at 9600; only the port name varies between instances.
        /// </summary>
        public HardwareInterface(string comPortName) : base(9600, comPortName, "Rotary Tambour Control Board", ConditionLocations.RotaryTambour_HardwareInterface, false)
        {
        }

        //<>The Rotary Tambour uses ASCII over RS232 not CMM so it needs a different data collection routine<>
        protected override void SearchCircularBufferForValidPackets()
        {
            int bytesSinceLastMessage = 0; // number of bytes collected for the current message
            int messageStartIndex = mGetIndex; // used to keep track of the start of a new message

            const int endOfMessageMask = 0x7F;
            const byte endOfMessageByte = 0x0D;
            const int stripMsbMask = 0x7F;

            // The & wrap matches the mReadBufferSize-based copy below only if the mask is buffer
            // size minus one, so the buffer size must be a power of two.
            for(int i = mGetIndex; i != mPutIndex; i = (i + 1) & mBufferSizeBitMask)
            {
                // The high bit is ignored when looking for the terminator, so 0x8D ends a message
                // just as 0x0D does (0x8D & 0x7F = 0x0D).
                int byteInBuffer = (int)(mReadBuffer[i] & endOfMessageMask);
                // The count includes the terminator, so each extracted message keeps its trailing
                // 0x0D; RotaryTambourControlBoard trims it off.
                bytesSinceLastMessage++;
                if(byteInBuffer == endOfMessageByte)
                {
                    // Let's extract this new message!
                    byte[] msgBytes = new byte[bytesSinceLastMessage];
                    if(bytesSinceLastMessage > 0)
                    {
                        // it will be in two parts if the message straddles cirular buffer boundary
                        int sourceIndex = messageStartIndex, destinationIndex = 0;

//making sure the data wraps around the circular buffer <>properly<>
                        if(sourceIndex > i)
                        {
                            System.Array.Copy(mReadBuffer, sourceIndex, msgBytes, destinationIndex, mReadBufferSize - sourceIndex);
                            destinationIndex = mReadBufferSize - sourceIndex;
                            sourceIndex = 0;
                            bytesSinceLastMessage -= destinationIndex;
                        }
                        System.Array.Copy(mReadBuffer, sourceIndex, msgBytes, destinationIndex, bytesSinceLastMessage);
                    }

                    // Redo it without the MSBs - we don't want them, they were 
                    // just used to mark valid packet start and end
                    for(int idx = 0; idx < msgBytes.Length; idx++)
                    {
                        msgBytes[idx] = (byte)(msgBytes[idx] & stripMsbMask);
                    }

                    // Every terminated message goes out as RotaryControlResponse whatever its
                    // text; the control board tells spontaneous messages from replies.
                    base.BroadCastReceivedPacket(HardwareCommands.RotaryControlResponse, msgBytes);

                    messageStartIndex = (i + 1) & mBufferSizeBitMask; // next message starts
                    bytesSinceLastMessage = 0;
                    // Only complete messages advance the get index; bytes after the last
                    // terminator stay buffered for the next call.
                    mGetIndex = (i + 1) & mBufferSizeBitMask;
                    mBufferedBytes = (mPutIndex - 1 - mGetIndex) & mBufferSizeBitMask;

                }
            }

        }

    } // end of class HardwareInterface
}
