/*
 * Claims BoxStatusChange messages. Each payload is parsed into DrawerStateChangeData, stored as
 * the latest DrawerStateStatus, and then announced through DrawerStateChangedEvent. Before any
 * message arrives, DrawerStateStatus holds a default-constructed instance, not null.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.DrawerState
{
    public class DrawerStateChangeEventProvider : IDrawerStateChangeEventProvider, IHardwareMessageHandler
    {
        public DrawerStateChangeData DrawerStateStatus
        {
            get;
            private set;
        }
        public event Action<DrawerStateChangeData> DrawerStateChangedEvent;

        public DrawerStateChangeEventProvider()
        {
            DrawerStateStatus = new DrawerStateChangeData();
        }

        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            // Returning true for BoxStatusChange keeps the executor from also passing it to its
            // own ProcessResponse.
            if (command == HardwareCommands.BoxStatusChange) { ProcessBoxStatusCommand(payload); }
            else { return false; }
            return true;
        }

        public void ProcessBoxStatusCommand(byte[] payload)
        {
            var data = new DrawerStateChangeData(payload);
            Log.Write(data.LogInfo());
            // Stored before the event is raised, so handlers that read DrawerStateStatus see the
            // new data.
            DrawerStateStatus = data;
            DrawerStateChangedEvent?.Invoke(data);
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            return false;
        }
    }
}
