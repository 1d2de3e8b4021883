using GuiShared;
using GuiShared.ServiceInterface;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    //  The admin client's service calls: one the service refuses for want of an admin session logs the signed in employee in to
    //  the service with the badge that signed in locally (as a device's admin mode does), and runs again
    public class AdminServiceOperationWrapper : ServiceOperationWrapper
    {
        public AdminServiceOperationWrapper(IDisplayManagerBase info)
            : base(info)
        {
        }

        protected override bool HandleAdminLoginRequired()
        {
            if (!mInfo.IsEmployeeLoggedIn)
            {
                return false;
            }
            WcfDropOffDeviceLogInInfo logIn = null;
            TryServiceOp(ConditionLocations.ADMIN_SHARED_COMMANDS_FORCE_LOGIN_BEFORE_POST_ACTION,
                () => logIn = mInfo.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, mInfo.CurrentEmployee.Badge), out _, skipAdminLogin: true);
            return logIn != null;
        }
    }
}
