/*
 * Builds a throwaway SQLite file per test instance and creates admin or device schemas in it with
 * TableCreation. The tests check the default rows, the rows a device setup writes, the
 * serial-number validator's refusals, and that running the default fillers again adds nothing. The
 * constructor sets the static DalFactory engine before asking it for a connection. Dispose
 * releases that connection before deleting the file.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.TableFillers;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class TableCreationTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance gives each test its own file, because xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string mFile = Path.Combine(Path.GetTempPath(), $"tc-{Guid.NewGuid():N}.db");
        private readonly DbConnection mConnection;

        public TableCreationTests()
        {
            // The engine choice is static on DalFactory, so it has to be set before
            // GetDbConnection builds the connection.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnection = DalFactory.GetDbConnection(DalFactory.CreateSqliteFileDatabaseConnectionString(mFile));
            mConnection.Open();
        }

        public void Dispose()
        {
            // The connection is released first so the file it holds can be deleted.
            mConnection.Dispose();
            File.Delete(mFile);
        }

        private object Scalar(string sql)
        {
            var value = DalFactory.GetDbCommand(sql, mConnection).ExecuteScalar();
            // Widens an int result to long, so every count compares against long literals whatever
            // integer type the provider returns.
            return value is int i ? (long)i : value;
        }

        [Fact]
        public void AdminCreatesSchemaAndDefaults()
        {
            var tables = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tables.CreateDatabaseTablesFromScratch();
            tables.DefaultTableInitialization();

            // Distinct drops enum members that share a value, so each permission column is counted
            // once.
            var permissionColumns = Enum.GetValues<Permissions>().Distinct().Count();
            Assert.Equal(4L + permissionColumns, Scalar("SELECT COUNT(*) FROM pragma_table_info('Profiles')"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM pragma_table_info('Profiles') WHERE name = 'Check'"));
            Assert.Equal((long)Enum.GetValues<ToolStatuses>().Distinct().Count(), Scalar("SELECT COUNT(*) FROM StatusTypes"));
            Assert.Equal("Top Level", Scalar("SELECT Name FROM Locations WHERE ID = 1"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = 1 AND Descendant = 1"));
            Assert.Equal(75L, Scalar("SELECT ArchiveImageQuality FROM Configs WHERE LocationID = 1"));
            Assert.Equal("superuser", Scalar("SELECT e.UserName FROM Employees e JOIN Badges b ON b.EmployeeId = e.ID WHERE b.Badge = '14231142'"));
        }

        //  A new device's setup on an empty database, then again over a set-up one (its tables dropped first)
        [Fact]
        public void NewDeviceSetup_OnAnEmptyDatabaseAndOverASetUpOne()
        {
            var tables = new TableCreation(mConnection, TableCreation.DatabaseTargets.Device);
            // The same TableCreation and file serve both prefixes, so the second pass runs over
            // the rows the first one left.
            foreach (var known in SerialNumberValidator.KnownPrefixes.Where(p => p.Key == "TB" || p.Key == "TC"))
            {
                // The serial is the prefix followed by six digits, for example "TB000042".
                var serial = known.Key + "000042";
                tables.NewDeviceTableSetup(serial);

                // The device's inventory location takes the location type that the validator lists
                // for the prefix.
                Assert.Equal((long)known.Value.Type, Scalar($"SELECT l.LocationType FROM Devices d JOIN Locations l ON l.ID = d.InventoryLocationID WHERE d.SerialNumber = '{serial}'"));
                // On both passes, location 2 sits one level under the root in the closure table.
                Assert.Equal(1L, Scalar("SELECT Ancestor FROM LocationsClosure WHERE Descendant = 2 AND Depth = 1"));
                // No filter is needed here, since after each setup only one device row and one
                // device tool are expected.
                Assert.Equal(known.Value.DefaultPartNumber, Scalar("SELECT m.PartNumber FROM Devices d JOIN Tools t ON t.ID = d.ToolID JOIN MasterTools m ON m.ID = t.MasterToolID"));
                Assert.Equal(serial, Scalar("SELECT ValueText FROM Parameters WHERE Name = 'UpgradeSerialNumber'"));
                Assert.Equal((long)known.Value.BatteryConfig, Scalar("SELECT ValueLong FROM Parameters WHERE Name = 'DeviceBatteryTest'"));
            }
        }

        [Theory]
        [InlineData("TB00001")]
        [InlineData("ZZ000001")]
        [InlineData("TB00A001")]
        public void ValidatorRefusesSerialNumber(string serial)
        {
            var e = Assert.Throws<ToolControlValidationException>(() => SerialNumberValidator.GetDeviceInfoFromSerialNumber(serial));
            // Exactly one validation error comes back, and it is on the SerialNumber field.
            Assert.Equal(FieldTypes.SerialNumber, e.ValidationErrors.Single().Field);
        }

        [Fact]
        public void DefaultsRunAgainDoNotDuplicate()
        {
            var tables = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tables.CreateDatabaseTablesFromScratch();
            tables.DefaultTableInitialization();
            // Joins the three counts into one string such as "12/40/30", so a single assert
            // compares all of them.
            var counts = Scalar("SELECT (SELECT COUNT(*) FROM StatusTypes) || '/' || (SELECT COUNT(*) FROM CustomText) || '/' || (SELECT COUNT(*) FROM pragma_table_info('Profiles'))");

            // Runs the status-type and profile fillers again over the filled database; the totals
            // must not change.
            StatusTypesTableFiller.CreateDefaultStatusTypes(mConnection, false);
            ProfilesTableFiller.FillProfilesTableWithMissingTasks(mConnection, false, null);

            Assert.Equal(counts, Scalar("SELECT (SELECT COUNT(*) FROM StatusTypes) || '/' || (SELECT COUNT(*) FROM CustomText) || '/' || (SELECT COUNT(*) FROM pragma_table_info('Profiles'))"));
        }
    }
}
