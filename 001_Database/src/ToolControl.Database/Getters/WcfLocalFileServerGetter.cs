/*
 * Reads LocalFileServers rows into WcfLocalFileServer objects with their ID, server path and
 * notes, leaving the query and lookups by ID to the shared base.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the LocalFileServers table
    /// </summary>
    public class WcfLocalFileServerGetter : AbstractGetter<WcfLocalFileServer>
    {
        public WcfLocalFileServerGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "LocalFileServers";

        protected override string LocalAlias => "lfs";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "ServerPath", "Notes" };

        public override WcfLocalFileServer ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                // A null ID means no server row stands behind the reader, for example when this
                // getter is left-joined under another table, so the caller gets null.
                return null;
            }
            return new WcfLocalFileServer
            {
                Id = id.Value,
                ServerPath = ReadString(dr, "ServerPath"),
                Notes = ReadString(dr, "Notes"),
            };
        }
    }
}
