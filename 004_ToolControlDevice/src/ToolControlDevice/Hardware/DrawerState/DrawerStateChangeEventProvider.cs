/*
 * Keeps the latest drawer state taken from boxStatus hardware messages. Each message is parsed
 * into a DrawerStateChangeData, logged, stored in DrawerStateStatus and then passed to
 * DrawerStateChangedEvent subscribers.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.DrawerState
{
	public class DrawerStateChangeEventProvider : IDrawerStateChangeEventProvider, IHardwareMessageHandler
	{
		public DrawerStateChangeData DrawerStateStatus { get; private set; }

		public event Action<DrawerStateChangeData> DrawerStateChangedEvent;

		public DrawerStateChangeEventProvider()
		{
			// Starts with a default instance so DrawerStateStatus is not null before the first
			// boxStatus message arrives.
			DrawerStateStatus = new DrawerStateChangeData();
		}

		public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
		{
		    switch (command)
		    {
		        case HardwareCommands.boxStatus:
		            ProcessBoxStatusCommand(payload);
		            break;

			    default:
				    return false;
		    }

		    return true;
		}

		public void ProcessBoxStatusCommand(byte[] payload)
		{
			var dscd = new DrawerStateChangeData(payload);
			Log.Write(dscd.LogInfo());

			// The property is set before the event is raised, so a subscriber that reads
			// DrawerStateStatus sees the new value.
			DrawerStateStatus = dscd;
			DrawerStateChangedEvent?.Invoke(dscd);
		}

		public bool ReportErrorStateHandler(ReportErrorStateErrors error)
		{
			return false;
		}
	}
}
