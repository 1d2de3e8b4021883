/*
 * Runs the toolbox-specific part of an audit by launching the toolbox audit screen with the audits
 * in execution order. It then reports back to the base manager: a successful screen counts as
 * audit success, and anything else counts as a cancelled audit.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlDevice.Audit;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    //  The toolbox's audit: every drawer opened and closed again through the toolbox audit screen
    public class ToolboxAuditManager : AbstractAuditManager
    {
        public ToolboxAuditManager(IDeviceInfo deviceInfo, Action onAuditComplete)
            : base(deviceInfo, onAuditComplete)
        {
        }

        protected override void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder)
        {
            new ToolboxAuditVM(mDeviceInfo, true, success =>
            {
                if (success)
                {
                    OnDeviceSpecificAuditSuccess();
                }
                else
                {
                    OnDeviceSpecificAuditCancelled();
                }
            }, auditsInExecutionOrder).Launch();
        }
    }
}
