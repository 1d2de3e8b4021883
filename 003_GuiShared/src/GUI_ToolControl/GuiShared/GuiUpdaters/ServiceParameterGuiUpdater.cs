/*
 * Applies the service parameter set locally through a ServiceParameterUpdater or through the
 * service. An SMTP password given separately is sent only on the service path. Afterward it
 * publishes the whole parameter set. When the authentication settings name an employee, it also
 * publishes an employee update for that employee.
 */
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class ServiceParameterGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// The password travels to the service as its own argument rather than inside Update. The
        /// local updater gets null in that position instead.
        /// </summary>
        string mUpdatedSmtpPassword = null;
        public WcfServiceParameters Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiParameterUpdate;

        public ServiceParameterGuiUpdater(WcfServiceParameters parms, string updatedSmtpPassword = null)
            : base()
        {
            Update = parms;
            mUpdatedSmtpPassword = updatedSmtpPassword;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.ServiceParametersUpdateEvent>().Publish(Update);
            // Both checks are needed: AuthenticationParams can be null, and EmployeeId is
            // nullable. The cast to int is reached only when a value exists.
            if (Update.AuthenticationParams != null) {
                if (Update.AuthenticationParams.EmployeeId != null) {
                    eventAggregator.GetEvent<Events.EmployeeUpdateEvent>().Publish((int)Update.AuthenticationParams.EmployeeId);
                }
            }
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ServiceParameterUpdater(Update, null, false);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The reply replaces Update, so the parameters published afterward are the ones the
            // service returned.
            Update = info.ServiceInterface.ParametersUpdate(Update, mUpdatedSmtpPassword, GetDeviceLoggedInEmployeeIdOverride(info));
        }
    }
}
