using System.Data;
using System.Data.Common;

namespace ToolControl.Database
{
    public static class DbModificationHelper
    {
        public static bool DbTableExists(string tableName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return false;

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    {
                        string cmd =
                    @"IF EXISTS
                        (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name) SELECT 1 ELSE SELECT 0";
                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        {
                            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));
                            // IF EXISTS always yields one int row, 1 or 0. The name is looked up
                            // across every schema in the catalog.
                            return (int)command.ExecuteScalar() == 1;
                        }
                    }

                case DalFactory.SQLEngineType.SQLite:
                    {
                        string cmd =
                    @"SELECT name FROM sqlite_master WHERE type='table' AND name=@name";

                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        {
                            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));
                            // sqlite_master yields the name or no row, so null from ExecuteScalar
                            // means the table is absent; type='table' excludes views and indexes.
                            return command.ExecuteScalar() != null;
                        }
                    }

                default:
                    throw new System.NotImplementedException();
            }
        }

        public static bool DbColumnExists(string tableName, string columnName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
                return false;

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    {
                        string cmd =
                    @"IF EXISTS
                        (select column_name from INFORMATION_SCHEMA.columns WHERE table_name = @tableName and column_name = @columnName)
                        SELECT 1 ELSE SELECT 0";
                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        {
                            command.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                            command.Parameters.Add(DalFactory.GetDbParameter("@columnName", SqlDbType.NVarChar, columnName));
                            return (int)command.ExecuteScalar() == 1;
                        }
                    }

                case DalFactory.SQLEngineType.SQLite:
                    {
                        string cmd = $"PRAGMA table_info({tableName});";

                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (System.Convert.ToString(reader["name"]) == columnName)
                                    return true;
                            }

                            return false;
                        }
                    }

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// indexDetails is the text after ON: ("IX_T_A", "T (A)") gives CREATE INDEX IF NOT EXISTS
        /// IX_T_A ON T (A); on SQLite. On SQL Server the existence test looks the name up in
        /// sys.indexes across every table, so an index of that name on another table also prevents
        /// creation.
        /// </summary>
        public static void CreateIndexIfNotExists(string indexName, string indexDetails, DbConnection dbConnection)
        {
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    {
                        ExecuteSqlString($@"IF NOT EXISTS (SELECT name FROM sys.indexes WHERE name = N'{indexName}')
                    CREATE NONCLUSTERED INDEX {indexName} ON {indexDetails}", dbConnection);
                        return;
                    }
                case DalFactory.SQLEngineType.SQLite:
                    {
                        ExecuteSqlString($"CREATE INDEX IF NOT EXISTS {indexName} ON {indexDetails};", dbConnection);
                        return;
                    }

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Runs a statement only for its effect; the affected-row count is discarded and the
        /// command is disposed at once.
        /// </summary>
        public static void ExecuteSqlString(string commandText, DbConnection dbConnection)
        {
            using (var command = DalFactory.GetDbCommand(commandText, dbConnection))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// tableName is used only by the SQLite branch; SQL Server finds the constraint by name
        /// anywhere in the catalog.
        /// </summary>
        public static bool DbConstraintExists(string tableName, string constraintName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(constraintName))
                return false;

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    {
                        string cmd =
                    @"IF EXISTS
                        (select * from INFORMATION_SCHEMA.table_constraints WHERE constraint_name = @constraintName)
                        SELECT 1 ELSE SELECT 0";
                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        {
                            command.Parameters.Add(DalFactory.GetDbParameter("@constraintName", SqlDbType.NVarChar, constraintName));
                            return DalFactory.CheckIfCommandReturnsNonZero(command);
                        }
                    }

                case DalFactory.SQLEngineType.SQLite:
                    {
                        // SQLite keeps no constraint catalog, so the table's stored CREATE TABLE
                        // text is searched instead. The pattern needs a space on both sides of the
                        // name: "% FK_Tool %" matches "CONSTRAINT FK_Tool FOREIGN KEY" but not a
                        // name followed directly by a comma or parenthesis. SQLite's LIKE also
                        // ignores ASCII case.
                        string cmd =
                    @"select 1 from sqlite_master where type = 'table' and name = @tableName and sql LIKE @constraintPattern";
                        using (var command = DalFactory.GetDbCommand(cmd, dbConnection))
                        {
                            command.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                            command.Parameters.Add(DalFactory.GetDbParameter("@constraintPattern", SqlDbType.NVarChar, "% " + constraintName + " %"));
                            return command.ExecuteScalar() != null;
                        }
                    }

                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
