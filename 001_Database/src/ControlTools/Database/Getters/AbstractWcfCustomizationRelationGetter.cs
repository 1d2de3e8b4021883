/*
 * Reads customization relations from a table whose owner-id column is named by the subclass. Each
 * relation is an owner id, a customization type and a customization id. Rows are keyed by the
 * owner id and type pair, which PrimaryKey and GetPrimaryKeyFilters both use.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Abstract Getter for WcfCustomizationRelation
    /// </summary>
    public abstract class AbstractWcfCustomizationRelationGetter : AbstractGetter<WcfCustomizationRelation, (int OwnerId, CustomizationTypes Type)>
    {
        private readonly string mOwnerIdColumnName;

        public AbstractWcfCustomizationRelationGetter(DbConnection dbConnection, string ownerIdColumnName, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            mOwnerIdColumnName = ownerIdColumnName;
            ColumnNames = new List<string>
            {
                mOwnerIdColumnName,
                nameof(WcfCustomizationRelation.CustomizationType),
                nameof(WcfCustomizationRelation.CustomizationId)
            };
        }

        protected override List<string> ColumnNames { get; }

        /// <summary>
        /// Owner id and customization type together form the key; customization id is not part of
        /// it.
        /// </summary>
        internal override string PrimaryKey => $"{Alias}_{mOwnerIdColumnName}, {Alias}_{nameof(WcfCustomizationRelation.CustomizationType)}";

        /// <summary>
        /// The type is passed as its integer value to match the int column.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int OwnerId, CustomizationTypes Type) key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($"{Alias}.{mOwnerIdColumnName} = @ownerId", DalFactory.GetDbParameter("@ownerId", System.Data.SqlDbType.Int, key.OwnerId)),
                new Tuple<string, DbParameter>($"{Alias}.{nameof(WcfCustomizationRelation.CustomizationType)} = @type", DalFactory.GetDbParameter("@type", System.Data.SqlDbType.Int, (int)key.Type))
            };
        }

        /// <summary>
        /// Returns every relation of one owner, across all customization types.
        /// </summary>
        public List<WcfCustomizationRelation> FilterByOwnerId(int ownerId)
        {
            string where = $"{Alias}.{mOwnerIdColumnName} = @ownerId";

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@ownerId", System.Data.SqlDbType.Int, ownerId),
            };

            var dbQuery = GetDbQuery(filters: where);

            return Get(dbQuery, parameters);
        }

        public override WcfCustomizationRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null owner id means there is no relation row, so null is returned instead of an
            // item.
            var ownerId = ReadNullableInt(dr, mOwnerIdColumnName);
            if (!ownerId.HasValue)
                return null;

            // The stored integer is cast straight to CustomizationTypes without checking that it
            // is a defined value.
            var customizationType = (CustomizationTypes)ReadInt(dr, nameof(WcfCustomizationRelation.CustomizationType));

            return new WcfCustomizationRelation(ownerId.Value, ReadInt(dr, nameof(WcfCustomizationRelation.CustomizationId)), customizationType);
        }
    }
}
