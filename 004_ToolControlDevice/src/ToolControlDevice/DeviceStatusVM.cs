/*
 * Keeps the list of statuses set on the device's own tool and reports an alert while any exist.
 * The list is loaded from the database at construction and reloaded whenever a ToolUpdateEvent
 * names the device's tool; the optional callback runs after each reload. The launch command opens
 * the tool overlay for the device's status. Dispose must be called to drop the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
    //  The statuses set on the device's own tool (service disconnected, initialize failure...): alerted while one is set;
    //  the launch command opens the device's tool on its status tab
    public class DeviceStatusVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Func<bool> mAllowLaunchCallback;
        private readonly Action mStatusChangedCallback;
        private List<WcfToolStatus> mStatuses = new List<WcfToolStatus>();

        public DeviceStatusVM(IDeviceInfo info, Func<bool> allowLaunchCallback, ConditionLocations location, Action statusChangedCallback = null)
        {
            mDeviceInfo = info;
            mAllowLaunchCallback = allowLaunchCallback;
            mStatusChangedCallback = statusChangedCallback;

            // The command can run only while a status is set, the device has a tool ID, and the
            // allow callback, if given, returns true.
            LaunchCommand = new AdvancedCommand(info.ErrorHandlerFactory, location, HandlerType.OverlayDialog, true)
            {
                ExecuteDelegate = x => new CommitToolOverlayVM(mDeviceInfo, mDeviceInfo.CurrentEmployee, mDeviceInfo.Device.ToolId, forDeviceStatus: true).Launch(),
                CanExecuteDelegate = x => IsDeviceStatusAlerted && mDeviceInfo.Device?.ToolId != null && (mAllowLaunchCallback?.Invoke() ?? true)
            };

            // Loaded before subscribing, so the first state comes from the database instead of
            // waiting for an update.
            Refresh();
            // Updates arrive on a background thread, so Refresh, its property changes and the
            // callback run there.
            mDeviceInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);
        }

        public ICommand LaunchCommand { get; }

        public bool IsDeviceStatusAlerted => mStatuses.Count > 0;

        public List<WcfToolStatus> Statuses => mStatuses;

        private void OnToolUpdate(List<int> toolIds)
        {
            // Updates for other tools are ignored; the callback runs only after a reload, so it
            // sees the new Statuses.
            if (mDeviceInfo.Device?.ToolId is int toolId && toolIds != null && toolIds.Contains(toolId))
            {
                Refresh();
                mStatusChangedCallback?.Invoke();
            }
        }

        private void Refresh()
        {
            // Without a tool ID the previous list is kept (empty at start), and both property
            // changes are still raised.
            if (mDeviceInfo.Device?.ToolId is int toolId)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    mStatuses = new WcfToolStatusGetter(dbConnection).FilterByToolId(toolId);
                }
            }
            OnPropertyChanged(nameof(Statuses));
            OnPropertyChanged(nameof(IsDeviceStatusAlerted));
        }

        public void Dispose()
        {
            mDeviceInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
        }
    }
}
