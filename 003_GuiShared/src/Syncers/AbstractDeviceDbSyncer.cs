/*
 * Specialises the database syncer for a device joining a location. It keeps the location id for
 * derived classes and turns the notification, report, scheduled-report and service-parameter steps
 * into no-ops. Customization sync is the one step it fills in: it pulls customizations and their
 * employee and location relations from stream requests into the customization database, reporting
 * status and logging each stage.
 */
using ToolControl.Database.Update;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.ServiceInterface
{
    public abstract class AbstractDeviceDbSyncer : DbSyncer
    {
        /// <summary>
        /// Set once by the constructor and not read in this class.
        /// </summary>
        protected readonly int mJoiningLocationId;

        protected AbstractDeviceDbSyncer(int joiningLocationId, IDisplayManagerBase info) 
            : base(info)
        {
            mJoiningLocationId = joiningLocationId;
        }

        /// <summary>
        /// An empty override means this sync step does nothing for devices; the three overrides
        /// below work the same way.
        /// </summary>
        protected override void NotificationsSync()
        {
        }

        protected override void ReportsSync()
        {
        }

        protected override void ScheduledReportsSync()
        {
        }

        protected override void ServiceParametersSync()
        {
        }

        protected override void CustomizationSync()
        {
            SynchronizationStatusUpdated(GUIStrings.CustomSettings);
            mLog.Append("CustomizationSync ");
            var db = new CustomizationDb(mDbConnection, mUseServiceDb);
            
            // Customization rows are bulk-written before either relation list is added.
            var wcfItems = DeserializeStreamRequest<List<WcfCustomization>>(new WcfDbStreamRequest() 
                { DataType = DbStreamDataTypes.Customization });
            WriteItemsToDbBulk(wcfItems, db);

            //Employee Relations
            mLog.Append("Employee customizations: ");
            var relations = DeserializeStreamRequest<List<WcfCustomizationRelation>>(new WcfDbStreamRequest()
                { DataType = DbStreamDataTypes.CustomizationEmployeeRelation });
            db.AddEmployeeRelations(relations);

            //Locations Relations
            mLog.Append("\nLocation customizations: ");
            var locationRelations = DeserializeStreamRequest<List<WcfCustomizationRelation>>(new WcfDbStreamRequest()
                { DataType = DbStreamDataTypes.CustomizationLocationRelation });
            db.AddLocationRelations(locationRelations);

            mLog.Append("\n");
        }
    }
}
