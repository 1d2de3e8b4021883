/*
 * Generates engine-specific SQL fragments and ADO.NET objects so the same data-access code can run
 * against SQL Server or SQLite. Every member switches on the static SQLEngine property, which must
 * be set before any other call. Callers splice the returned text into their command strings and
 * create connections, commands and parameters through GetDbConnection, GetDbCommand and
 * GetDbParameter. BulkInsert and the connection-string builders cover the remaining engine
 * differences. For in-memory SQLite, the static mSQLiteMemoryCache connection holds the shared
 * database open from OpenInMemoryCache until ClearInMemoryCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using static ToolControl.Database.DalFactory;
using ToolControlSystem.Enums;
using System.Transactions;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using System.IO;
using static ToolControl.Database.SQLiteBulkInsert;

namespace ToolControl.Database
{
    /// <summary>
    /// All members are static, and the class holds process-wide state in SQLEngine and
    /// mSQLiteMemoryCache, so switching engines affects every caller at once.
    /// </summary>
    public class DalFactory
    {
        /// <summary>
        /// Extra connection to the shared-cache in-memory SQLite database, set only by
        /// OpenInMemoryCache. SQLite discards such a database when its last connection closes, so
        /// keeping this one open preserves the data while other connections open and close.
        /// </summary>
        static DbConnection mSQLiteMemoryCache = null;

        public enum SQLEngineType
        {
            SQLServer,
            SQLite
        }

        /// <summary>
        /// When unset it holds SQLServer, because that member is the enum's zero value. The default
        /// branches throughout the class are reached only if it holds a value outside the two
        /// members, such as an integer cast to the enum.
        /// </summary>
        public static SQLEngineType SQLEngine { get; set; }

        /// <summary>
        /// Prefix for table names: SCHEMA + "Tools" gives "[dbo].Tools" on SQL Server and plain
        /// "Tools" on SQLite, which has no dbo schema.
        /// </summary>
        public static string SCHEMA
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "[dbo].";
                    case SQLEngineType.SQLite:
                        return string.Empty;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Opening keyword for a common table expression that refers to itself; T-SQL has no
        /// RECURSIVE keyword, so SQL Server gets plain WITH.
        /// </summary>
        public static string RECURSIVE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "WITH";
                    case SQLEngineType.SQLite:
                        return "WITH RECURSIVE";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// In each _CS and _CI helper, only one engine gets a COLLATE clause. For example,
        /// CHAR_CS(10) gives "char(10) COLLATE sql_latin1_general_cp1_cs_as" on SQL Server and
        /// "char(10)" on SQLite, while CHAR_CI(10) gives "char(10)" on SQL Server and "char(10)
        /// COLLATE NOCASE" on SQLite.
        /// </summary>
        public static string CHAR_CS(int length)
        {
            return MakeCaseSensitive($"char({length})");
        }

        public static string NVARCHAR_CS(int length)
        {
            return MakeCaseSensitive($"nvarchar({length})");
        }

        public static string VARCHAR_CS(int length)
        {
            return MakeCaseSensitive($"varchar({length})");
        }

        public static string CHAR_CI(int length)
        {
            return MakeCaseInsensitive($"char({length})");
        }

        public static string NVARCHAR_CI(int length)
        {
            return MakeCaseInsensitive($"nvarchar({length})");
        }

        public static string VARCHAR_CI(int length)
        {
            return MakeCaseInsensitive($"varchar({length})");
        }

        /// <summary>
        /// A case insensitive column type that can be as long as the engine allows
        /// </summary>
        public static string NVARCHAR_MAX()
        {
            // SQLite text needs no length, so only the NOCASE collation is added there; SQL Server
            // gets no COLLATE clause, leaving the column's default collation.
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return "NVARCHAR(MAX)";
                case SQLEngineType.SQLite:
                    return MakeCaseInsensitive("text");
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds a concatenation query
        /// </summary>
        public static string CONCAT(List<string> strings)
        {
            // Each entry is an SQL expression inserted verbatim: ["a", "'-'", "b"] gives
            // "CONCAT(a, '-', b)" on SQL Server and "a || '-' || b" on SQLite. SQL Server's CONCAT
            // treats a NULL argument as an empty string, whereas SQLite's || yields NULL if any
            // operand is NULL.
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return "CONCAT(" + string.Join(", ", strings) + ")";
                case SQLEngineType.SQLite:
                    return string.Join(" || ", strings) ?? "";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds a concatenation query
        /// </summary>
        public static string CONCAT(string string1, string string2)
        {
            return CONCAT(new List<string>() { string1, string2 });
        }

        /// <summary>
        /// Database specific alter table query that can rename tables while maintaining constraints
        /// </summary>
        public static string RenameTableCommandText(string oldTableName, string newTableName)
        {
            // Table names are spliced in as given, so any quoting or brackets must already be part
            // of them. SQL Server needs the sp_rename procedure because its ALTER TABLE has no
            // rename clause.
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return "EXEC sp_rename '" + oldTableName + "', '" + newTableName + "'";
                case SQLEngineType.SQLite:
                    return "ALTER TABLE " + oldTableName + " RENAME TO " + newTableName + ";";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Appends a case-sensitive, accent-sensitive collation on SQL Server. SQLite's default
        /// comparison is already case-sensitive, so the type is returned unchanged there.
        /// </summary>
        private static string MakeCaseSensitive(string type)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return type + " COLLATE sql_latin1_general_cp1_cs_as";
                case SQLEngineType.SQLite:
                    return type;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Mirror of MakeCaseSensitive: SQLite gets COLLATE NOCASE, which folds only ASCII letters,
        /// while SQL Server keeps the type as given.
        /// </summary>
        private static string MakeCaseInsensitive(string type)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return type;
                case SQLEngineType.SQLite:
                    return type + " COLLATE NOCASE";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// body is everything after SELECT. qty goes before it on SQL Server but at the very end on
        /// SQLite, so body must not end with a semicolon. SelectTop("Id FROM Tools ORDER BY Id",
        /// "5") gives "SELECT TOP(5) Id FROM Tools ORDER BY Id" on SQL Server or "SELECT Id FROM
        /// Tools ORDER BY Id LIMIT 5" on SQLite.
        /// </summary>
        public static string SelectTop(string body, string qty)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return "SELECT TOP(" + qty + ") " + body;
                case SQLEngineType.SQLite:
                    return "SELECT " + body + " LIMIT " + qty;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Both return the current UTC time; SQLite's DATETIME('now') gives it as text in
        /// 'YYYY-MM-DD HH:MM:SS' form.
        /// </summary>
        public static string GETUTCDATE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "GETUTCDATE()";
                    case SQLEngineType.SQLite:
                        return "DATETIME('now')";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Avoids blank collation conflicts
        /// </summary>
        public static string NOTEMPTY
        {
            // Comparison suffix appended to a column expression: "Name" + NOTEMPTY gives
            // "Name<>N''" on SQL Server, where the N prefix makes the empty literal nvarchar.
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "<>N''";
                    case SQLEngineType.SQLite:
                        return "<>''";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Name prefix for a temporary table that exists until the current connection is closed
        /// </summary>
        public static string TEMP_TABLE_PREFIX
        {
            // SQL Server treats a table whose name starts with # as a local temporary table.
            // SQLite marks temporary tables with the TEMPORARY keyword in CREATE_TEMP_TABLE
            // instead, so the name gets no prefix there. Every later reference to the table must
            // use the same prefix.
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "#";
                    case SQLEngineType.SQLite:
                        return "";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// The table name follows directly: CREATE_TEMP_TABLE + "Ids (Id int)" gives "CREATE TABLE
        /// #Ids (Id int)" on SQL Server or "CREATE TEMPORARY TABLE Ids (Id int)" on SQLite.
        /// </summary>
        public static string CREATE_TEMP_TABLE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "CREATE TABLE " + TEMP_TABLE_PREFIX;
                    case SQLEngineType.SQLite:
                        return "CREATE TEMPORARY TABLE " + TEMP_TABLE_PREFIX;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Column type for an auto-numbered key, starting at 1 and stepping by 1 on SQL Server. On
        /// SQLite, INTEGER PRIMARY KEY makes the column the rowid alias, which both numbers the
        /// rows and declares the key. Pair it with IDENTITY_PK_CONSTRAINT, which adds the key only
        /// on SQL Server.
        /// </summary>
        public static string IDENTITY
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "int identity (1,1)";
                    case SQLEngineType.SQLite:
                        return "INTEGER PRIMARY KEY";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Starts with a comma so it can be appended after the last column definition: ("Tools",
        /// "Id") gives ", CONSTRAINT PK_Tools PRIMARY KEY (Id)". SQLite gets nothing because
        /// IDENTITY already declared the primary key there, and SQLite rejects a second one.
        /// </summary>
        public static string IDENTITY_PK_CONSTRAINT(string tableName, string columnName)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $", CONSTRAINT PK_{tableName} PRIMARY KEY ({columnName})";
                case SQLEngineType.SQLite:
                    return "";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Tells callers whether a MERGE statement can be used; SQLite has no MERGE, so it reports
        /// false.
        /// </summary>
        public static bool SupportsMerge
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return true;
                    case SQLEngineType.SQLite:
                        return false;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Paired with OutputInsertedValue to fetch the key of a new row. SQL Server returns the
        /// key from the INSERT itself, so no follow-up query is needed. SQLite needs this query
        /// afterwards on the same connection, because last_insert_rowid() reports that connection's
        /// most recent insert.
        /// </summary>
        public static string SELECT_LAST_INSERTED_ROW
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return string.Empty;
                    case SQLEngineType.SQLite:
                        return "SELECT last_insert_rowid();";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// On SQL Server this goes in an INSERT between the column list and VALUES, such as "OUTPUT
        /// INSERTED.Id", so the statement returns the new value as a result row.
        /// </summary>
        public static string OutputInsertedValue(string columnName)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $"OUTPUT INSERTED.{columnName}";
                case SQLEngineType.SQLite:
                    return string.Empty;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the text only when SQLEngine is SQLServer and an empty string otherwise, so a
        /// query can carry clauses that only SQL Server accepts.
        /// </summary>
        public static string IfSqlServer(string sqlServerText)
        {
            if (DalFactory.SQLEngine != SQLEngineType.SQLServer)
                return string.Empty;
            return sqlServerText;
        }

        /// <summary>
        /// Returns a new, unopened connection that the caller must open and dispose. The builder
        /// only supplies its string form, so it should come from the creator that matches
        /// SQLEngine.
        /// </summary>
        public static DbConnection GetDbConnection(DbConnectionStringBuilder connectionString)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlConnection(connectionString.ToString());
                case SQLEngineType.SQLite:
                    return new SQLiteConnection(connectionString.ToString());
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The connection must be of the current engine's type: the as cast yields null for any
        /// other type, leaving the command without a connection.
        /// </summary>
        public static DbCommand GetDbCommand(string cmdText, DbConnection connection)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlCommand(cmdText, connection as SqlConnection);
                case SQLEngineType.SQLite:
                    return new SQLiteCommand(cmdText, connection as SQLiteConnection);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// SQL Server keeps the SqlDbType as given. SQLite translates it to a DbType with
        /// GetDbType, so a type outside that mapping, such as SqlDbType.Text, throws
        /// NotSupportedException on SQLite but not on SQL Server.
        /// </summary>
        public static DbParameter GetDbParameter(string parameterName, SqlDbType sqlType, object value)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlParameter(parameterName, sqlType) { Value = value };
                case SQLEngineType.SQLite:
                    return new SQLiteParameter(parameterName, GetDbType(sqlType)) { Value = value };
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps only the listed SqlDbTypes; all four character types become DbType.String, and
        /// anything else throws.
        /// </summary>
        private static DbType GetDbType(SqlDbType sqlType)
        {
            switch (sqlType)
            {
                case SqlDbType.Bit:
                    return DbType.Int32; // SQLite does not support Boolean, use Integer
                case SqlDbType.Date:
                    return DbType.Date;
                case SqlDbType.DateTime:
                    return DbType.DateTime;
                case SqlDbType.Float:
                    return DbType.Double; // System.Data.SQLite will not return float (from SQLite db REAL type), even if that is explicitly what is defined. Use double
                case SqlDbType.Decimal:
                    return DbType.Decimal;
                case SqlDbType.Int:
                    return DbType.Int32;
                case SqlDbType.BigInt:
                    return DbType.Int64;
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                    return DbType.String;
                default:
                    throw new NotSupportedException($"Type {sqlType} is not supported");
            }
        }

        /// <summary>
        /// Used by BulkInsert to type each DataTable column. Booleans go in as Int32, like
        /// SqlDbType.Bit above. Only these seven type codes are accepted, so a long or Guid column
        /// throws NotSupportedException.
        /// </summary>
        private static DbType GetDbType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int32:
                    return DbType.Int32;
                case TypeCode.Boolean:
                    return DbType.Int32;
                case TypeCode.String:
                    return DbType.String;
                case TypeCode.DateTime:
                    return DbType.DateTime;
                case TypeCode.Single:
                    return DbType.Single;
                case TypeCode.Decimal:
                    return DbType.Decimal;
                case TypeCode.Double:
                    return DbType.Double;
                default:
                    throw new NotSupportedException($"Type {type} is not supported");
            }
        }

        /// <summary>
        /// ExecuteScalar boxes the first column, and a boxed value can only be unboxed to its own
        /// type. SQL Server returns int for a literal such as SELECT 1, while System.Data.SQLite
        /// returns long for integers. The command must return a row, since a null result cannot be
        /// unboxed.
        /// </summary>
        public static bool CheckIfCommandReturnsNonZero(DbCommand command)
        {
            switch (DalFactory.SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return (int)command.ExecuteScalar() != 0;
                case SQLEngineType.SQLite:
                    return (long)command.ExecuteScalar() != 0;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Copies every row of tableData into an existing table whose column names match the
        /// DataTable's. On SQL Server the columns are mapped by name, so their order need not
        /// match.
        /// </summary>
        public static void BulkInsert(DbConnection dbConnection, string tableName, DataTable tableData)
        {
            switch (DalFactory.SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    {
                        // CheckConstraints makes the server check table constraints during the
                        // copy, which bulk copy otherwise skips; the null argument means no
                        // external SqlTransaction is used.
                        using (var bulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.CheckConstraints, null))
                        {
                            bulkCopy.DestinationTableName = tableName;

                            foreach (DataColumn column in tableData.Columns)
                                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);

                            bulkCopy.WriteToServer(tableData);
                        }
                        break;
                    }

                case SQLEngineType.SQLite:
                    {
                        string tableNameSQLite = tableName.Replace("#", ""); // SQLite does not use "#" in temporary table names

                        // Column types go through GetDbType(Type), so a DataTable column of an
                        // unmapped type, such as long, fails here before any row is written.
                        using (var bulkInsert = new SQLiteBulkInsert(dbConnection as SQLiteConnection, tableNameSQLite) { AllowBulkInsert = true })
                        {
                            // Open columns from DataTable and align in SQLiteBulkInsert
                            foreach (DataColumn column in tableData.Columns)
                                bulkInsert.AddParameter(column.ColumnName, GetDbType(column.DataType));

                            // Write all rows
                            foreach (DataRow row in tableData.Rows)
                                bulkInsert.Insert(row.ItemArray);

                            // Make sure it's all flushed to database
                            bulkInsert.Flush();
                        }
                        break;
                    }

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// SqlServer
        /// </summary>
        public static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog)
        {
            return CreateSqlDatabaseConnectionString(dataSource, initialCatalog, null, null, useIntegratedSecurity: true);
        }

        /// <summary>
        /// SqlServer
        /// </summary>
        public static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog, string userId, string password)
        {
            return CreateSqlDatabaseConnectionString(dataSource, initialCatalog, userId, password, useIntegratedSecurity: false);
        }

        /// <summary>
        /// With integrated security the Windows identity is used and any password is cleared;
        /// otherwise userId and password are sent, and a null userId becomes an empty string. For
        /// example, ("srv", "Tools") gives Data Source=srv, Initial Catalog=Tools, Integrated
        /// Security=True and MultipleActiveResultSets=True.
        /// </summary>
        private static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog, string userId, string password, bool useIntegratedSecurity)
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder()
            {
                DataSource = dataSource,
                InitialCatalog = initialCatalog,
                UserID = userId ?? string.Empty,
                MultipleActiveResultSets = true // so I can execute multiple queries in one executeReader statement
            };
            if (useIntegratedSecurity)
            {
                sqlConnectionStringBuilder.Password = string.Empty;
                sqlConnectionStringBuilder.IntegratedSecurity = true;
            }
            else
            {
                sqlConnectionStringBuilder.Password = password;
                sqlConnectionStringBuilder.IntegratedSecurity = false;
            }

            return sqlConnectionStringBuilder;
        }

        /// <summary>
        /// SQLite (Database Version)
        /// </summary>
        public static DbConnectionStringBuilder CreateSqliteFileDatabaseConnectionString(string fileName)
        {
            // The request names the database file. FileTypesLocator resolves it to FullPath, and
            // Path.GetFullPath makes a relative result absolute against the current directory.
            var transferRequest = new WcfFileTransferRequest
            {
                Type = FileTypes.SqlDatabaseFile,
                FileName = fileName
            };

            // From the ClientDB, the database is in the same directory as the executable
            // From the DeviceDb, the database lives in fileIo that is designed to find the most up-to-date file
            bool executableFolderOutdated = fileName.Equals("Device");

            // Only the exact, case-sensitive name "Device" sets the flag; any other name,
            // including "device", leaves it false.
            var fileType = new FileTypesLocator(transferRequest, null, executableFolderOutdated);
            // Utc marks DateTime values read back as UTC. ForeignKeys is needed because SQLite
            // enforces foreign keys only on connections that turn them on.
            return new SQLiteConnectionStringBuilder()
            {
                DateTimeKind = DateTimeKind.Utc,
                DataSource = Path.GetFullPath(fileType.FullPath),
                Version = 3,
                ForeignKeys = true
            };
        }

        /// <summary>
        /// SQLite (Memory Version)
        /// </summary>
        public static DbConnectionStringBuilder CreateSqliteInMemoryDatabaseConnectionString()
        {
            // The shared-cache memory URI lets every connection opened with this string see the
            // same database instead of each getting a private one. Calling this also closes any
            // earlier keeper connection and opens a new one. If no other connection holds the old
            // database open, its contents are lost and the new database starts empty.
            var connectionString = new SQLiteConnectionStringBuilder()
            {
                FullUri = "file::memory:?cache=shared",
                Version = 3,
                DateTimeKind = DateTimeKind.Utc,
                ForeignKeys = true
            };
            OpenInMemoryCache(connectionString);
            return connectionString;
        }

        /// <summary>
        /// When an ambient System.Transactions transaction exists, the text is returned unchanged
        /// and that transaction decides the outcome. Otherwise commitTransaction defaults to false,
        /// which ends with ROLLBACK and discards the changes. With ("DELETE FROM T", true), SQLite
        /// gets BEGIN IMMEDIATE; DELETE FROM T; END TRANSACTION, and SQL Server gets BEGIN
        /// TRANSACTION; DELETE FROM T; COMMIT TRANSACTION.
        /// </summary>
        public static string WrapQueryInTransaction(string queryString, bool commitTransaction = false, bool preventConcurrency = true)
        {
            if (Transaction.Current != null)
            {
                // Transaction is active, do nothing
                return queryString;
            }
            else
            {
                // On SQLite, BEGIN IMMEDIATE takes the write lock at the start, so another writer
                // cannot get in between the query's reads and writes; plain BEGIN defers locking.
                // preventConcurrency has no effect on SQL Server.
                var beginTransaction = (SQLEngine == SQLEngineType.SQLite) ? (preventConcurrency ? "BEGIN IMMEDIATE" : "BEGIN") : "BEGIN TRANSACTION";
                var commit = commitTransaction ?
                    ((SQLEngine == SQLEngineType.SQLite) ? "END TRANSACTION" : "COMMIT TRANSACTION") :
                    "ROLLBACK TRANSACTION";

                return $@"
{beginTransaction};
{queryString};
{commit}";
            }
        }

        /// <summary>
        /// Closing the keeper connection lets SQLite drop the in-memory database once no other
        /// connection is using it.
        /// </summary>
        public static void ClearInMemoryCache()
        {
            if (mSQLiteMemoryCache != null)
                mSQLiteMemoryCache.Close();
        }

        /// <summary>
        /// Closes the previous keeper first, so at most one keeper is open at a time. The builder
        /// passes through GetDbConnection, so SQLEngine must be SQLite for an in-memory string to
        /// yield a SQLite connection.
        /// </summary>
        public static void OpenInMemoryCache(DbConnectionStringBuilder dbConnectionString)
        {
            ClearInMemoryCache();

            // Create connection for in-memory database to keep the data right
            // close on DalFactory.ClearInMemoryCache()
            mSQLiteMemoryCache = DalFactory.GetDbConnection(dbConnectionString);
            mSQLiteMemoryCache.Open();
        }
    }
}
