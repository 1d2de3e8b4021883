/*
 * Wraps one TCP socket that either listens for a single incoming client or connects out to a fixed
 * endpoint, then streams received bytes to subscribers. StartConnecting picks the accept or the
 * connect path, and either completion callback starts a receive loop. In that loop SocketRead arms
 * one asynchronous receive, and OnSocketDataReceived copies the bytes out, raises DataReceived and
 * arms the next receive. The socket fields are shared between the caller's thread and the
 * asynchronous callbacks. A peer close or a socket error tears the connection down and raises
 * ConnectionChangedEvent with false, and the owner must call StartConnecting again to get a new
 * connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Common;

namespace ToolControlHardware.Communication.Sockets
{
    public class HardwareSocket
    {
        private string mIdentifier;
        private Socket mListenerSocket;
        private Socket mSocket;
        private readonly IPEndPoint mSocketEndPoint;
        private int mReceiveBufferSize;
        /// <summary>
        /// Allocated once and reused by every receive, which is why OnSocketDataReceived copies
        /// each chunk out before handing it on.
        /// </summary>
        private byte[] mReceiveBuffer;
        private bool mIsServer;
        /// <summary>
        /// True while an accept or connect is outstanding; both completion callbacks clear it
        /// first.
        /// </summary>
        private bool mMakingConnection;
        private readonly bool mLogTxRx;

        public event Action<byte[]> DataReceived;

        public event Action<bool> ConnectionChangedEvent;

        /// <summary>
        /// False when no socket exists yet or after CloseSocket has cleared it.
        /// </summary>
        public bool Connected => mSocket?.Connected ?? false;

        public HardwareSocket(string identity, string IpAddress, int port, int receiveBufferSize, bool isServer = true, bool logTX_RX = false)
        {
            mIdentifier = identity;
            mLogTxRx = logTX_RX;
            mReceiveBufferSize = receiveBufferSize;
            mReceiveBuffer = new byte[receiveBufferSize];
            mIsServer = isServer;
            // IPAddress.Parse throws on a malformed address string, so a bad address fails here
            // rather than at connect time.
            mSocketEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), port);
        }

        public void Dispose()
        {
            if (mSocket != null && mSocket.Connected) {
                mSocket.Shutdown(SocketShutdown.Both);
                mSocket.Close();
                mSocket = null;
            }
            // Closing the listener makes an outstanding BeginAccept complete, and OnAcceptComplete
            // handles the resulting ObjectDisposedException by clearing mListenerSocket.
            if (mListenerSocket != null)
                mListenerSocket.Close();
        }

        #region Connection

        public void StartConnecting()
        {
            if (mIsServer)
                BeginListening();
            else
                BeginConnecting();
        }

        private void BeginConnecting()
        {
            if (!Connected) {
                // A second call while an attempt is still outstanding abandons it. Closing the
                // socket makes EndConnect in OnConnectComplete throw, which logs, clears
                // mMakingConnection and reports false, so a further call then starts a fresh
                // attempt.
                if (mSocket != null && mMakingConnection)
                    //assume fail
                    mSocket.Close();
                else {
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {
                        Blocking = false
                    };
                    mMakingConnection = true;

                    // The socket itself is passed as the async state so the callback finishes the
                    // attempt on the socket it was started on.
                    mSocket.BeginConnect(mSocketEndPoint, OnConnectComplete, mSocket);
                }
            }
        }

        private void OnConnectComplete(IAsyncResult iar)
        {
            bool connected = false;
            try {
                mMakingConnection = false;
                mSocket = (Socket) iar.AsyncState;
                mSocket.EndConnect(iar);
                connected = mSocket.Connected;
                if (connected)
                    SocketRead();
            } catch (Exception e) {
                Log.Write(string.Format("{0}: {1}", mIdentifier, e));
            }
            // Raised on every completion, success or failure, unlike the server path, which
            // reports only successful accepts.
            ConnectionChangedEvent?.Invoke(connected);
        }

        private void BeginListening()
        {
            if (mListenerSocket == null) {
                mListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {
                    ExclusiveAddressUse = false
                };

                mListenerSocket.Bind(mSocketEndPoint);
                // The listener is created once and kept; later calls only re-arm accepting.
                mListenerSocket.Listen(100);
                mListenerSocket.LingerState = new LingerOption(false, 0);
            }

            // Only one client is served, because accepting starts only while no socket is held.
            // ResetConnection does not re-arm the accept, so a new client after a disconnect needs
            // another StartConnecting.
            if (mSocket == null) {
                mMakingConnection = true;
                mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
            }
        }

        private void OnAcceptComplete(IAsyncResult iar)
        {
            bool connected = false;
            try {
                mMakingConnection = false;
                mSocket = mListenerSocket.EndAccept(iar);
                if (mSocket != null)
                    connected = mSocket.Connected;

                // If the accepted socket is not connected, the accept is re-armed without raising
                // any event.
                if (connected) {
                    SocketRead();
                    ConnectionChangedEvent?.Invoke(connected);
                } else
                    mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
            } catch (ObjectDisposedException) {
                //We've been shut dowm!
                //(from mListenerSocket.EndAccept(iar))
                Log.Write("debug - expected objectdisposedexception");
                // Clearing the field lets a later BeginListening build a new listener.
                mListenerSocket = null;
            } catch (Exception e) {
                Log.Write(string.Format("{0}: {1}", mIdentifier, e));
            }
        }
        #endregion

        public void Send(byte[] buffer)
        {
            if (mLogTxRx)
                Log.Write(string.Format("{0} TX: {1}", mIdentifier, BitConverter.ToString(buffer)));
            // Requires an established socket; mSocket is null before a connection and after
            // ResetConnection.
            mSocket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSocketSendComplete, null);
        }

        private void OnSocketSendComplete(IAsyncResult result)
        {
            try {
                // The socket may have been reset between BeginSend and this callback, hence the
                // null check.
                if (mSocket != null)
                    mSocket.EndSend(result);
            } catch (Exception e) {
                Log.Write(string.Format("{0}: {1}", mIdentifier, e));
            }
        }

        #region Data receipt

        private void SocketRead()
        {
            // This check also ends the receive loop after a local close, since
            // OnSocketDataReceived re-arms through here and mSocket is then null or disconnected.
            if (mSocket?.Connected ?? false)
                mSocket.BeginReceive(mReceiveBuffer, 0, mReceiveBufferSize, SocketFlags.None, OnSocketDataReceived, null);
        }

        private void OnSocketDataReceived(IAsyncResult result)
        {
            bool doContinueReading = false;
            try {
                int bytesRead = mSocket.EndReceive(result);
                // A zero-byte read means the peer closed its side.
                if (bytesRead == 0) {
                    Log.Write(mIdentifier + ": closed our socket nicely.");
                    ResetConnection();
                    ConnectionChangedEvent?.Invoke(false);
                } else {
                    doContinueReading = true;
                    var data = new byte[bytesRead];
                    // Example: a 512-byte buffer that received 7 bytes yields a new 7-byte array,
                    // independent of the shared buffer that the next receive overwrites.
                    Array.Copy(mReceiveBuffer, data, bytesRead);
                    if (mLogTxRx)
                        Log.Write(string.Format("{0} RX: {1}", mIdentifier, BitConverter.ToString(data)));
                    // Subscribers run on the receive callback thread before the next receive is
                    // armed, so chunks reach them one at a time and in order.
                    DataReceived?.Invoke(data);
                }
            } catch (SocketException se) {
                Log.Write(string.Format("{0}: {1}", mIdentifier, se));
                // This only adds an extra log line; every socket error is handled the same way
                // below.
                if (se.ErrorCode == 10054)
                    Log.Write("got that error code");

                ResetConnection();
                ConnectionChangedEvent?.Invoke(false);
            } catch (Exception ex) {
                Log.Write(string.Format("{0}: {1}", mIdentifier, ex));
                // Other exceptions, including ones thrown by DataReceived subscribers, are logged
                // and reading carries on.
                doContinueReading = true;
            } finally {
                if (doContinueReading)
                    SocketRead();
            }
        }

        public void ResetConnection()
        {
            // A listener being present marks server mode, where a connected socket is shut down
            // before closing; in client mode the socket is only closed.
            if (mListenerSocket != null) {
                if (mSocket.Connected)
                    mSocket.Shutdown(SocketShutdown.Both);
                CloseSocket();
            } else
                CloseSocket();
        }

        private void CloseSocket()
        {
            mSocket?.Close();
            mSocket = null;
        }
        #endregion
    }
}
