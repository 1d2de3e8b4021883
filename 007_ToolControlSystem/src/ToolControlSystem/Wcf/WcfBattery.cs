/*
 * Carries one battery's reading from a device slot as a data contract; devices send lists of these
 * when they report battery status to the service.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Batteries table: a battery in a slot of a device
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfBattery : ILoggable
    {
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public int Slot { get; set; }

        [DataMember]
        public bool UpsSlot { get; set; }

        [DataMember]
        public int LocationID { get; set; }

        [DataMember]
        public int ChargeLevel { get; set; }

        [DataMember]
        public int ChargeCapacity { get; set; }

        [DataMember]
        public BatteryState BatteryState { get; set; }

        [DataMember]
        public DateTime LastUpdatedTime { get; set; }

        [DataMember]
        public DateTime ManufacturingDate { get; set; }

        [DataMember]
        public double TemperatureDegF { get; set; }

        /// <summary>
        /// These are kept as raw integers, so the log shows their numbers rather than names.
        /// </summary>
        [DataMember]
        public int ChargingStatus { get; set; }

        [DataMember]
        public int SafetyStatus { get; set; }

        /// <summary>
        /// A shallow copy; it copies every value fully because all members are strings, numbers,
        /// enums or dates.
        /// </summary>
        public WcfBattery Clone()
        {
            return (WcfBattery)MemberwiseClone();
        }

        /// <summary>
        /// Leaves out LastUpdatedTime and ManufacturingDate; every other member appears as name =
        /// value followed by "; ".
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(SerialNumber)} = {SerialNumber}; {nameof(Slot)} = {Slot}; {nameof(UpsSlot)} = {UpsSlot}; ");
            info.Append($"{nameof(LocationID)} = {LocationID}; {nameof(ChargeLevel)} = {ChargeLevel}; {nameof(ChargeCapacity)} = {ChargeCapacity}; ");
            info.Append($"{nameof(BatteryState)} = {BatteryState}; {nameof(TemperatureDegF)} = {TemperatureDegF}; ");
            info.Append($"{nameof(ChargingStatus)} = {ChargingStatus}; {nameof(SafetyStatus)} = {SafetyStatus}; ");
            return info.ToString();
        }
    }
}
