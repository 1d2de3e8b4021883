/*
 * Turns the raw byte chunks from a HardwareSocket into whole command messages and sends commands
 * over it. Subclasses create the socket and hand it to AtSocketCreated, which subscribes to its
 * connection and data events. OnSocketDataReceived then parses a little-endian header, made of a
 * 2-byte command and a 4-byte payload length, followed by the payload, and raises MessageReceived
 * once per message. TCP chunks need not line up with messages, so a partly received header is kept
 * in mPendingHeaderBytes and a partly received payload in mCurrentDataSet between calls.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.Communication.Sockets
{
    public abstract class HardwareSocketInterface : ICommandExchanger, IDisposable
    {
        /// <summary>
        /// Holds a message whose header has been parsed but whose payload is still arriving.
        /// PayloadBytesRead stays below PayloadSize until the message is complete and the set is
        /// discarded.
        /// </summary>
        private class CurrentDataSet
        {
            public HardwareCommands Command;

            public int PayloadSize;
            public int PayloadBytesRead;
            public byte[] Payload;

            public CurrentDataSet(HardwareCommands command, int commandPayloadSize)
            {
                Command = command;
                PayloadSize = commandPayloadSize;
                Payload = new byte[PayloadSize];
                PayloadBytesRead = 0;
            }
        }

        protected HardwareSocket mHardwareSocket;

        private CurrentDataSet mCurrentDataSet;

        private byte[] mPendingHeaderBytes;

        public event Action<HardwareCommands, byte[]> MessageReceived;

        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        public bool Connected => mHardwareSocket?.Connected ?? false;

        /// <summary>
        /// Must run before StartConnecting, CommandSend or Dispose, all of which use
        /// mHardwareSocket.
        /// </summary>
        protected void AtSocketCreated(HardwareSocket socket)
        {
            mHardwareSocket = socket;
            mHardwareSocket.ConnectionChangedEvent += OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived += OnSocketDataReceived;
        }

        #region ICommandExchanger

        public abstract void StartConnecting();

        public void Dispose()
        {
            // Unsubscribing before disposing stops events from the closing socket reaching this
            // instance.
            mHardwareSocket.ConnectionChangedEvent -= OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived -= OnSocketDataReceived;
            mHardwareSocket.Dispose();
            mHardwareSocket = null;
        }

        private void OnHardwareSocketConnectionChanged(bool connected)
        {
            // Passes this instance along so one handler can tell several exchangers apart.
            ConnectionChangedEvent?.Invoke(this, connected);
        }

        public void CommandSend(HardwareCommands command, byte[] data)
        {
            // EE_CommandWrapper builds the framed outgoing buffer from the command and data.
            mHardwareSocket.Send(EE_CommandWrapper.CreateEECommand(command, data));
        }

        #endregion ICommandExchanger

        #region Data Receipt

        private void OnSocketDataReceived(byte[] data)
        {
            try {
                // Leftover header bytes from the previous chunk are prepended so the header can be
                // parsed whole.
                if (mPendingHeaderBytes != null) {
                    var combined = new byte[mPendingHeaderBytes.Length + data.Length];
                    Array.Copy(mPendingHeaderBytes, 0, combined, 0, mPendingHeaderBytes.Length);
                    Array.Copy(data, 0, combined, mPendingHeaderBytes.Length, data.Length);
                    data = combined;
                    mPendingHeaderBytes = null;
                }
                int dataReadOffset = 0;
                while (dataReadOffset < data.Length) {
                    if (mCurrentDataSet != null) {
                        int payloadBytesRemaining = mCurrentDataSet.PayloadSize - mCurrentDataSet.PayloadBytesRead;
                        // Example: a 10-byte payload with 4 bytes already read needs 6 more. Given
                        // an 8-byte chunk, 6 bytes complete the message, and the loop continues
                        // with the remaining 2 bytes as the start of the next header.
                        if (payloadBytesRemaining <= (data.Length - dataReadOffset)) {
                            int bytesToCopy = payloadBytesRemaining;
                            Array.Copy(data, dataReadOffset, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToCopy);
                            mCurrentDataSet.PayloadBytesRead += bytesToCopy;
                            dataReadOffset += bytesToCopy;
                            MessageReceived?.Invoke(mCurrentDataSet.Command, mCurrentDataSet.Payload);
                            mCurrentDataSet = null;
                        } else {
                            int bytesToCopy = (data.Length - dataReadOffset);
                            Array.Copy(data, dataReadOffset, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToCopy);
                            mCurrentDataSet.PayloadBytesRead += bytesToCopy;
                            dataReadOffset += bytesToCopy;
                        }
                    } else {
                        // Fewer bytes than a header are kept for the next chunk rather than
                        // parsed.
                        if ((data.Length - dataReadOffset) < EE_CommandWrapper.HEADER_SIZE) {
                            mPendingHeaderBytes = new byte[data.Length - dataReadOffset];
                            Array.Copy(data, dataReadOffset, mPendingHeaderBytes, 0, mPendingHeaderBytes.Length);
                            break;
                        }
                        // Example: header bytes 05 00 0A 00 00 00 give command 5 and a 10-byte
                        // payload.
                        int command = data[dataReadOffset++];
                        command |= data[dataReadOffset++] << 8;
                        int payloadSize = data[dataReadOffset++];
                        payloadSize |= data[dataReadOffset++] << 8;
                        payloadSize |= data[dataReadOffset++] << 16;
                        payloadSize |= data[dataReadOffset++] << 24;
                        // A zero length completes at once with an empty payload. A length whose
                        // top byte is 0x80 or above comes out negative, so the array allocation
                        // throws and the catch below drops the rest of the chunk.
                        if (payloadSize <= (data.Length - dataReadOffset)) {
                            var payload = new byte[payloadSize];
                            Array.Copy(data, dataReadOffset, payload, 0, payloadSize);
                            MessageReceived?.Invoke((HardwareCommands) command, payload);
                            dataReadOffset += payloadSize;
                        } else {
                            int bytesToCopy = (data.Length - dataReadOffset);
                            mCurrentDataSet = new CurrentDataSet((HardwareCommands) command, payloadSize);
                            Array.Copy(data, dataReadOffset, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToCopy);
                            mCurrentDataSet.PayloadBytesRead += bytesToCopy;
                            dataReadOffset += bytesToCopy;
                        }
                    }
                }
            } catch (Exception ex) {
                // Any exception, including one from a MessageReceived subscriber, drops the
                // unparsed rest of this chunk and leaves the framing state as it was at the
                // failure.
                Common.Log.Write(ex);
            }
        }
        #endregion
    }
}
