/*
 * Inserts rows into one SQLite table through a single parameterized INSERT, built on the first
 * Insert and reused for every later row. Callers add each column with AddParameter first, then
 * call Insert once per row with the values in the same order. When AllowBulkInsert is set and
 * there is no ambient System.Transactions transaction, the rows share one SQLite transaction.
 * Flush commits it, and Dispose rolls back whatever was not flushed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace ToolControl.Database
{
    /// <summary>
    /// Inserts rows into one SQLite table through one prepared command; with AllowBulkInsert
    /// the rows go in one transaction that Flush commits
    /// </summary>
    public class SQLiteBulkInsert : IDisposable
    {
        private readonly SQLiteConnection mConnection;
        private readonly string mTableName;
        private readonly List<SQLiteParameter> mParameters = new List<SQLiteParameter>();
        private SQLiteCommand mCommand;
        private SQLiteTransaction mTransaction;

        public SQLiteBulkInsert(SQLiteConnection connection, string tableName)
        {
            mConnection = connection;
            mTableName = tableName;
        }

        public bool AllowBulkInsert { get; set; }

        public void AddParameter(string name, DbType dbType)
        {
            // For example, AddParameter("Name", DbType.String) makes @Name bound to column [Name].
            // The command is built from this list on the first Insert, so a parameter added after
            // that is not part of it.
            mParameters.Add(new SQLiteParameter("@" + name, dbType) { SourceColumn = name });
        }

        public void Insert(object[] values)
        {
            if (values.Length != mParameters.Count)
            {
                throw new ArgumentException($"{values.Length} values for {mParameters.Count} columns of {mTableName}");
            }
            if (mCommand == null)
            {
                // A transaction is opened at most once per command, and only when no ambient
                // transaction is present.
                if (AllowBulkInsert && System.Transactions.Transaction.Current == null)
                {
                    mTransaction = mConnection.BeginTransaction();
                }
                mCommand = new SQLiteCommand(
                    $"INSERT INTO {mTableName} ({string.Join(", ", mParameters.Select(p => "[" + p.SourceColumn + "]"))}) VALUES ({string.Join(", ", mParameters.Select(p => p.ParameterName))})",
                    mConnection, mTransaction);
                mCommand.Parameters.AddRange(mParameters.ToArray());
            }
            for (int i = 0; i < values.Length; i++)
            {
                // Null values become DBNull, and the same parameter objects are overwritten for
                // each row.
                mParameters[i].Value = values[i] ?? DBNull.Value;
            }
            mCommand.ExecuteNonQuery();
        }

        public void Flush()
        {
            // After a Flush, the next Insert builds a new command and, with AllowBulkInsert, opens
            // a new transaction.
            mTransaction?.Commit();
            mTransaction?.Dispose();
            mTransaction = null;
            mCommand?.Dispose();
            mCommand = null;
        }

        public void Dispose()
        {
            // Rows inserted since the last Flush are rolled back.
            mTransaction?.Rollback();
            mTransaction?.Dispose();
            mTransaction = null;
            mCommand?.Dispose();
            mCommand = null;
        }
    }
}
