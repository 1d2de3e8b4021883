using System;
using System.Data;
using System.Linq;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    public partial class LocationTreeDb
    {
        /// <summary>
        /// The names of the location's ancestors down to the location, joined by '/': from the root location given
        /// (when it is an ancestor), else from the top of the tree
        /// </summary>
        public string GetLocationPath(int locationId, int rootLocationId = -1)
        {
            var ancestors = Read(mDbConnection, @"SELECT l.ID, l.Name FROM LocationsClosure lc INNER JOIN Locations l ON l.ID = lc.Ancestor
                WHERE lc.Descendant = @id ORDER BY lc.Depth DESC", dr => (Id: Convert.ToInt32(dr[0]), Name: (string)dr[1]),
                P("@id", SqlDbType.Int, locationId));
            var rootIndex = ancestors.FindIndex(a => a.Id == rootLocationId);
            return string.Join("/", ancestors.Skip(Math.Max(rootIndex, 0)).Select(a => a.Name));
        }
    }
}
