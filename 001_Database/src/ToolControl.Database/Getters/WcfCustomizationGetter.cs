/*
 * Maps Customizations rows to WcfCustomization objects. It also declares two relation getters that
 * read which customization is the default, per type, for an employee or for a location. The two
 * relation getters differ only in table, alias and the owner column name they hand to their shared
 * base, which does the rest of the work.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Customizations table
    /// </summary>
    public class WcfCustomizationGetter : AbstractGetter<WcfCustomization>
    {
        public WcfCustomizationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Customizations";

        protected override string LocalAlias => "cust";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "CustomizationType", "Name", "OwnerId", "SerializedData" };

        public override WcfCustomization ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                // A null ID comes from a row with no customization behind it, such as an unmatched
                // left join, so the caller gets null instead of an object.
                return null;
            }
            // CustomizationType is cast straight from the stored int, so a number with no enum
            // member still yields a value. OwnerId stays null when the row has no owner.
            return new WcfCustomization
            {
                ID = id.Value,
                CustomizationType = (CustomizationTypes)ReadInt(dr, "CustomizationType"),
                Name = ReadString(dr, "Name"),
                OwnerId = ReadNullableInt(dr, "OwnerId"),
                SerializedData = ReadString(dr, "SerializedData"),
            };
        }
    }

    /// <summary>
    /// Reads the customization each employee uses by default, per type
    /// </summary>
    public class WcfEmployeeCustomizationRelationGetter : AbstractWcfCustomizationRelationGetter
    {
        /// <summary>
        /// Passes EmployeeID as the column that links each default customization to its owner. The
        /// location getter below passes LocationID the same way.
        /// </summary>
        public WcfEmployeeCustomizationRelationGetter(DbConnection dbConnection)
            : base(dbConnection, "EmployeeID")
        {
        }

        public override string Table => "EmployeeDefaultCustomizations";

        protected override string LocalAlias => "edc";
    }

    /// <summary>
    /// Reads the customization each location uses by default, per type
    /// </summary>
    public class WcfLocationCustomizationRelationGetter : AbstractWcfCustomizationRelationGetter
    {
        public WcfLocationCustomizationRelationGetter(DbConnection dbConnection)
            : base(dbConnection, "LocationID")
        {
        }

        public override string Table => "LocationDefaultCustomizations";

        protected override string LocalAlias => "ldc";
    }
}
