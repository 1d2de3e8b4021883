using System;
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    //  The service's operations for the drop-off devices (lockers); the device's service interface holds them
    [ServiceContract]
    public interface IDropOffDeviceService
    {
        //  The employee the credential (a badge, or a user name with its password) belongs to, checked by the service
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDropOffDeviceLogInInfo LogIn(AuthenticationCredentialTypes credentialType, string credential, string password = null);

        //  Ends the employee session LogIn began
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void LogOut();

        //  The tools in process at the location or on their way to it
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> ToolsInProcessFilterByLocationIdOrDestLocationId(int locationId);

        //  The tools in process on their way to the location, each with its tool or personal tool
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<(WcfToolInProcess, WcfToolDisplay, WcfPersonalTool)> ToolsInProcessFilterByDestLocationId(int locationId);

        //  The delivered tools in process wait in the compartment for the employee to receive them
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolsWaitingToBeReceived(int compartment, int employeeId, List<int> toolInProcessIds);

        //  The employee's personal tools that can be dropped off
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPersonalTool> GetPersonalToolDropOffCandidatesList(int employeeId);

        //  The tools in process at the location, each with its tool (null for a personal tool) or its personal tool
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<Tuple<WcfToolInProcess, WcfToolDisplay, WcfPersonalTool>> ToolsInProcessWithToolFilterByLocationId(int locationId);
    }
}
