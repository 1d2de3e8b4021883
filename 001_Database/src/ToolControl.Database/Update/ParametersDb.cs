using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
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
            foreach (var name in Enum.GetNames(typeof(T_NAMES)))
            {
                NonQuery(mDbConnection, "INSERT INTO Parameters (Name) SELECT @name WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Name = @name)",
                    P("@name", SqlDbType.VarChar, name));
            }
        }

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

    public class DeviceParametersDb : ParametersDb<ParameterNamesDevice>
    {
        public DeviceParametersDb(DbConnection dbConnection)
            : base(dbConnection)
        {
        }

        public void ValidateDeviceParameters()
        {
            ValidateParameters();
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
    }
}
