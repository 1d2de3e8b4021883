using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// What every tool display of a list shares, read once from the database: the status types, the titles of the
    /// tool's user-defined fields, the overdue time of issued tools and how a tool's grid and detail texts are made
    /// ({0} part number, {1} description, {2} serial number, {3} customer id, {4} tag, {5} user 01, {6} user 02)
    /// </summary>
    public class ToolDisplayCache
    {
        public ToolDisplayCache(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            StatusTypes = new WcfStatusTypeGetter(dbConnection).GetAll();
            var parametersDb = new ServiceParametersDb(dbConnection);
            var titles = parametersDb.GetUserDefinedFieldTitles();
            UserDefinedFieldTitle01 = titles[0];
            UserDefinedFieldTitle02 = titles[1];
            IssuedToolsPastDueTimeMinutes = parametersDb.GetIssuedToolsPastDueTimeMinutes();
        }

        public List<WcfStatusType> StatusTypes { get; }

        public string UserDefinedFieldTitle01 { get; }

        public string UserDefinedFieldTitle02 { get; }

        public int IssuedToolsPastDueTimeMinutes { get; }

        public string PrimaryStringFormat { get; } = "{0}";

        public string DetailsStringFormat { get; } = "{1}";

        public Func<string> PrimaryHeaderGetter { get; } = () => GUIStrings.PartNumber;
    }
}
