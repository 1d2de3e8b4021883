/*
 * Drives the embedded display for battery status: it renders the selected battery of a
 * BatteryStatusMonitor as fixed-width text lines and lets two display buttons switch between
 * battery slots 0 and 1. The constructor subscribes to the monitor's PropertyChanged event and
 * Dispose unsubscribes. Construction, and each SelectedBattery change, rebuilds the whole text and
 * passes it to TextUpdated in one call. Button presses only change SelectedBatteryIndex, so a
 * redraw follows only when the monitor then reports a SelectedBattery change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using Common;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    internal class BatteryEmbeddedDisplayController : EmbeddedDisplayController
    {
        private readonly BatteryStatusMonitor mBatteryStatusMonitor;
        /// <summary>
        /// Composite format that left-aligns each line and pads it to two columns less than the
        /// display width.
        /// </summary>
        private readonly string mLineFormatString;

        public BatteryEmbeddedDisplayController(
            BatteryStatusMonitor batteryMonitor,
            IDisplayManagerBase info,
            ICommand closeOverlayCommand)
            : base(info, closeOverlayCommand, string.Empty, 0, null, false, 10, true)
        {
            mBatteryStatusMonitor = batteryMonitor;
            // A null monitor is accepted; the display then stays on the placeholder text.
            if (mBatteryStatusMonitor != null)
            {
                mBatteryStatusMonitor.PropertyChanged += OnBatteryStatusMonitorPropertyChanged;
            }

            // With 20 display columns this gives {0, -18}, so "Batteries" becomes 9 characters
            // plus 9 spaces; longer text is not truncated. info.EmbeddedDisplay must be non-null
            // here.
            mLineFormatString = $"{{0, -{info.EmbeddedDisplay.DisplayColumns - 2}}}";
            // Draws the first text, which is the placeholder until a battery is selected.
            BatteryUpdated();
        }

        public override void Dispose()
        {
            if (mBatteryStatusMonitor != null)
            {
                mBatteryStatusMonitor.PropertyChanged -= OnBatteryStatusMonitorPropertyChanged;
            }

            base.Dispose();
        }

        private void OnBatteryStatusMonitorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other monitor properties are ignored; only a change of the selected battery triggers
            // a redraw.
            if (string.Equals(e.PropertyName, nameof(BatteryStatusMonitor.SelectedBattery)))
            {
                BatteryUpdated();
            }
        }
        
        /// <summary>
        /// Button handler
        /// </summary>
        /// <returns> true if the button press is handled, false if not </returns>
        public override bool OnButtonPressed(EmbeddedDisplayButtons button)
        {
            void ToggleSelectedBattery()
            {
                if (mBatteryStatusMonitor != null)
                {
                    // Alternates between indexes 0 and 1; any index other than 0 goes to 0.
                    if (mBatteryStatusMonitor.SelectedBatteryIndex == 0)
                    {
                        mBatteryStatusMonitor.SelectedBatteryIndex = 1;
                    }
                    else
                    {
                        mBatteryStatusMonitor.SelectedBatteryIndex = 0;
                    }
                }
            }
            
            if (button == EmbeddedDisplayButtons.Selection)
            {
                ToggleSelectedBattery();
                // Reported as handled even without a monitor, so the base controller never sees
                // these two buttons.
                return true;
            }

            if (button == EmbeddedDisplayButtons.RightArrow)
            {
                ToggleSelectedBattery();
                return true;
            }

            // All other buttons fall through to the base controller.
            return base.OnButtonPressed(button);
        }

        private void BatteryUpdated()
        {
            string FormatLine(string line)
            {
                return string.Format(mLineFormatString, line);
            }

            // A null monitor or no selected battery shows a two-line placeholder.
            if (mBatteryStatusMonitor?.SelectedBattery == null)
            {
                TextUpdated(FormatLine("Batteries") + FormatLine("Please wait"));
            }
            else
            {
                BatteryDisplay selectedBattery = mBatteryStatusMonitor.SelectedBattery;
                if (selectedBattery != null)
                {
                    // StringBuilder is used because each line starts on a new line (FormatLine)
                    StringBuilder text = new StringBuilder(FormatLine($"Batt {selectedBattery.Slot}  ◀▶"));
                    // The power-limit fault gets fixed text; every other state shows its enum
                    // name.
                    if (selectedBattery.BatteryState == BatteryState.Fault_Power_Limit)
                    {
                        text.Append(FormatLine("PWR FAULT - DISCON"));
                    }
                    else
                    {
                        text.Append(FormatLine(selectedBattery.BatteryState.ToString()));
                    }

                    // Only the first match in the order failed, charge, data, safety is shown, and
                    // the safety case takes two lines.
                    if (selectedBattery.HasFailedError)
                    {
                        // Only display one error.
                        text.Append(FormatLine("FAILED 126-1443"));
                    }
                    else if (selectedBattery.HasChargeError)
                    {
                        text.Append(FormatLine("CHG ERR 125-1443"));
                    }
                    else if (selectedBattery.HasDataError)
                    {
                        text.Append(FormatLine("DAT ERR 124-1443"));
                    }
                    else if (selectedBattery.HasSafetyError)
                    {
                        text.Append(FormatLine("NEEDS CHARGE"));
                        text.Append(FormatLine("134-1443"));
                    }

                    string powerNotGood = mBatteryStatusMonitor.Status.PowerNotGoodText;
                    if (!string.IsNullOrEmpty(powerNotGood))
                    {
                        text.Append(FormatLine($"{powerNotGood}"));
                    }

                    if (selectedBattery.BatteryIsPresent)
                    {
                        // The percentage is right-aligned in 3 characters, and level and capacity
                        // in 4 each: 85, 1700 and 2000 give " 85% 1700/2000".
                        text.Append(FormatLine($"{selectedBattery.ChargePercentage,3}% " +
                                               $"{selectedBattery.ChargeLevel,4}/{selectedBattery.ChargeCapacity,4}"));
                        // The date is formatted as yyyyMMdd and followed by the serial number from
                        // its ninth character on. A null serial shows ???, and Substring(8) needs
                        // a serial of at least eight characters.
                        text.Append(FormatLine(selectedBattery.ManufacturingDate.ToString(
                                                   "yyyyMMdd",
                                                   CultureInfo.InvariantCulture) +
                                               (selectedBattery.SerialNumber?.Substring(8) ?? "???")));
                        text.Append(FormatLine($"{selectedBattery.TemperatureDisplay}"));
                    }

                    // The last update time is shown whether or not a battery is present, split
                    // over two lines with invariant-culture formats.
                    text.Append(FormatLine(
                        $"@ {selectedBattery.LastUpdatedTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}"));
                    text.Append(FormatLine(
                        $"  {selectedBattery.LastUpdatedTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture)} UTC"));

                    TextUpdated(text.ToString());
                }
            }
        }
    }
}
