using System.Collections.Generic;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Adds items of T one at a time (a sync writes what the service streams)
    /// </summary>
    public interface IDbUpdater<T>
    {
        void Add(T item);
    }

    /// <summary>
    /// Adds a whole list of T in one go
    /// </summary>
    public interface IDbUpdaterBulk<T>
    {
        void Add(List<T> items);
    }

    /// <summary>
    /// Adds, changes and deletes items of T
    /// </summary>
    public interface IDbUpdaterFull<T> : IDbUpdater<T>, IDbUpdaterBulk<T>
    {
        void Update(T item);

        void Delete(T item);
    }
}
