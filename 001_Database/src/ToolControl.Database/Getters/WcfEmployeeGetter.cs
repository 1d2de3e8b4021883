/*
 * Reads Employees rows into WcfEmployee objects, adding each employee's permanent and temporary
 * badge through two left joins on Badges. FilterByPermissionAtAllLocations works in memory. It
 * loads every employee with GetAll and asks ProfileDb for each employee's combined permissions at
 * each location.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Employees table with the employee's badges
    /// </summary>
    public class WcfEmployeeGetter : AbstractGetter<WcfEmployee>
    {
        public WcfEmployeeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Employees";

        protected override string LocalAlias => "emp";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "LastName", "FirstName", "MiddleInitial", "Title", "DisplayName", "CustomerID", "UserName",
            "HomeLocationID", "ShiftID", "ImageUpdated", "Email", "CellPhone", "Carrier", "Language"
        };

        /// <summary>
        /// Badges is joined twice, split by the Temporary flag. The selected columns are named
        /// alias_Badge, alias_TemporaryBadge and alias_TemporaryBadgeEnd so ExtractFromDataReader
        /// can read them as Badge, TemporaryBadge and TemporaryBadgeEnd. Each extra matching badge
        /// of one kind adds another row for the same employee.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Badges {Alias}_bdg ON {Alias}_bdg.EmployeeId = {Alias}.ID AND {Alias}_bdg.Temporary = 0",
                    $"{Alias}_bdg.Badge AS {Alias}_Badge"),
                new BasicQueryBuilder($"LEFT JOIN Badges {Alias}_tmp ON {Alias}_tmp.EmployeeId = {Alias}.ID AND {Alias}_tmp.Temporary = 1",
                    $"{Alias}_tmp.Badge AS {Alias}_TemporaryBadge, {Alias}_tmp.EndTime AS {Alias}_TemporaryBadgeEnd")
            };
        }

        /// <summary>
        /// The active employees whose profiles grant the permission at every one of the locations
        /// </summary>
        public List<WcfEmployee> FilterByPermissionAtAllLocations(Permissions permission, List<int> locationIds)
        {
            // One ProfileDb on the same connection serves every permission lookup below.
            var profileDb = new ProfileDb(mDbConnection);
            // Deactivated employees are dropped before any lookup. After that, each active
            // employee costs one permission lookup per location until one fails, and the
            // permission's int value indexes the combined permissions. With an empty locationIds,
            // All is true, so every active employee is returned.
            return GetAll().Where(e => !e.Deactivated &&
                locationIds.All(locationId => profileDb.GetEmployeeCombinedPermissions(e.Id, locationId)[(int)permission])).ToList();
        }

        public override WcfEmployee ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // Read first so the temporary badge object is built only when a temporary badge row
            // was joined.
            var temporaryBadge = ReadString(dr, "TemporaryBadge");
            var language = ReadNullableInt(dr, "Language");
            // A temporary badge with no EndTime gets DateTime.MaxValue, so it compares later than
            // any real time. Language stays null unless stored, and is otherwise cast to
            // Languages.
            return new WcfEmployee
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                LastName = ReadString(dr, "LastName"),
                FirstName = ReadString(dr, "FirstName"),
                MiddleInitial = ReadString(dr, "MiddleInitial"),
                Title = ReadString(dr, "Title"),
                DisplayName = ReadString(dr, "DisplayName"),
                CustomerId = ReadString(dr, "CustomerID"),
                UserName = ReadString(dr, "UserName"),
                HomeLocationId = ReadInt(dr, "HomeLocationID"),
                ShiftId = ReadNullableInt(dr, "ShiftID"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                Email = ReadString(dr, "Email"),
                CellPhone = ReadString(dr, "CellPhone"),
                Carrier = ReadNullableInt(dr, "Carrier"),
                Language = language.HasValue ? (Languages?)language.Value : null,
                Badge = ReadString(dr, "Badge"),
                TemporaryBadge = temporaryBadge == null ? null : new WcfTemporaryBadge
                {
                    Badge = temporaryBadge,
                    EndTime = ReadNullableDateTime(dr, "TemporaryBadgeEnd") ?? DateTime.MaxValue
                },
            };
        }
    }
}
