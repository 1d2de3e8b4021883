/*
 * Checks that the current device is found only once the serial number device parameter has been
 * written, and that it is then the rig's device row, with inventory location 2.
 */
using System;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class CurrentDeviceQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void CurrentDeviceIsTheRowOfTheSerialNumberParameter()
        {
            var getter = new WcfDeviceGetter(mRig.Connection);
            // With no serial number parameter stored, no device row matches and the getter yields
            // null.
            Assert.Null(getter.GetForCurrentDevice());

            new DeviceParametersDb(mRig.Connection).UpdateSingleParameter(ParameterNamesDevice.SerialNumber, "LH000042", backup: false);

            Assert.Equal(2, getter.GetForCurrentDevice().InventoryLocationId);
            // Trim is applied before the comparison, so padding in the stored serial number does
            // not fail the check.
            Assert.Equal("LH000042", getter.GetByToolId(1).SerialNumber.Trim());
        }
    }
}
