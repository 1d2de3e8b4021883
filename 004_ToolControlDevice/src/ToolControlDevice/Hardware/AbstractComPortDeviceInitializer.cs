/*
 * Finds the serial port on which a control board answers. Start runs on a background task, builds
 * a board executor for each port name and sends each one a test command. The first port whose
 * response is NONE becomes mControlBoard, and every other board is disposed. mPortSearchList,
 * mPortSearchComplete and mPortsAdded are shared between the port loop and the response handler,
 * so both take mPortSearchLock. A port that fails gets one retry before it is dropped.
 * FinishProcess reports status, calls OnInitSuccess or disposes the board, and then calls the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using GuiShared;
using GuiShared.Device.Hardware.Commands;
using GuiShared.ViewModels;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware
{
    public abstract class AbstractComPortDeviceInitializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Set only when a port answers with NONE; FinishProcess disposes it and sets it to null
        /// when the result is a failure.
        /// </summary>
        protected AbstractHardwareCommandExecutor mControlBoard;
        protected abstract AbstractHardwareCommandExecutor ConstructHardware(string portName);

        protected abstract void OnInitSuccess();

        private readonly List<PortSearchInfo> mPortSearchList = new List<PortSearchInfo>();
        private readonly object mPortSearchLock = new object();
        /// <summary>
        /// Once true, later test responses are ignored and the port loop stops creating boards.
        /// </summary>
        private bool mPortSearchComplete;
        /// <summary>
        /// Keeps the response handler from declaring failure while the loop may still add ports.
        /// For example, if port A fails twice before port B is added, the list is briefly empty,
        /// but the search goes on.
        /// </summary>
        private bool mPortsAdded;

        protected abstract ConditionLocations StartLocation { get; }
        private Action<ConditionInfo> mCallback;

        protected abstract ConditionLocations TestResponseLocation { get; }

        protected AbstractComPortDeviceInitializer()
        {
        }

        public void Start(Action<ConditionInfo> callback)
        {
            // Exceptions thrown in the background task come back as a ConditionInfo and are passed
            // to FinishProcess like any other result.
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(StartLocation, (ConditionInfo e) => { FinishProcess(e); },
                () =>
                {
                    mCallback = callback;
                    StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.ControlBoard);

                    // Get available port names
                    var portNames = SerialPort.GetPortNames();
                    // With no ports there is nothing to test, so the search fails at once with
                    // INVALID_PORT.
                    if (portNames.Length == 0)
                    {
                        FinishProcess(new ConditionInfo(ConditionCodes.INVALID_PORT, StartLocation, "no ports available"));
                        return;
                    }

                    foreach (var portName in portNames)
                    {
                        PortSearchInfo info = null;
                        try
                        {
                            info = new PortSearchInfo
                            {
                                Board = ConstructHardware(portName),
                                PortName = portName
                            };
                            lock (mPortSearchLock)
                            {
                                // If another port has already answered, this newly built board is
                                // disposed and no further ports are tried.
                                if (mPortSearchComplete)
                                {
                                    info.Board.Dispose();
                                    break;
                                }
                                mPortSearchList.Add(info);
                            }
                            // The command is sent outside the lock; the response handler takes the
                            // lock itself.
                            SendHardwareTestCommand(info, OnHardwareTestCommandResponse);
                        }
                        catch (Exception e)
                        {
                            Log.Write("Could not connect to port " + portName + ": " + e.Message);
                            if (info != null)
                            {
                                lock (mPortSearchLock)
                                {
                                    // Remove returns false if the response handler has already
                                    // dropped this entry, and in that case its board is not
                                    // disposed here.
                                    if (mPortSearchList.Remove(info))
                                    {
                                        DisposeBoard(info);
                                    }
                                }
                            }
                        }
                    }

                    lock (mPortSearchLock)
                    {
                        mPortsAdded = true;
                        // The check on mPortSearchComplete stops a second FinishProcess call when
                        // a port has already answered during the loop.
                        if (mPortSearchList.Count == 0 && !mPortSearchComplete)
                        {
                            // Nothing left, all ports have failed
                            mPortSearchComplete = true;
                            FinishProcess(new ConditionInfo(ConditionCodes.INVALID_PORT, StartLocation, "no response"));
                        }
                    }
                });
        }

        protected abstract void SendHardwareTestCommand(PortSearchInfo boardInfo,
            Action<ConditionCodes, PortSearchInfo> callback);

        /// <summary>
        /// Called once for each test command. The lock covers the whole method, so the decision to
        /// win, retry or drop a port is made on a consistent list.
        /// </summary>
        private void OnHardwareTestCommandResponse(ConditionCodes result, PortSearchInfo boardInfo)
        {
            lock (mPortSearchLock)
            {
                if (mPortSearchComplete)
                {
                    return;
                }

                if (result == ConditionCodes.NONE)
                {
                    // A port responded to this command, we are good to go
                    mPortSearchComplete = true;
                    
                    // Keep our working control board and clean up the rest
                    mControlBoard = boardInfo.Board;
                    // The winner is removed before the cleanup loop, so its board is not disposed
                    // with the rest.
                    mPortSearchList.Remove(boardInfo);

                    Log.Write($"Got response on port {boardInfo.PortName}");

                    // Clean up the rest
                    foreach (var info in mPortSearchList)
                    {
                        DisposeBoard(info);
                    }

                    mPortSearchList.Clear();
                    FinishProcess(new ConditionInfo(result, TestResponseLocation));
                }
                else
                {
                    // Each port gets two attempts: the first failure sets the flag and resends the
                    // command, and the second failure drops the port.
                    if (boardInfo.LastCommandFailed == false)
                    {
                        boardInfo.LastCommandFailed = true;
                        SendHardwareTestCommand(boardInfo, OnHardwareTestCommandResponse);
                    }
                    else
                    {
                        // This one is out for good
                        boardInfo.Board.Dispose();
                        boardInfo.Board = null;
                        mPortSearchList.Remove(boardInfo);
                        // Failure is reported only after the loop has added every port; otherwise
                        // other ports may still be added and answer.
                        if (mPortSearchList.Count == 0 && mPortsAdded)
                        {
                            // Nothing left, all ports have failed
                            mPortSearchComplete = true;
                            FinishProcess(new ConditionInfo(result, TestResponseLocation, "no response"));
                        }
                        // Just wait for any remaining command responses
                    }        
                }
            }
        }

        /// <summary>
        /// Exceptions thrown while disposing are logged, not thrown, and Board is set to null in
        /// either case.
        /// </summary>
        private static void DisposeBoard(PortSearchInfo info)
        {
            try
            {
                info.Board?.Dispose();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            info.Board = null;
        }

        private void FinishProcess(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.NONE)
            {
                OnInitSuccess();
                StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.ControlBoard + 
                                " " + LocalizedText.GUIStrings.Complete);
            }
            else
            {
                // NOTE - if we failed here, it means that the port was available, but the board didn't respond 
                //        properly.  This could mean that it is still in use by another process
                //        Log a message warning about this...
                Log.Write(Log.Type.ERROR, result.DevInfo());

                StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.ControlBoard +
                                " " + LocalizedText.GUIStrings.Failed + "\n" + result.DevInfo());

                // On failure, a board that is still held is disposed, and finally clears the field
                // even if Dispose throws.
                if (mControlBoard != null)
                {
                    try
                    {
                        mControlBoard.Dispose();
                    }
                    finally
                    {
                        mControlBoard = null;
                    }
                }
            }

            // Runs for success and failure alike, after the status text has been sent.
            mCallback?.Invoke(result);
        }

        /// <summary>
        /// One entry for each port being tried; Board is null once the port has been dropped or
        /// disposed.
        /// </summary>
        protected class PortSearchInfo
        {
            public AbstractHardwareCommandExecutor Board;
            public bool LastCommandFailed;
            public string PortName;
        }
    }
}
