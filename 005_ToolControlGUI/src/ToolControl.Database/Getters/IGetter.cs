using System.Collections.Generic;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads every item, or a page of them with the count of all
    /// </summary>
    public interface IGetter<T>
    {
        List<T> GetAll();

        List<T> GetAll(int offset, int limit, out int count);
    }

    /// <summary>
    /// Reads items by their primary key
    /// </summary>
    public interface IGetter<T, TKey>
    {
        T GetByPrimaryKey(TKey key);

        List<T> FilterByPrimaryKeys(IEnumerable<TKey> keys);

        DbCache<T, TKey> GetPrimaryKeyCache();
    }
}
