namespace ToolControlSystem.Wcf
{
    public partial class WcfEmployeePin
    {
        public WcfEmployeePin()
        {
        }

        //  A PIN entered for an employee, on its way to the service that stores its hash
        public WcfEmployeePin(int employeeId, string pin)
        {
            EmployeeId = employeeId;
            Pin = pin;
        }
    }
}
