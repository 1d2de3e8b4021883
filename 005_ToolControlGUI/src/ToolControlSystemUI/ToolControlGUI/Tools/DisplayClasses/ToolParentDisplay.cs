/*
 * Represents a kit tool: it marks itself as a kit, carries the list of child tools, and records
 * whether the kit has been inspected. Changing the child list through KitToolChange flags the
 * display as changed, and WcfUpdate then sends that list along with the base update. Inspection is
 * handed to KitInspectionCallback, whose reported outcome sets Inspected before the caller's own
 * callback runs.
 */
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolParentDisplay : ToolDisplay
    {
        public ToolParentDisplay(WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            WcfCompartment compartment = null
            )
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache,
                  issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment)
        {
            IsKit = true;
        }

        /// <summary>
        /// True once the issued quantity has changed and no inspection outcome has been recorded
        /// yet.
        /// </summary>
        public bool IsInspectionPromptPending
        {
            get { return IssuedToolQuantityIsChanged && Inspected == null; }
        }

        /// <summary>
        /// Any assigned child list counts as a change, even an empty array, in addition to whatever
        /// the caller reports.
        /// </summary>
        protected override void RefreshIsChanged(bool otherIsChanged = false)
        {
            base.RefreshIsChanged(KitTools != null || otherIsChanged);
        }

        public override WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            var update = base.WcfUpdate(logTime, responsibleEmployee);
            update.KitTools = KitTools;
            return update;
        }

        public WcfToolsParentChild[] KitTools { get; private set; }

        /// <summary>
        /// Replaces the child list and recomputes the changed flag; passing null removes the kit's
        /// contribution to that flag.
        /// </summary>
        public void KitToolChange(WcfToolsParentChild[] kitTools)
        {
            KitTools = kitTools;
            RefreshIsChanged();
        }

        /// <summary>
        /// Null means no inspection outcome yet, false means a Cancelled result, and true means a
        /// result that IsCancelled does not treat as cancelled.
        /// </summary>
        public bool? Inspected { get; private set; }

        /// <summary>
        /// Must be assigned before InspectionRequest is called, because that method invokes it
        /// without a null check.
        /// </summary>
        public Action<ToolParentDisplay, OverlayFinishTypes, Action<OverlayFinishTypes>, bool?, bool>
            KitInspectionCallback { get; set; }

        public void InspectionRequest(Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType,
             bool? issuingOverride = null, bool skipInspections = false)
        {
            // Cancelled is tested first, and other results for which IsCancelled is true leave
            // Inspected unchanged. The caller's callback, if one is given, always runs afterwards.
            KitInspectionCallback(this, previousFinishType, result =>
            {
                if (result == OverlayFinishTypes.Cancelled)
                {
                    Inspected = false;
                }
                else if (!result.IsCancelled())
                {
                    Inspected = true;
                }
                callback?.Invoke(result);
            }, issuingOverride, skipInspections);
        }

        /// <summary>
        /// The kit inspection sound plays before the base check, and only when not silent and the
        /// tool type supports kit inspection.
        /// </summary>
        protected override void ReturnConditionCheck(bool silentMode)
        {
            if (!silentMode && ToolType.SupportsKitInspection())
            {
                SoundCallback?.Invoke(SoundFiles.KitInspection, null);
            }

            base.ReturnConditionCheck(silentMode);
        }

        public string BuildBaseToolString()
        {
            return
                $"{GUIStrings.PartNumber}: {MasterTool.PartNumber}, {GUIStrings.Description}: {MasterTool.Description}, {GUIStrings.ToolID}: {Id}";
        }

        /// <summary>
        /// Each child status is activated on the kit itself with nulls for the next two arguments,
        /// an Unknown log reason and -1 as the last argument.
        /// </summary>
        public void InjectKitChildStatusTypes(List<ToolStatuses> childToolStatuses)
        {
            foreach (var childStatus in childToolStatuses)
            {
                ActivateStatus(childStatus, null, null, StatusLogReasons.Unknown, -1);
            }
        }
    }
}
