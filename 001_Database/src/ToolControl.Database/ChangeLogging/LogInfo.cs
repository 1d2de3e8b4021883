/*
 * Carries who made a database change, when it was made, and how the change loggers reach the
 * database.
 */
using System;
using System.Data.Common;

namespace ToolControl.Database.ChangeLogging
{
    /// <summary>
    /// Who changes the database, when, and through which connection
    /// </summary>
    public class LogInfo
    {
        public LogInfo(DbConnection dbConnection, int employeeId, DateTime logTime)
        {
            DbConnection = dbConnection;
            EmployeeId = employeeId;
            LogTime = logTime;
        }

        /// <summary>
        /// This constructor leaves DbConnection null; loggers that query the database need it
        /// assigned through the setter before they run.
        /// </summary>
        public LogInfo(DbConnectionStringBuilder dbConnectionString, int employeeId, DateTime logTime)
        {
            DbConnectionString = dbConnectionString;
            EmployeeId = employeeId;
            LogTime = logTime;
        }

        public DbConnection DbConnection { get; set; }

        public DbConnectionStringBuilder DbConnectionString { get; }

        public int EmployeeId { get; }

        public DateTime LogTime { get; }
    }
}
