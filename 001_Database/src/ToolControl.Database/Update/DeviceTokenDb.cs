/*
 * Stores and checks device tokens in the DeviceTokens table, keyed by serial number, through the
 * connection passed to the constructor, which the caller must open and dispose. Commands and
 * parameters come from DalFactory. AddParameters maps a token's Subject, IssuedAt, NotBefore and
 * Expires onto the same four parameter names, which both inserting and matching use.
 */
using System.Data.Common;
using System.Data;
using ToolControlSystem.Wcf;
using System;
using static ToolControl.Database.DalFactory;

namespace Database.Update
{
    public class DeviceTokenDb
    {
        private readonly DbConnection mDbConnection;

        public DeviceTokenDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
        }

        public void Add(BaseWcfToken wcfToken)
        {
            string cmd = @"INSERT INTO DeviceTokens
            (
                SerialNumber,
                IssuedAt,
                NotBefore,
                Expires
            )
            VALUES
            (
                @serialNumber,
                @issuedAt,
                @notBefore,
                @expires
            )";

            using (var command = GetDbCommand(cmd, mDbConnection))
            {
                AddParameters(command, wcfToken);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every row for the serial; a serial with no rows is not an error.
        /// </summary>
        public void Delete(string serialNumber)
        {
            string cmd = "DELETE FROM DeviceTokens WHERE SerialNumber = @serialNumber";
            using (var command = GetDbCommand(cmd, mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));
                command.ExecuteNonQuery();
            }
        }

        public bool ExistsForSerialNumber(string serialNumber)
        {
            // The query always returns one row, 1 or 0, so CheckIfCommandReturnsNonZero always has
            // a value to unbox.
            string cmd = "IF EXISTS (SELECT 1 FROM DeviceTokens WHERE SerialNumber = @serialNumber) SELECT 1 ELSE SELECT 0";
            using (var command = GetDbCommand(cmd, mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));
                return CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// Matches only when all four stored values equal the token's; a token with the right
        /// serial but a different Expires gives false.
        /// </summary>
        public bool IsActiveToken(BaseWcfToken token)
        {
            string cmd = @"IF EXISTS (SELECT 1 FROM DeviceTokens WHERE SerialNumber = @serialNumber
                AND IssuedAt = @issuedAt
                AND NotBefore = @notBefore
                AND Expires = @expires)
                SELECT 1 ELSE SELECT 0";
            using (var command = GetDbCommand(cmd, mDbConnection))
            {
                AddParameters(command, token);
                return CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// Reads only the first matching row and returns null when there is none. Convert.ToInt64
        /// accepts whichever integer type the engine's reader returns, and the subject comes from
        /// the argument rather than from the row.
        /// </summary>
        public BaseWcfToken GetForSerialNumber(string serialNumber)
        {
            string cmd = "SELECT * FROM DeviceTokens WHERE SerialNumber = @serialNumber";
            using (var command = GetDbCommand(cmd, mDbConnection))
            {
                command.Parameters.Add(GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new BaseWcfToken(
                            serialNumber,
                            Convert.ToInt64(reader["IssuedAt"]),
                            Convert.ToInt64(reader["NotBefore"]),
                            Convert.ToInt64(reader["Expires"]));
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// The three times are bound as BigInt, which GetDbParameter turns into Int64 on SQLite.
        /// </summary>
        private void AddParameters(DbCommand command, BaseWcfToken wcfToken)
        {
            command.Parameters.Add(GetDbParameter("@serialNumber", SqlDbType.Char, wcfToken.Subject));
            command.Parameters.Add(GetDbParameter("@issuedAt", SqlDbType.BigInt, wcfToken.IssuedAt));
            command.Parameters.Add(GetDbParameter("@notBefore", SqlDbType.BigInt, wcfToken.NotBefore));
            command.Parameters.Add(GetDbParameter("@expires", SqlDbType.BigInt, wcfToken.Expires));
        }
    }
}
