/*
 * Keeps all user-defined fields in one in-memory list. The constructor loads it, and RefreshCache
 * replaces it whole. Both queries answer from that list and never read the database.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI
{
    /// <summary>
    /// The user-defined fields of the database, read when made and on each refresh
    /// </summary>
    public class UserDefinedFieldCacheManager : IUserDefinedFieldCacheProvider
    {
        private List<WcfUserDefinedField> mFields = new List<WcfUserDefinedField>();

        public UserDefinedFieldCacheManager(DbConnection dbConnection)
        {
            RefreshCache(dbConnection);
        }

        public List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets target)
        {
            // Each call builds a new list, so callers can change it without touching the cache.
            return mFields.Where(f => f.TargetTable == target).ToList();
        }

        public List<WcfUserDefinedField> GetAllUserDefinedFields(DbConnection dbConnection)
        {
            // The connection argument is not read; the cached fields are copied as they stand.
            return mFields.ToList();
        }

        public void RefreshCache(DbConnection dbConnection)
        {
            // The list is replaced rather than changed, so lists handed out earlier keep the old
            // fields.
            mFields = new WcfUserDefinedFieldGetter(dbConnection).GetAll();
        }
    }
}
