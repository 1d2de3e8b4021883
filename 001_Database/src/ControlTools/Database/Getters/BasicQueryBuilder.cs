/*
 * A fixed query fragment: it holds a join clause and optional select and join text for a composite
 * getter, has an empty alias and ignores connection refreshes.
 */
using System.Data.Common;

namespace ToolControl.Database.Getters
{
    public class BasicQueryBuilder : IQueryBuilder
    {
        public string Alias { get; } = string.Empty;
        public BasicQueryBuilder(string joinToParent, string selects = null, string joins = null)
        {
            JoinToParent = joinToParent;
            Selects = selects;
            Joins = joins;
        }
        public string JoinToParent { get; }
        public string Selects { get; }
        public string Joins { get; }
        public void RefreshDbConnection(DbConnection newConnection) { }
    }
}
