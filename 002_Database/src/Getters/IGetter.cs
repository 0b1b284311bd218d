using System.Collections.Generic;
using System.Data.Common;
using Database.Update;

namespace Database.Getters
{
    /// <summary>
    /// Reads records of one type by primary key.
    /// </summary>
    public interface IGetter<T_GET, T_PK>
    {
        T_GET GetByPrimaryKey(T_PK key);
        DbCache<T_GET, T_PK> GetPrimaryKeyCache();
        List<T_GET> FilterByPrimaryKeys(IEnumerable<T_PK> keys);
        List<T_GET> GetAll();
        List<T_GET> GetAll(int offset, int limit, out int count);
    }

    /// <summary>
    /// Reads records with an int key over a connection of its own.
    /// </summary>
    public interface IGetter<T_GET>
    {
        IEnumerable<T_GET> FilterByPrimaryKeys(DbConnectionStringBuilder dbConnectionString, IEnumerable<int> keys);
    }
}
