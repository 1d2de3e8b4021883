/*
 * Supplies the employee-specific parts of the certifications editor: editing needs
 * EmployeeInfoEdit, and the ticked ids come from the employee's certification rows.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Employees.Certifications
{
    //  The certifications the selected employee holds, ticked among all certifications
    public class EmployeeCertificationsEditorVM : AbstractCertificationsEditorVM
    {
        public EmployeeCertificationsEditorVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override Permissions EditPermission => Permissions.EmployeeInfoEdit;

        protected override IEnumerable<int> GetSelectedIds(DbConnection dbConnection, int employeeId)
        {
            // Id2 is the value the base Load matches against WcfCertification.Id.
            return new EmployeeCertificationsGetter(dbConnection).FilterByEmployeeId(employeeId).Select(r => r.Id2);
        }
    }
}
