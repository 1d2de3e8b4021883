using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Audit
{
    //  An audit at the device: the audit types of its location, in order, run by the device's own audit screens; the callback runs when they end or there are none
    public abstract class AbstractAuditManager : NotifyPropertyChangedBase, IDisposable
    {
        protected readonly IDeviceInfo mDeviceInfo;
        private Action mOnAuditComplete;
        private List<AuditScreenObject> mAuditsInExecutionOrder;

        protected AbstractAuditManager(IDeviceInfo deviceInfo, Action onAuditComplete)
        {
            mDeviceInfo = deviceInfo;
            mOnAuditComplete = onAuditComplete;
        }

        public void Launch()
        {
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                mAuditsInExecutionOrder = new WcfAuditTypeGetter(connection).FilterByLocation(mDeviceInfo.DeviceLocation.Id)
                    .OrderBy(a => a.Id).Select(a => new AuditScreenObject(a)).ToList();
            }
            if (mAuditsInExecutionOrder.Count == 0)
            {
                Log.Write("No audit types at this device");
                new MessageOverlayVM(GUIStrings.NoneAvailable, mDeviceInfo, Close).Launch();
                return;
            }
            CallBeginDeviceAudit();
        }

        protected void CallBeginDeviceAudit()
        {
            BeginDeviceSpecificAudit(mAuditsInExecutionOrder);
        }

        protected abstract void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder);

        protected void OnDeviceSpecificAuditSuccess()
        {
            Log.Write("Audit complete");
            Complete();
        }

        protected void OnDeviceSpecificAuditCancelled()
        {
            Log.Write("Audit cancelled");
            Dispose();
            Complete();
        }

        //  the audit ends before it was done
        protected void Close()
        {
            OnDeviceSpecificAuditCancelled();
        }

        //  a completed audit stays until its owner disposes it (the hub's re-audits a compartment selected after it)
        private void Complete()
        {
            var callback = mOnAuditComplete;
            mOnAuditComplete = null;
            callback?.Invoke();
        }

        public virtual void Dispose()
        {
        }
    }
}
