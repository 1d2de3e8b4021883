using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControl.Database
{
    /// <summary>
    /// How a device is powered when the mains fail
    /// </summary>
    public enum BatteryConfigurations
    {
        None = 0,
        Internal = 1,
        Ups = 2,
    }

    /// <summary>
    /// What a serial number says about its device
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(LocationTypes type, BatteryConfigurations batteryConfig)
        {
            Type = type;
            BatteryConfig = batteryConfig;
        }

        public LocationTypes Type { get; }

        public BatteryConfigurations BatteryConfig { get; }

        /// <summary>
        /// Part number of the tool that stands for devices of this type
        /// </summary>
        public string DefaultPartNumber => "DEVICE-" + Type.ToString().ToUpperInvariant();

        public string DefaultDescription => TypeDescriptor.GetConverter(typeof(LocationTypes)).ConvertToString(Type);
    }

    /// <summary>
    /// A device serial number is 8 characters: a 2-letter type prefix and 6 digits
    /// </summary>
    public static class SerialNumberValidator
    {
        public const int SERIAL_NUMBER_LENGTH = 8;

        public static readonly IReadOnlyDictionary<string, DeviceInfo> KnownPrefixes = new Dictionary<string, DeviceInfo>
        {
            { "TB", new DeviceInfo(LocationTypes.OpticalToolBox, BatteryConfigurations.Internal) },
            { "RC", new DeviceInfo(LocationTypes.RfidCabinet, BatteryConfigurations.Ups) },
            { "TC", new DeviceInfo(LocationTypes.ToolCrib, BatteryConfigurations.None) },
            { "LH", new DeviceInfo(LocationTypes.LockerHub, BatteryConfigurations.Ups) },
            { "LK", new DeviceInfo(LocationTypes.Locker, BatteryConfigurations.Ups) },
            { "PT", new DeviceInfo(LocationTypes.Portal, BatteryConfigurations.None) },
            { "CA", new DeviceInfo(LocationTypes.ControlledAccessBox, BatteryConfigurations.Ups) },
            { "RT", new DeviceInfo(LocationTypes.RotaryTambour, BatteryConfigurations.Ups) },
            { "T3", new DeviceInfo(LocationTypes.TC3, BatteryConfigurations.Ups) },
        };

        /// <summary>
        /// The device a serial number stands for; a serial number of no known device is refused
        /// </summary>
        /// <exception cref="ToolControlValidationException">Not a serial number of a known device</exception>
        public static DeviceInfo GetDeviceInfoFromSerialNumber(string serialNumber)
        {
            if (serialNumber != null && serialNumber.Length == SERIAL_NUMBER_LENGTH
                && KnownPrefixes.TryGetValue(serialNumber.Substring(0, 2).ToUpperInvariant(), out var deviceInfo)
                && serialNumber.Skip(2).All(char.IsAsciiDigit))
            {
                return deviceInfo;
            }
            throw new ToolControlValidationException(ConditionLocations.SerialNumberValidator, new List<ValidationError>
            {
                new ValidationError(0, ValidationErrorTypes.InvalidFormat, FieldTypes.SerialNumber, serialNumber ?? string.Empty)
            });
        }
    }
}
