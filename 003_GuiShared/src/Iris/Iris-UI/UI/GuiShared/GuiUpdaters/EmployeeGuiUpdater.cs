/*
 * Sends one employee update to the service and, when a new image file path is given, pushes the
 * image. It then applies the returned update locally and announces the employee id.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.FileManagement;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class EmployeeGuiUpdater : AbstractGuiUpdater
    {
        private readonly string mNewImageFilePath;
        public WcfEmployeeUpdate Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EmpGuiUpdater;

        public EmployeeGuiUpdater(WcfEmployeeUpdate update, string newImageFilePath = null)
        {
            Update = update;
            mNewImageFilePath = newImageFilePath;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new EmployeeUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<EmployeeUpdateEvent>().Publish(Update.Employee.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // An Id of -1 marks an employee not yet saved; the image push then has to wait until
            // the service has returned the saved employee.
            var isNewEmp = Update.Employee.Id == -1;
            // For an existing employee the image is pushed first and not wrapped, so a push
            // failure stops the service update.
            if (!isNewEmp && !string.IsNullOrWhiteSpace(mNewImageFilePath))
                new ImagePusher(Update.Employee, mNewImageFilePath, info).Push();

            // The service takes a list; the first returned element becomes Update for the local
            // apply and for FireEvents.
            Update =
                info.ServiceInterface.EmployeeUpdates(new List<WcfEmployeeUpdate> { Update }).FirstOrDefault();


            // For a new employee the push uses the returned employee and runs through
            // ErrorHandlerFactory with a display overlay, so its failure is handled there instead
            // of aborting the update.
            if (isNewEmp && !string.IsNullOrWhiteSpace(mNewImageFilePath))
                info.ErrorHandlerFactory(() =>
                        new ImagePusher(Update.Employee, mNewImageFilePath, info).Push(), ConditionLocations.ImageUpdaterUpdate,
                    HandlerType.DisplayOverlay);
        }
    }
}
