using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// The user-defined fields of each target table, read once from the database
    /// </summary>
    public interface IUserDefinedFieldCacheProvider
    {
        List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets target);

        List<WcfUserDefinedField> GetAllUserDefinedFields(DbConnection dbConnection);

        void RefreshCache(DbConnection dbConnection);
    }
}
