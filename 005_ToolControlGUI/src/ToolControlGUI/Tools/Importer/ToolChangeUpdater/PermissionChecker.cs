/*
 * Checks once per home location that the importing employee may edit tools there. Every permission
 * the importer requires must pass in the location tree, and the location must exist and be a valid
 * tool home. Locations that pass are remembered for the life of the instance, so later tools at
 * the same home location skip the database checks; a failing location throws and is not
 * remembered.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Enums = ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    class PermissionChecker
    {
        readonly List<Enums.Permissions> mRequiredPermissions;
        readonly LocationTreeDb mLocTreeDb;
        readonly WcfLocationGetter mLocationGetter;
        /// <summary>
        /// Home location ids that have passed both checks.
        /// </summary>
        readonly List<int> mLocationsChecked; 

        public PermissionChecker(DbConnection dbConnection, AbstractImporter importer)
        {
            mRequiredPermissions = importer.GetRequiredPermissions();
            mLocTreeDb = new LocationTreeDb(dbConnection);
            mLocationGetter = new WcfLocationGetter(dbConnection);
            mLocationsChecked = new List<int>();
        }

        public void CheckLocation(int homeLocId, int toolId, int employeeId, ConditionLocations importExecuteLocation)
        {
            if (mLocationsChecked.Contains(homeLocId)) return;

            // Any single missing permission fails the check, reported against the tool that first
            // hit this location.
            if (mRequiredPermissions.Any(p => !mLocTreeDb.PermissionCheck(employeeId, homeLocId, p)))
            {
                throw new ToolControlValidationException(importExecuteLocation, new List<ValidationError>
                {
                    new ValidationError(
                        toolId,
                        ValidationErrorTypes.NotAuthorized,
                        FieldTypes.ToolID,
                        toolId.ToString(),
                        string.Format("Not Authorized to edit ToolID {0}", toolId))
                });
            }
                    
            // A missing location yields null, and != true treats that the same as a location type
            // that is not a valid tool home.
            if (mLocationGetter.GetByPrimaryKey(homeLocId)?.LocationType.IsValidToolHome() != true)
            {
                throw new ToolControlValidationException(importExecuteLocation, new List<ValidationError>
                {
                    new ValidationError(
                        toolId,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.ToolID,
                        toolId.ToString(),
                        string.Format("ToolID {0} cannot be edited in location {1}.", toolId, homeLocId))
                });
            }

            mLocationsChecked.Add(homeLocId);
        }
    }
}
