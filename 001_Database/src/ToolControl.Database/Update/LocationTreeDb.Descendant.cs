using System;
using System.Data;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    public partial class LocationTreeDb
    {
        /// <summary>
        /// True when location Id2 is location Id1 or sits under it
        /// </summary>
        public bool IsDescendant(WcfIdRelation relation)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = @ancestor AND Descendant = @descendant",
                P("@ancestor", SqlDbType.Int, relation.Id1), P("@descendant", SqlDbType.Int, relation.Id2))) > 0;
        }
    }
}
