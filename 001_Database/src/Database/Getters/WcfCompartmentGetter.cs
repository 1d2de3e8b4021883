/*
 * Reads compartments by device location, compartment number, held tool, or whether the tool they
 * hold is deactivated, and maps each row to a WcfCompartment. Each lookup builds conditions and
 * parameters for the base Get. GetCompartmentQueryBuilderForFiltering exposes this getter's parent
 * join so other queries can filter on compartments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class WcfCompartmentGetter : AbstractGetter<WcfCompartment>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "LocationID",
            "CompartmentNumber",
            "Type",
            "ToolID"
        };
        public WcfCompartmentGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        public override string Table { get { return "Compartments"; } }
        protected override string LocalAlias { get { return "cmpt"; } }

        /// <summary>
        /// Wraps this getter's join to its parent in a plain query builder for use in filtering.
        /// </summary>
        public BasicQueryBuilder GetCompartmentQueryBuilderForFiltering()
        {
            return new BasicQueryBuilder(JoinToParent);
        }

        /// <summary>
        /// Returns every compartment at the given location.
        /// </summary>
        public List<WcfCompartment> FilterByDeviceLocation(int deviceLocationId)
        {
            List<string> conditions = new List<string>
            {
                Alias + ".LocationID = @locationId"
            };
            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId)
            };
            return Get(GetDbQuery(conditions), parameters, null);
        }

        /// <summary>
        /// Matches on both location and compartment number, and returns the first match or null.
        /// </summary>
        public WcfCompartment GetByDeviceLocationAndCompartmentNumber(int deviceLocationId, int compartmentNumber)
        {
            List<string> conditions = new List<string>
            {
                Alias + ".LocationID = @locationId",
                Alias + ".CompartmentNumber = @compartmentNumber"
            };
            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId),
                DalFactory.GetDbParameter("@compartmentNumber", SqlDbType.Int, compartmentNumber)
            };
            return Get(GetDbQuery(conditions), parameters, null).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first compartment holding the tool, or null when the tool is in no
        /// compartment.
        /// </summary>
        public WcfCompartment GetByToolId(int toolId)
        {
            List<string> conditions = new List<string>
            {
                Alias + ".ToolID = @toolId"
            };
            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };
            return Get(GetDbQuery(conditions), parameters, null).FirstOrDefault();
        }

        /// <summary>
        /// Finds compartments whose tool is deactivated. It creates its own tool getter for this
        /// one query.
        /// </summary>
        public List<WcfCompartment> FilterByContainsDeactivatedTool()
        {
            WcfToolGetter toolGetter = new WcfToolGetter(mDbConnection, Alias);
            // The inner join drops compartments with no tool, since their ToolId matches no tool
            // row.
            string joinedTable = toolGetter.InnerJoin + ".ID = " + Alias + ".ToolId";
            string conditions = toolGetter.Alias + ".Deactivated = 1";
            // The condition is a fixed literal, so null is passed for parameters.
            return Get(GetDbQuery(conditions, joinedTable), null, null);
        }

        public override WcfCompartment ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the row has no compartment and yields null.
            int? id = ReadNullableInt(dr, "ID");
            if(!id.HasValue)
            {
                return null;
            }
            int compartmentId = id.Value;
            int deviceLocationId = ReadInt(dr, "LocationID");
            int compartmentNumber = ReadInt(dr, "CompartmentNumber");
            // The constructor takes the type before the compartment number. ToolID is read as
            // nullable because a compartment can be empty.
            return new WcfCompartment(compartmentId,
                                      deviceLocationId,
                                      (CompartmentTypes)ReadInt(dr, "Type"),
                                      compartmentNumber,
                                      ReadNullableInt(dr, "ToolID"));
        }
    }
}
