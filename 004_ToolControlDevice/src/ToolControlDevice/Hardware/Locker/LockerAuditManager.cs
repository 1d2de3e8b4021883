using System;
using System.Collections.Generic;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    //  The RFID locker's audit: the logged in employee's tools on the summary screen in audit mode, until they answer it
    public class LockerAuditManager
    {
        private readonly IDeviceInfo mInfo;
        private readonly Action mCompletedCallback;

        public LockerAuditManager(IDeviceInfo info, Action completedCallback)
        {
            mInfo = info;
            mCompletedCallback = completedCallback;
        }

        public void Launch()
        {
            new LockerSummaryDisplayVM(mInfo, new List<WcfToolChangeUpdate>(), OnSummaryResponse, true).Launch();
        }

        private void OnSummaryResponse(LockerSummaryScreenResponses response)
        {
            Log.Write($"Locker audit: {response}");
            mCompletedCallback?.Invoke();
        }
    }
}
