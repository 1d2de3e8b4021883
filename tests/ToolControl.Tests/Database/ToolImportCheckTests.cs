/*
 * Sets up a device database whose tools 10 and 11 share master tool 10, for the checks behind a
 * tool import. One test reads tool maintenances by maintenance type; the other runs the
 * customer-id and serial-number validators. The constructor adds the tools again for every test,
 * because xUnit makes a new instance each time.
 */
using System;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class ToolImportCheckTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public ToolImportCheckTests()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(11, 10, IssueBehavior.Durable);
        }

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void MaintenanceImportReadsTheToolsOfItsMaintenanceType()
        {
            // Maintenance 5 (type 1) is on tools 10 and 11, and maintenance 6 (type 2) is on tool
            // 10 only.
            mRig.Execute(@"INSERT INTO CustomText (ID, Localized, en) VALUES (900, 0, 'Calibration'), (901, 0, 'Cleaning');
                INSERT INTO MaintenanceTypes (ID, CustomTextID) VALUES (1, 900), (2, 901);
                INSERT INTO MasterMaintenance (ID, MasterToolID, MaintenanceTypeID) VALUES (5, 10, 1), (6, 10, 2);
                INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID) VALUES (10, 5), (11, 5), (10, 6)");

            // Type 1 should give the two rows of maintenance 5 and leave out the row (10, 6).
            var rows = new WcfToolMaintenanceGetter(mRig.Connection).FilterByMaintenanceType(1);

            // The rows are sorted before comparing, because the getter's order isn't relied on.
            Assert.Equal(new[] { 10, 11 }, rows.Select(r => r.ToolId).OrderBy(id => id));
            Assert.All(rows, r => Assert.Equal(5, r.MasterMaintenanceId));
        }

        [Fact]
        public void ToolFieldImportRefusesACustomerIdAnotherToolHoldsAndTooLongValues()
        {
            mRig.Execute("UPDATE Tools SET CustomerID = 'C-1' WHERE ID = 10");
            ValidationError error = null;

            // Tool 10 keeping its own customer id passes, while tool 11 claiming the same id fails
            // and fills error through ref.
            Assert.True(WcfToolValidator.ValidateCustomerId(10, "C-1", 2, mRig.Connection, false, ref error));
            Assert.False(WcfToolValidator.ValidateCustomerId(11, "C-1", 2, mRig.Connection, false, ref error));
            Assert.Equal(FieldTypes.CustomerId, error.Field);
            // A 256-character serial number is refused.
            Assert.False(WcfToolValidator.ValidateSerialNumber(11, new string('9', 256), ref error));
        }
    }
}
