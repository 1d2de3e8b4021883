/*
 * Runs a board on a serial port with 8 data bits, no parity and one stop bit, opened in the
 * constructor. Incoming bytes are copied under a lock into a 4096-byte circular buffer. The
 * subclass's SearchCircularBufferForValidPackets then works on the bytes between mGetIndex and
 * mPutIndex and passes packets on with BroadCastReceivedPacket. A failed send or closing the port
 * is reported as a disconnect through ConnectionChangedEvent.
 */
using System;
using System.IO.Ports;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    //  A board on a serial port: received bytes go into a circular buffer that the subclass searches
    //  for complete packets (SearchCircularBufferForValidPackets) and hands on with BroadCastReceivedPacket
    public abstract class AbstractSerialPortHardware<TCmd> : IHardwareInterface
    {
        protected const int mReadBufferSize = 4096;
        /// <summary>
        /// Masking wraps an index only because the size is a power of two: (4095 + 1) &amp; 4095 is
        /// 0.
        /// </summary>
        protected const int mBufferSizeBitMask = mReadBufferSize - 1;

        /// <summary>
        /// One slot always stays empty so that full can be told from empty, which means at most
        /// 4095 bytes are held.
        /// </summary>
        protected readonly byte[] mReadBuffer = new byte[mReadBufferSize];
        protected int mGetIndex;
        protected int mPutIndex;
        /// <summary>
        /// The count of unread bytes, recomputed after each receive.
        /// </summary>
        protected int mBufferedBytes;

        private readonly SerialPort mPort;
        private readonly string mDeviceName;
        private readonly ConditionLocations mLocation;
        private readonly object mReadLock = new object();

        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        public bool Connected => mPort.IsOpen;

        //------------------------------------------------------------------------------------------
        //  Opens the port at once: a port that cannot be opened throws
        protected AbstractSerialPortHardware(int baudRate, string comPortName, string deviceName, ConditionLocations location, bool dtrEnable)
        {
            mDeviceName = deviceName;
            mLocation = location;
            mPort = new SerialPort(comPortName, baudRate, Parity.None, 8, StopBits.One)
            {
                DtrEnable = dtrEnable
            };
            mPort.DataReceived += OnPortDataReceived;
            // No handler can be attached while the constructor runs, so this first open raises the
            // event to nobody; later calls find the port open and return.
            StartConnecting();
        }

        //------------------------------------------------------------------------------------------
        public void StartConnecting()
        {
            if (mPort.IsOpen)
            {
                return;
            }
            mPort.Open();
            Log.Write($"{mDeviceName}: opened {mPort.PortName}");
            ConnectionChangedEvent?.Invoke(this, true);
        }

        //------------------------------------------------------------------------------------------
        public void CommandSend(HardwareCommands command, byte[] data)
        {
            try
            {
                mPort.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                // A failed write is logged and reported as a disconnect instead of being thrown.
                Log.Write(Log.Type.Error, $"{mDeviceName} ({mLocation}): send on {mPort.PortName} failed: {e.Message}");
                ConnectionChangedEvent?.Invoke(this, false);
            }
        }

        //------------------------------------------------------------------------------------------
        protected abstract void SearchCircularBufferForValidPackets();

        //------------------------------------------------------------------------------------------
        protected void BroadCastReceivedPacket(HardwareCommands command, byte[] payload)
        {
            MessageReceived?.Invoke(command, payload);
        }

        //------------------------------------------------------------------------------------------
        private void OnPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // The lock keeps two receive callbacks from moving mPutIndex at once; the
                // subclass's search also runs inside it.
                lock (mReadLock)
                {
                    int count = mPort.BytesToRead;
                    var bytes = new byte[count];
                    // Read can return fewer bytes than asked for, so count is reset to the number
                    // that arrived.
                    count = mPort.Read(bytes, 0, count);
                    for (int i = 0; i < count; i++)
                    {
                        // The buffer is full when the next put slot is the get slot; the rest of
                        // this read is dropped.
                        if (((mPutIndex + 1) & mBufferSizeBitMask) == mGetIndex)
                        {
                            Log.Write(Log.Type.Error, $"{mDeviceName}: receive buffer full, {count - i} bytes dropped");
                            break;
                        }
                        mReadBuffer[mPutIndex] = bytes[i];
                        mPutIndex = (mPutIndex + 1) & mBufferSizeBitMask;
                    }
                    // Masking handles the wrap: with put at 10 and get at 4090, (10 - 4090) & 4095
                    // is 16.
                    mBufferedBytes = (mPutIndex - mGetIndex) & mBufferSizeBitMask;
                    SearchCircularBufferForValidPackets();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, so none escapes into the port's event thread.
                Log.Write(ex);
            }
        }

        //------------------------------------------------------------------------------------------
        public void Dispose()
        {
            // Unhooked first, so no receive is processed while the port closes; the disconnect
            // event is raised only if the port was open.
            mPort.DataReceived -= OnPortDataReceived;
            if (mPort.IsOpen)
            {
                mPort.Close();
                ConnectionChangedEvent?.Invoke(this, false);
            }
            mPort.Dispose();
        }
    }
}
