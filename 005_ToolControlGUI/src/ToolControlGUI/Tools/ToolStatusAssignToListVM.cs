/*
 * Loads the status types once, in the constructor: only those the current employee may add at
 * every distinct home location of the given tools. The view then picks one type or cancels.
 * Picking a type activates it on each tool that lacks it, and cancel does nothing to the tools.
 * Both paths end in Finish, which sets the finish type, calls OnFinished and then the optional
 * callback with the accepted flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  One status set on a list of tools: the status types offered are those the employee may set at every tool's home location
    public class ToolStatusAssignToListVM : AbstractOverlayVM
    {
        private readonly List<ToolDisplay> mTools;
        private readonly Action<bool> mOnAccepted;

        public ToolStatusAssignToListVM(List<ToolDisplay> tools, IDisplayManagerInfo info, Action<bool> onAccepted = null)
            : base(info)
        {
            mTools = tools;
            mOnAccepted = onAccepted;
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                var profileDb = new ProfileDb(dbConnection);
                // This builds one combined permission set per distinct home location, so tools
                // that share a location cost one query. A null set makes the All check below false
                // and hides every type. An empty tool list leaves no sets, so All is true and
                // every type is offered.
                var permissions = tools.Select(t => t.ToolInfo.HomeLocationID).Distinct()
                    .Select(locationId => profileDb.GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, locationId)).ToList();
                // The flag for status type N sits at index StatusAdd + N - 1. For example, with
                // StatusAdd 40, type id 3 reads index 42. An index past the end gives no true
                // value, so that type is left out.
                StatusTypes = new WcfStatusTypeGetter(dbConnection).GetAll()
                    .Where(st => permissions.All(p => p?.ElementAtOrDefault((int)Permissions.StatusAdd + st.Id - 1) == true)).ToList();
            }

            StatusTypeSelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToList_StatusTypeSelectedCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => OnStatusTypeSelected((IScreenObject)x)
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => Finish(false)
            };
        }

        public List<WcfStatusType> StatusTypes { get; }

        public ICommand StatusTypeSelectedCommand { get; }

        public ICommand CancelCommand { get; }

        private void OnStatusTypeSelected(IScreenObject statusType)
        {
            Log.Write($"Setting status {statusType.DisplayName} on {mTools.Count} tools");
            // Tools that already show the status are skipped, so choosing a status that some tools
            // have only adds it to the rest.
            foreach (var tool in mTools.Where(t => t.GetToolStatusDisplay((ToolStatuses)statusType.Id) == null))
            {
                tool.ActivateStatus((ToolStatuses)statusType.Id, Info.CurrentEmployee);
            }
            Finish(true);
        }

        private void Finish(bool accepted)
        {
            FinishType = accepted ? OverlayFinishTypes.Submitted : OverlayFinishTypes.Cancelled;
            OnFinished();
            // The callback runs after OnFinished and receives false on cancel.
            mOnAccepted?.Invoke(accepted);
        }
    }
}
