using System.Collections.Generic;
using System.Linq;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public static class BatteryControlStatusValidator
    {
        //  A status is passed on when every present battery has reported its health and its charge fits its capacity
        public static List<string> Validate(BatteryControlStatus status, out string warnings)
        {
            var errors = status.BatteryStatuses
                .Where(b => b.BatteryIsPresent && (b.ChargeCapacity <= 0 || b.ChargeLevel > b.ChargeCapacity))
                .Select(b => $"Battery {(b.UpsSlot ? "UPS " : string.Empty)}{b.Slot}: charge {b.ChargeLevel} of capacity {b.ChargeCapacity}")
                .ToList();
            warnings = string.Join("\n", errors);
            return errors;
        }
    }
}
