/*
 * Plugs master tools into the shared certifications editor: the base lists and edits, and this
 * class supplies the permission and the already chosen ids.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlGUI.Employees.Certifications;
using ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools
{
    //  The certifications an employee needs for the selected master tool, ticked among all certifications
    public class MasterToolsCertificationsVM : AbstractCertificationsEditorVM
    {
        public MasterToolsCertificationsVM(IDisplayManagerInfo info) : base(info)
        {
        }

        /// <summary>
        /// Editing needs the MasterToolsEdit right.
        /// </summary>
        protected override Permissions EditPermission => Permissions.MasterToolsEdit;

        protected override IEnumerable<int> GetSelectedIds(DbConnection dbConnection, int masterToolId)
        {
            // The ids ticked are the second id of each master tool–certification link row for this
            // master tool.
            return new MasterTools_CertificationsGetter(dbConnection).FilterByMasterToolId(masterToolId).Select(r => r.Id2);
        }
    }
}
