/*
 * Builds a mass "complete process" edit over a set of tools and personal tools.
 * ConstructMassEditItem turns each target it is given into either a refusal or a
 * ToolCompleteProcessMassEditItem. Personal tools are looked up through the service, and ordinary
 * tools are checked for a process status in the database. SendUpdateToDevice then splits one
 * device's items into tool ids and personal-tool ids and sends both lists in a single
 * CompleteToolProcesses call. The explicit interface members hand the base class commands to the
 * standard device overlay.
 */
using GuiShared;
using GuiShared.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Locations;
using ToolControlSystem.MassEdit;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControl.Database.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using System;
using ToolControlSystem.Enums;
using System.Windows;

namespace ToolControlGUI.Tools
{
    public class MassCompleteProcessVM : AbstractMassToolEditVM<HotLinkEditInfo>, IStandardDeviceOverlay
    {
        public MassCompleteProcessVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {

        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, System.Data.Common.DbConnection dbConnection)
        {
            // Personal-tool targets are resolved through the service interface, not through the
            // database connection passed in.
            if (target is PersonalToolMassEditTarget)
            {
                WcfPersonalTool personalTool = null;
                // If the service lookup throws, only this target is refused, as NotPersonalTool,
                // instead of the exception escaping the item build.
                try
                {
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.SynchronousOp_MassIssue_SendToPersonalToolDevice,
                        () =>
                        {
                            personalTool = mInfo.ServiceInterface.GetPersonalTool(target.Id);
                        });
                }
                catch(Exception)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.NotPersonalTool);
                }
                // The item carries PersonalTool and leaves Tool null, and that is how
                // SendUpdateToDevice puts it in the personal-tool list.
                return new ToolCompleteProcessMassEditItem(homeLocationId, target.Id, personalTool);
            }
            else
            {
                var statusGetter = new WcfToolStatusGetter(dbConnection);
                var stats = statusGetter.FilterByToolId(target.Id);

                // Cannot complete a process for a tool that doesn't have one. 
                var hasStatus = stats.FirstOrDefault(ts => ((ToolStatuses)ts.StatusID).IsToolProcessStatus());
                // FirstOrDefault returns null when no status row casts to a process status, and
                // also when the tool has no status rows at all.
                if (hasStatus == null)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.ToolHasNoProcessStatus);
                }

                var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
                // The item carries Tool and leaves PersonalTool null, the opposite of the
                // personal-tool branch.
                return new ToolCompleteProcessMassEditItem(homeLocationId, target.Id, tool);
            }
        }


        protected override string GetUserPromptToConfirm()
        {
            // The localized action label is placed in front of whatever prompt text the base class
            // builds.
            return $"{GUIStrings.Complete}: {GUIStrings.Process}{base.GetUserPromptToConfirm()}";
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.SynchronousOp_MassIssue_SendToDeviceHappyPath,
                () =>
                {
                    // Each item adds its id to at most one list, and null ids are dropped. For
                    // example, items holding tool 5 and personal tool 9 send [5] and [9].
                    mInfo.ServiceInterface.CompleteToolProcesses(
                        // TOOLS!
                            updates.Select(u => (u as ToolCompleteProcessMassEditItem).Tool?.ID).Where(x => x != null).Select(x => x.Value).ToList(),
                        // PERSONAL TOOLS!
                            updates.Select(u => (u as ToolCompleteProcessMassEditItem).PersonalTool?.Id).Where(x => x != null).Select(x => x.Value).ToList(),
                        mInfo.GuiType.IsInDevicesTable());
                });

           }

        /// <summary>
        /// These explicit implementations forward each overlay command to the inherited command of
        /// the same name.
        /// </summary>
        ICommand IStandardDeviceOverlay<object>.FinishCommand => base.FinishCommand;

        ICommand IStandardDeviceOverlay<object>.CancelCommand => base.CancelCommand;

        ICommand IStandardDeviceOverlay<object>.HelpCommand => base.HelpCommand;

        ICommand IStandardDeviceOverlay<object>.QrCommand => base.QrCommand;

        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand => base.DiagnosticsCommand;

        ICommand IStandardDeviceOverlay<object>.SettingsCommand => base.SettingsCommand;

        ICommand IStandardDeviceOverlay<object>.AdvanceCommand => base.AdvanceCommand;

        ICommand IStandardDeviceOverlay<object>.KeyboardCommand => base.KeyboardCommand;
    }
}
