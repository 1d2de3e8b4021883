using System.Data.Common;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// A part of a SELECT: the columns it reads and the joins it needs
    /// </summary>
    public interface IQueryBuilder
    {
        string Alias { get; }

        string JoinToParent { get; }

        string Selects { get; }

        string Joins { get; }

        void RefreshDbConnection(DbConnection newConnection);
    }
}
