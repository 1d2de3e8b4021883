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

        //  A new PIN to store, or the stored one to delete
        public bool NeedsServiceUpdate => Pin != null || Delete;
    }
}
