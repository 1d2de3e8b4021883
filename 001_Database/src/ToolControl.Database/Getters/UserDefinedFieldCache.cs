using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// The user-defined fields of the database, read when made and on each refresh
    /// </summary>
    public class UserDefinedFieldCache : IUserDefinedFieldCacheProvider
    {
        private List<WcfUserDefinedField> mFields = new List<WcfUserDefinedField>();

        public UserDefinedFieldCache(DbConnection dbConnection)
        {
            RefreshCache(dbConnection);
        }

        public List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets target)
        {
            return mFields.Where(f => f.TargetTable == target).ToList();
        }

        public List<WcfUserDefinedField> GetAllUserDefinedFields(DbConnection dbConnection)
        {
            return mFields.ToList();
        }

        public void RefreshCache(DbConnection dbConnection)
        {
            mFields = new WcfUserDefinedFieldGetter(dbConnection).GetAll();
        }
    }
}
