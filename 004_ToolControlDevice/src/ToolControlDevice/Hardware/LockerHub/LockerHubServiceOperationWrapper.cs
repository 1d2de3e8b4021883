using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  A service call of a locker hub work flow, through the device's service wrapper (a failure throws a ToolControlException)
    public static class LockerHubServiceOperationWrapper
    {
        public static void TryServiceOp_Exception(IDeviceInfo info, ConditionLocations location, Action operation, bool skipAdminLogin = false, bool throwIfNoInterface = true)
        {
            info.ServiceWrapper.TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
        }
    }
}
