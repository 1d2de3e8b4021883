/*
 * Implements IBatteryStatusProvider without hardware. Callers push BatteryControlStatus values
 * into TestBatteryStatusUpdated. That method logs and flushes a warning when AC is absent and no
 * usable battery fits the configuration, then raises BatteryStatusUpdated on a background task.
 * SetBatteryEjectMode raises BatteryEjectModeUpdated and, about 10 ms later, reports PASS to the
 * callback, also in the background. Handlers therefore run off the caller's thread, possibly after
 * the call returns.
 */
using Common;
using System;
using System.Linq;
using System.Threading;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlSystem.Enums;
using static Common.Log;

namespace GuiShared.Device.Hardware.Mocks
{
    public class BaseBatteryStatusProviderMock : IBatteryStatusProvider
    {
        public BaseBatteryStatusProviderMock(bool supportsBatterySystemReset = true)
        {
            SupportsBatterySystemReset = supportsBatterySystemReset;
        }

        public virtual void Dispose()
        {
        }

        public void TestBatteryStatusUpdated(BatteryControlStatus status)
        {
            if (!status.AC_Present)
            {
                // A battery is usable only if it is not powered off and its charge is above zero.
                // An empty list leaves none.
                var validBatteries =
                    status.BatteryStatuses.Where(b => !b.BatteryState.IsPoweredOff() && b.ChargeLevel > 0);
                switch (status.Config)
                {
                    // A guarded case breaks when a usable battery of the configured slot kind
                    // exists; otherwise matching reaches the unguarded cases, which warn. For
                    // example, FixedUpsOnly with only external batteries usable warns.
                    case BatteryControlConfig.FixedUpsOnly when validBatteries.Any(b => b.UpsSlot):
                    case BatteryControlConfig.FixdExternalOnly when validBatteries.Any(b => !b.UpsSlot):
                    case BatteryControlConfig.HotSwappable when validBatteries.Any():
                        break;
                    case BatteryControlConfig.None:
                    case BatteryControlConfig.FixedUpsOnly:
                    case BatteryControlConfig.FixdExternalOnly:
                    case BatteryControlConfig.HotSwappable:
                        PullThePlug();
                        break;
                }
            }

            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => BatteryStatusUpdated?.Invoke(status));

            void PullThePlug()
            {
                Write(Log.Type.WARNING,
                    "***** All power sources removed from emulator, this should shutdown application *****");
                Flush();
            }
        }

        public bool SupportsBatterySystemReset { get; }

        public event Action<BatteryControlStatus> BatteryStatusUpdated;
        public event Action<bool> BatteryEjectModeUpdated;

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                BatteryEjectModeUpdated?.Invoke(isEjectMode);
                Thread.Sleep(10);
                resultCallback?.Invoke(ConditionCodes.PASS);
            });
        }
    }
}
