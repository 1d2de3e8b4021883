using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlOperations;
using ToolControlSystem.Enums;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Runtime.Serialization;
using System.Data.SqlClient;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using System.Data;
using System.Data.Common;
using ToolControlSystem;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For Reports
    /// </summary>
    [DataContract]
    public class EventForensicsNode : ReportTreeNode
    {
        #region Constructors
        /// <summary>
        /// CancelCommand can always execute; the cancel work runs as a background task with
        /// exception logging, so the caller is not blocked.
        /// </summary>
        public EventForensicsNode(ReportTreeNode parent)
            : base(parent, ReportHeadersEnum.ForensicModeMessage, false, 1,  null, false, isFreezeable: true)
        {
            CancelCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(CancelCommandExecute)
            };
        }
        #endregion

        #region Data Members
        /// <summary>
        /// These DataMember fields carry the forensic filter through DataContract serialization.
        /// The cancel callback is not among them.
        /// </summary>
        [DataMember]private EventLogDataTypes? mType;
        [DataMember]private int mItemId;
        [DataMember]private int? mDrawer;
        [DataMember]private int? mDeviceLocationID;
        [DataMember]private LocationTypes? mDeviceLocationType;
        #endregion

        #region Methods
        /// <summary>
        /// All location fields are reset to null before anything is assigned, so a drawer or device
        /// from an earlier activation never carries over. They are kept only for Tool filters on
        /// SUDS or vending machine locations.
        /// </summary>
        public void ActivateForensicsMode(EventLogDataTypes type, int itemId, int drawer, int? deviceLocationId, LocationTypes deviceLocationType, string displayLabel, Action cancelCallback)
        {
            mType = type;
            mItemId = itemId;
            DisplayLabel = displayLabel;
            mCancelCallback = cancelCallback;
            mDeviceLocationID = null;
            mDrawer = null;
            mDeviceLocationType = null;

            if (deviceLocationType == LocationTypes.SUDS || deviceLocationType == LocationTypes.VendingMachine)
            {
                //We only want to use the drawer and such for Tool filters for SUDS and Vending Machines
                if (type == EventLogDataTypes.Tool)
                {
                    mDeviceLocationID = deviceLocationId;
                    mDrawer = drawer;
                    mDeviceLocationType = deviceLocationType;
                }
            }

            // An empty property name tells listeners that every property may have changed, which
            // covers both IsActive and DisplayLabel.
            OnPropertyChanged(string.Empty);
        }

        private void CancelCommandExecute()
        {
            // Clearing the type makes IsActive false before the callback is queued on a separate
            // background task.
            mType = null;
            BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mCancelCallback?.Invoke());
        }

        /// <summary>
        /// This requires an active filter, because mType.Value throws when no type is set.
        /// Parameters are appended to the caller's list, and the query must also join the master
        /// tool alias.
        /// </summary>
        public string GetSqlWhereFilter(string eventLogTableAlias, string masterToolTableAlias, List<DbParameter> parameters)
        {
            parameters.Add(DalFactory.GetDbParameter("@objectType", SqlDbType.Int, (int)mType.Value));
            parameters.Add(DalFactory.GetDbParameter("@filterID", SqlDbType.Int, mItemId));

            //Always return events where this item is was the item or were
            //We also want to add additional info like related items or routable items that were part of the
            //same transaction
            var selects = new List<string>()
            {
                $"({eventLogTableAlias}.DataType = @objectType AND ({eventLogTableAlias}.DataIdIs = @filterID OR {eventLogTableAlias}.DataIDWas = @filterID))"
            };

            //First look at the filter type to add any additional like items
            switch (mType)
            {
                case (EventLogDataTypes.Transaction):
                {
                    selects.Add($"({eventLogTableAlias}.GroupID = @filterID)");
                    break;
                }
                case (EventLogDataTypes.Posting):
                {
                    selects.Add($"({eventLogTableAlias}.LocationSourceID = @filterID)");
                    selects.Add($"({eventLogTableAlias}.LocationDestID = @filterID)");
                    break;
                }
                // This matches on the master tool alias, so it only works if the caller's query
                // joins that table under masterToolTableAlias.
                case (EventLogDataTypes.MasterTool):
                {
                    //We want to find any event logs that might have used a specific master tool, making the join much more complicated
                    selects.Add($"({masterToolTableAlias}.ID = @filterID)");
                    break;
                }
                case (EventLogDataTypes.Tool):
                {
                    selects.Add($"({eventLogTableAlias}.ToolID = @filterID)");

                    //We ONLY want to add drawers and compartments for locations that are SUDS or VMs
                    if (mDeviceLocationID != null)
                    {
                        //Non slotted items will not have drops for individual compartments, so we just need to search by
                        //deviceid and required status (b.c. toggled statuses might hide drops)
                        if (mDrawer > 0)
                        {
                            // This is reached only when mDrawer is above zero. A null or zero
                            // drawer compares false and takes the device-only clause below.
                            selects.Add($"({eventLogTableAlias}.ActionID = @targetAction AND {eventLogTableAlias}.DeviceID = @deviceId AND {eventLogTableAlias}.Drawer = @drawer)");
                            parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, mDrawer.Value));
                        }
                        else
                        {
                            selects.Add($"({eventLogTableAlias}.ActionID = @targetAction AND {eventLogTableAlias}.DeviceID = @deviceId)");
                        }

                        // Only SUDS and VendingMachine can reach this point, so any type other
                        // than SUDS means vending.
                        var targetActionId = (mDeviceLocationType == LocationTypes.SUDS) ? LogActions.AddedToPodManually : LogActions.AddedToVendManually;
                        parameters.Add(DalFactory.GetDbParameter("@targetAction", SqlDbType.Int, (int)targetActionId));
                        parameters.Add(DalFactory.GetDbParameter("@deviceId", SqlDbType.Int, mDeviceLocationID.Value));
                    }

                    break;
                }
                case (EventLogDataTypes.Employee):
                {
                    selects.Add($"({eventLogTableAlias}.EmployeeID = @filterID)");
                    selects.Add($"({eventLogTableAlias}.AffectedEmployeeID = @filterID)");
                    break;
                }
                default:
                {
                    // A type with no case here fails at query time, so a new EventLogDataTypes
                    // member needs its own case.
                    throw new NotImplementedException(mType.ToString());
                }
            }

            // For example, Posting yields "((type/id match) OR (source match) OR (dest match))".
            // The outer parentheses let the caller AND the result safely.
            return $"({string.Join(" OR ", selects)})";
        }
        #endregion

        #region Cancel Button (Custom Command)
        [XmlIgnore]
        public ICommand CancelCommand { get; }
        #endregion

        #region Properties
        [XmlIgnore]
        public bool IsActive => mType != null;

        [XmlIgnore]
        public string DisplayLabel { get; private set; }
        #endregion

        #region Data Elements
        /// <summary>
        /// This is not serialized, so after a round trip cancel only clears the type; the
        /// null-conditional call skips the missing callback.
        /// </summary>
        [XmlIgnore]private Action mCancelCallback;
        #endregion
    }
}
