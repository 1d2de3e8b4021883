/*
 * A generic base class keeps one Parameters row for each name of an enum and writes a value into
 * that row's five typed columns; the subclasses bind it to the device names or the service names.
 * Writes are plain UPDATEs, so several callers here first run ValidateParameters to make sure each
 * name has a row. DeviceParametersDb has a write path that queues a DEVICE_PARAMETERS pending
 * update for the local device after a backed-up parameter changes, while restores and connection
 * settings go through the base write and queue nothing. ServiceParametersDb reads all rows once
 * and assembles the service settings from the text and whole-number columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// The Parameters table: one row per name of T_NAMES, with a value of one of several kinds
    /// </summary>
    public abstract class ParametersDb<T_NAMES> where T_NAMES : struct, Enum
    {
        protected readonly DbConnection mDbConnection;

        protected ParametersDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Adds a row, with no value, for each parameter name that has none
        /// </summary>
        protected void ValidateParameters()
        {
            // Runs one conditional INSERT per enum name, so calling it again adds nothing for
            // names already present, and a name no longer in the enum keeps its row.
            foreach (var name in Enum.GetNames(typeof(T_NAMES)))
            {
                NonQuery(mDbConnection, "INSERT INTO Parameters (Name) SELECT @name WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Name = @name)",
                    P("@name", SqlDbType.VarChar, name));
            }
        }

        /// <summary>
        /// The text and whole-number value of every parameter held, by name
        /// </summary>
        protected Dictionary<string, (string Text, int? Long)> ReadAll()
        {
            // Keyed by Name, so two rows with the same name would make ToDictionary throw; the
            // DateTime, double and bool columns are not read.
            return Read(mDbConnection, "SELECT Name, ValueText, ValueLong FROM Parameters", dr => (Name: (string)dr[0], Text: dr[1] as string, Long: NullableInt(dr[2])))
                .ToDictionary(p => p.Name, p => (p.Text, p.Long));
        }

        /// <summary>
        /// Every value column is written on each call, with the ones not passed taken from their
        /// null defaults; for example, setting valueLong to 25 also overwrites ValueText. When no
        /// row has the name, the UPDATE changes nothing.
        /// </summary>
        public void UpdateSingleParameter(T_NAMES name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null,
            double? valueDouble = null, bool? valueBoolean = null)
        {
            NonQuery(mDbConnection, @"UPDATE Parameters SET ValueText = @valueText, ValueDateTime = @valueDateTime, ValueLong = @valueLong,
                ValueDouble = @valueDouble, ValueBoolean = @valueBoolean WHERE Name = @name",
                P("@valueText", SqlDbType.NVarChar, valueText), P("@valueDateTime", SqlDbType.DateTime, valueDateTime),
                P("@valueLong", SqlDbType.Int, valueLong), P("@valueDouble", SqlDbType.Float, valueDouble),
                P("@valueBoolean", SqlDbType.Bit, valueBoolean), P("@name", SqlDbType.VarChar, name.ToString()));
        }
    }

    public class DeviceParametersDb : ParametersDb<ParameterNamesDevice>, IDbUpdaterBulk<WcfParameter>
    {
        public DeviceParametersDb(DbConnection dbConnection)
            : base(dbConnection)
        {
        }

        public void ValidateDeviceParameters()
        {
            ValidateParameters();
        }

        /// <summary>
        /// Writes a device parameter; one that is backed up (IsBackedUp) is queued for the service (DEVICE_PARAMETERS) unless backup is false.
        /// listId and active are the whole-number and true/false values under the names other callers give them
        /// </summary>
        public void UpdateSingleParameter(ParameterNamesDevice name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null,
            double? valueDouble = null, bool? valueBoolean = null, bool backup = true, int? listId = null, bool? active = null)
        {
            // listId and active count only when valueLong or valueBoolean is null; for example,
            // listId 3 with valueLong 8 writes 8.
            base.UpdateSingleParameter(name, valueText, valueDateTime, valueLong ?? listId, valueDouble, valueBoolean ?? active);
            // Finds the device's own location by joining Devices to the SerialNumber parameter on
            // its text value. If there is no match, backup is false, or the name is not backed up,
            // the result is null and nothing is queued.
            var deviceLocationId = backup && name.IsBackedUp()
                ? NullableInt(Scalar(mDbConnection, "SELECT d.InventoryLocationID FROM Devices d INNER JOIN Parameters p ON p.Name = @serialNumber AND p.ValueText = d.SerialNumber",
                    P("@serialNumber", SqlDbType.VarChar, ParameterNamesDevice.SerialNumber.ToString())))
                : null;
            if (deviceLocationId.HasValue)
            {
                // Queued through UpdateForDevice, so an identical entry already waiting only has
                // its time refreshed.
                new PendingUpdateDb(mDbConnection).UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.DEVICE_PARAMETERS, 0, deviceLocationId.Value, DateTime.UtcNow));
            }
        }

        public WcfParameter Get(ParameterNamesDevice name)
        {
            // Returns null when the name has no row; each DBNull column becomes null in the
            // result.
            return Read(mDbConnection, "SELECT ValueText, ValueDateTime, ValueLong, ValueDouble, ValueBoolean FROM Parameters WHERE Name = @name",
                dr => new WcfParameter(name, dr[0] as string, dr[1] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr[1]), NullableInt(dr[2]),
                    dr[3] == DBNull.Value ? (double?)null : Convert.ToDouble(dr[3]), dr[4] == DBNull.Value ? (bool?)null : Convert.ToBoolean(dr[4])),
                P("@name", SqlDbType.VarChar, name.ToString())).FirstOrDefault();
        }

        /// <summary>
        /// Writes the parameters a restore brings back from the service
        /// </summary>
        public void Add(List<WcfParameter> items)
        {
            // Runs first so every known name has a row for the UPDATEs below to hit.
            ValidateParameters();
            // Names that are not ParameterNamesDevice values are skipped. Writing through the base
            // method queues no DEVICE_PARAMETERS update, so the restore itself queues nothing for
            // the service.
            foreach (var parameter in items.Where(p => Enum.TryParse(p.Name, out ParameterNamesDevice _)))
            {
                base.UpdateSingleParameter((ParameterNamesDevice)Enum.Parse(typeof(ParameterNamesDevice), parameter.Name), parameter.ValueText,
                    parameter.ValueDateTime, parameter.ValueLong, parameter.ValueDouble, parameter.ValueBoolean);
            }
        }

        public void ServiceConnectionParametersStore(ServiceConnectionParameters parameters)
        {
            ValidateParameters();
            // Each setting fills one column of its own row, and because the base write sets all
            // five columns, the other value columns of that row are overwritten too.
            base.UpdateSingleParameter(ParameterNamesDevice.ServiceComputerName, parameters.ComputerName);
            base.UpdateSingleParameter(ParameterNamesDevice.ServicePort, valueLong: parameters.Port);
            base.UpdateSingleParameter(ParameterNamesDevice.ServiceUseHttps, valueBoolean: parameters.UseHttps);
            base.UpdateSingleParameter(ParameterNamesDevice.ServiceHttpsServicePath, parameters.HttpsServicePath);
            base.UpdateSingleParameter(ParameterNamesDevice.ServiceHttpsStreamingPath, parameters.HttpsStreamingPath);
        }

        public void ServiceConnectionParametersClear()
        {
            // Stores null, 0 and false through a parameters object instead of deleting rows, so
            // the names keep their rows.
            ServiceConnectionParametersStore(new ServiceConnectionParameters(null, 0, false));
        }
    }

    public class ServiceParametersDb : ParametersDb<ParameterNamesService>
    {
        public ServiceParametersDb(DbConnection dbConnection)
            : base(dbConnection)
        {
        }

        public void ValidateServiceParameters()
        {
            ValidateParameters();
        }

        public WcfServiceParameters GetServiceParameters()
        {
            // Reads all rows once. Text and Long return null for a name with no row, and the other
            // value columns are never consulted.
            var values = ReadAll();
            string Text(ParameterNamesService name) => values.TryGetValue(name.ToString(), out var v) ? v.Text : null;
            int? Long(ParameterNamesService name) => values.TryGetValue(name.ToString(), out var v) ? v.Long : null;
            var employeeId = Long(ParameterNamesService.AuthenticationEmployeeId);
            // A missing or null mode becomes enum value 0, and a missing port becomes 0. The user
            // name is looked up only when an employee id is stored, and a result that is not a
            // string gives null. The SMTP password is not read into the result.
            return new WcfServiceParameters
            {
                AuthenticationParams = new AuthenticationParameters
                {
                    Mode = (AuthenticationMode)(Long(ParameterNamesService.AuthenticationMode) ?? 0),
                    EmployeeId = employeeId,
                    EmployeeUserName = employeeId.HasValue
                        ? Scalar(mDbConnection, "SELECT UserName FROM Employees WHERE ID = @id", P("@id", SqlDbType.Int, employeeId.Value)) as string
                        : null,
                },
                SmtpParams = new SmtpParameters
                {
                    Server = Text(ParameterNamesService.SmtpServer),
                    Port = Long(ParameterNamesService.SmtpPort) ?? 0,
                    FromAddress = Text(ParameterNamesService.SmtpFromAddress),
                    UserName = Text(ParameterNamesService.SmtpUserName),
                },
                DeviceBanner = Text(ParameterNamesService.DeviceBanner),
                DeviceBannerFontSize = Long(ParameterNamesService.DeviceBannerFontSize),
                UserDefinedFieldTitleTool01 = Text(ParameterNamesService.UserDefinedFieldTitleTool01),
                UserDefinedFieldTitleTool02 = Text(ParameterNamesService.UserDefinedFieldTitleTool02),
            };
        }

        public AuthenticationParameters GetAuthenticationParams()
        {
            // Builds the whole settings object, with all its reads, and keeps only the
            // authentication part.
            return GetServiceParameters().AuthenticationParams;
        }

        public string[] GetUserDefinedFieldTitles()
        {
            var parameters = GetServiceParameters();
            // Always returns two titles, tool field 01 then 02, each null when unset.
            return new[] { parameters.UserDefinedFieldTitleTool01, parameters.UserDefinedFieldTitleTool02 };
        }

        /// <summary>
        /// Minutes after which an issued tool is overdue; 0 when not set (no tool is overdue)
        /// </summary>
        public int GetIssuedToolsPastDueTimeMinutes()
        {
            return ReadAll().TryGetValue(ParameterNamesService.IssuedToolsPastDueTimeMinutes.ToString(), out var value) ? value.Long ?? 0 : 0;
        }

        /// <summary>
        /// Writes the parts of the update that are given (the SMTP password too, when given); the login is not kept here
        /// </summary>
        public void UpdateServiceParameters(WcfServiceParameters update, string smtpPassword = null)
        {
            // Runs first so the UPDATEs below find rows even for names never written before.
            ValidateParameters();
            if (update.AuthenticationParams != null)
            {
                // A present AuthenticationParams always writes both values, including an
                // EmployeeId that is null.
                UpdateSingleParameter(ParameterNamesService.AuthenticationMode, valueLong: (int)update.AuthenticationParams.Mode);
                UpdateSingleParameter(ParameterNamesService.AuthenticationEmployeeId, valueLong: update.AuthenticationParams.EmployeeId);
            }
            if (update.SmtpParams != null)
            {
                UpdateSingleParameter(ParameterNamesService.SmtpServer, update.SmtpParams.Server);
                UpdateSingleParameter(ParameterNamesService.SmtpPort, valueLong: update.SmtpParams.Port);
                UpdateSingleParameter(ParameterNamesService.SmtpFromAddress, update.SmtpParams.FromAddress);
                UpdateSingleParameter(ParameterNamesService.SmtpUserName, update.SmtpParams.UserName);
            }
            // A null password leaves the stored one as it is.
            if (smtpPassword != null)
            {
                UpdateSingleParameter(ParameterNamesService.SmtpPassword, smtpPassword);
            }
            // Null fields are skipped and keep their stored values, so only the banner, font size
            // and titles that are given get written.
            if (update.DeviceBanner != null)
            {
                UpdateSingleParameter(ParameterNamesService.DeviceBanner, update.DeviceBanner);
            }
            if (update.DeviceBannerFontSize != null)
            {
                UpdateSingleParameter(ParameterNamesService.DeviceBannerFontSize, valueLong: update.DeviceBannerFontSize);
            }
            if (update.UserDefinedFieldTitleTool01 != null)
            {
                UpdateSingleParameter(ParameterNamesService.UserDefinedFieldTitleTool01, update.UserDefinedFieldTitleTool01);
            }
            if (update.UserDefinedFieldTitleTool02 != null)
            {
                UpdateSingleParameter(ParameterNamesService.UserDefinedFieldTitleTool02, update.UserDefinedFieldTitleTool02);
            }
        }
    }
}
