/*
 * Event types for the device program's service connection, diagnostics, licence, sound, shutdown,
 * operating mode, window reinit, login and scan traffic. Each is defined only by its payload type.
 */
using System;
using Common.EventAggregator.Events;
using GuiShared.Diagnostics;
using GuiShared.Device.Login;
using ToolControlSystem.Enums;

namespace GuiShared.Events
{
    public class ServiceConnectionFaultedEvent : PubSubEvent<object> { }
    public class ServiceConnectionPulseEvent : PubSubEvent<bool> { }
    public class ServiceConnectionStatusUpdatedEvent : PubSubEvent<bool> { }
    public class ServicePendingUpdatePauseRequestEvent : PubSubEvent<bool> { }
    /// <summary>
    /// The payload is a callback that receives test monitors. ServiceConnectDiagnosticsVM publishes
    /// its OnTestReported on activation and null when it closes.
    /// </summary>
    public class ServiceDiagnosticsRequestEvent : PubSubEvent<Action<DiagnosticTestMonitor>> { }
    public class SoftwareUpdatePendingEvent : PubSubEvent<string> { }
    public class LicenseRefreshedEvent : PubSubEvent<object> { }
    public class BadgeFormatFileDownloaded : PubSubEvent<object> { }

    public class SoundRequestEvent : PubSubEvent<SoundInfo> { }
    public class SoundStopNagRequestEvent : PubSubEvent<SoundFiles> { }
    public class ShutdownRequestEvent : PubSubEvent<ShutdownRequestInfo> { }
    public class ChangeDeviceOperatingModeEvent : PubSubEvent<DeviceOperatingModes> { }
    public class WindowReinitializeRequestEvent : PubSubEvent<ReinitCustomInfo> { }
    public class SimulatorDrawerTrainingInfoEvent : PubSubEvent<DrawerSignatureCollectionModes> { }
    public class LogOutCompleteEvent : PubSubEvent<object> { }
    public class LogInCompleteEvent : PubSubEvent<LogInCompleteData> { }

    public class UserScanReceivedEvent : PubSubEvent<UserScanData> { }
    public class ProcessedScanEvent : PubSubEvent<UserScanData> { }
    public class UserScanIgnoreEvent : PubSubEvent<bool> { }
    public class UserScanRequestEvent : PubSubEvent<bool> { }
    public class UserScanClearDataEvent : PubSubEvent<object> { }
    public class LogInScanRouteRequestEvent : PubSubEvent<LogInScanRouteRequest> { }

    /// <summary>
    /// The payload of WindowReinitializeRequestEvent, holding IsHardReinit as its only property.
    /// </summary>
    public class ReinitCustomInfo
    {
        public bool IsHardReinit { get; set; }
    }
}
