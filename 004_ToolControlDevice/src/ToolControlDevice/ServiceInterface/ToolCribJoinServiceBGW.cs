/*
 * Specializes the kit-based join-service background worker for a tool-crib device. It decides
 * whether the join is a restore from the device serial number. On a MissingRequired error, it
 * clears the stored software-configuration status before the base error handling runs.
 */
using GuiShared;
using GuiShared.ServiceInterface;
using System.Data.Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.ToolControlExceptions;

namespace ToolControlDevice.ServiceInterface
{
    public class ToolCribJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        #region Constructors
        public ToolCribJoinServiceBGW(IDeviceInfo info,
                                      string deviceSerialNumber,
                                      JoinServiceInfo joinInfo,
                                      bool restartRequired)                                         
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
        #endregion

        #region AbstractJoinServiceBgwHandler Implementation

        /// <summary>
        /// True for every serial number except the one fixed value compared here.
        /// </summary>
        protected override bool IsRestore => mDeviceSerialNumber != "Z99AA000";

        /// <summary>
        /// For MissingRequired only, SwConfigStatus is set to null in the device parameters
        /// database. The base handler is then called for every condition.
        /// </summary>
        protected override void DoWorkErrorHandler(ToolControlSystem.ToolControlException tce)
        {            
            if (tce.Condition.Condition == ConditionCodes.MissingRequired)
            {
                using (DbConnection linkedConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    linkedConnection.Open();
                    DeviceParametersDb dal = new DeviceParametersDb(linkedConnection);
                    dal.UpdateSingleParameter(ParameterNamesDevice.SwConfigStatus, null);
                }
            }
            base.DoWorkErrorHandler(tce);
        }
        #endregion
        
    }
}
