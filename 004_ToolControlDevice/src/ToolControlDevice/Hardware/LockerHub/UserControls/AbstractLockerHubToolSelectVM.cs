/*
 * A tool-selection view model where barcode scans can pick tools as well as taps. The constructor
 * subscribes to processed-scan events and OnFinished unsubscribes, so scans are handled only while
 * the selector is open. Each scan resets the inactivity timer and is then routed under a lock by
 * payload type. Compartment scans resolve to the compartment's assigned tool id, and tool scans
 * are first checked against this device's location. Both paths end in SelectToolFromScan, which
 * moves a matching tool to the selected list. Failures are reported by publishing a sound request
 * that carries a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Events;
using ToolControlDevice.StateManagers;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    internal abstract class AbstractLockerHubToolSelectVM : ToolSelectVM<ToolDisplay>
    {
        private readonly object mScannerLock;
        private readonly bool mSupportsTagScanToSelect;
        private readonly bool mSupportsCompartmentScanToSelect;
        protected readonly IDeviceInfo mDeviceInfo;

        protected AbstractLockerHubToolSelectVM(IDeviceInfo info, string title, IEnumerable<ToolDisplay> tools, IEnumerable<ToolDisplay> preselectedTools,
            bool supportsScanToSelect, Action<List<ToolDisplay>> callback, int inactivityTimeoutSeconds)
            : base(info, title, GUIStrings.Tools, GUIStrings.SelectedItems, GUIStrings.Accept, tools, inactivityTimeoutSeconds, preselectedTools, callback)
        {
            mDeviceInfo = info;
            mScannerLock = new object();
            // Both scan flags come from the single supportsScanToSelect argument, so tag scanning
            // and compartment scanning are enabled or disabled together.
            mSupportsTagScanToSelect = supportsScanToSelect;
            mSupportsCompartmentScanToSelect = supportsScanToSelect;
            // This subscription must be balanced by the Unsubscribe in OnFinished, or the handler
            // would keep receiving scans after the selector closes.
            Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent);
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<ProcessedScanEvent>()
                .Unsubscribe(OnProcessedScanEvent);
            base.OnFinished();
        }

        protected override bool FinishCommandCanExecute()
        {
            // Accept is enabled only when at least one tool is selected and the base rules also
            // allow it.
            return SelectedCollection.Count > 0 && base.FinishCommandCanExecute();
        }

        private void OnProcessedScanEvent(UserScanData processedScan)
        {
            // Every scan counts as user activity, even one that is later rejected, because the
            // timer is reset before any type checks.
            ResetInactivityTimerCommand.Execute(null);

            // Serializes scan handling, so the lookup and selection of two overlapping scans
            // cannot interleave on the shared collections.
            lock (mScannerLock)
            {

                if (processedScan is BarCodeScanData<WcfCompartment> compartmentScanData)
                {
                    if (mSupportsCompartmentScanToSelect)
                    {
                        ProcessCompartmentScan(compartmentScanData.Item);
                    }
                    else
                    {
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NoTagFound));
                    }

                    // Stops a compartment scan from reaching the tool check below; scans of any
                    // other payload type match neither branch and are ignored without a sound.
                    return;
                }

                if (processedScan is BarCodeScanData<ToolDisplay> toolScanData)
                {

                    if (mSupportsTagScanToSelect)
                    {
                        ProcessToolScan(toolScanData.Item);
                    }
                    else
                    {
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NoTagFound));
                    }
                }
            }
        }


        /// <summary>
        /// Subclasses implement this hook; it runs just before a scan-driven selection and not when
        /// the tool is already selected or not found.
        /// </summary>
        protected abstract void OnProcessedScanWillSelect();
        protected virtual void ProcessCompartmentScan(WcfCompartment compartment)
        {
            if (compartment == null) return;

            Log.Write($"Compartment number {compartment.CompartmentNumber} scanned");


            // Only Tool-type compartments with a tool id select anything; for example, a Tool
            // compartment whose ToolID is null gets the not-assigned message.
            if (compartment.Type == CompartmentTypes.Tool && compartment.ToolID.HasValue)
            {
                if (!SelectToolFromScan(compartment.ToolID.Value))
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NotFound));
                }

                return;
            }

            Log.Write($"Compartment {compartment.CompartmentNumber} {compartment.Type} has no tool assigned");
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ToolNotAssignedToCompartment));
        }

        protected virtual void ProcessToolScan(ToolDisplay tool)
        {
            if (tool == null) return;

            // A tool homed at a different device location is rejected before any list lookup, so
            // it never reaches the not-found handling.
            if (tool.ToolInfo.DeviceLocationID != mDeviceInfo.DeviceLocation.Id)
            {
                HandleToolWithDifferentDeviceHomeLocationScan(tool);
                return;
            }

            if (!SelectToolFromScan(tool.Id))
            {
                HandleOffListToolScan(tool);
            }
        }

        /// <summary>
        /// Returns true both when the tool is selected and when it was already selected, which
        /// plays the AlreadySelected sound. It returns false only when the id is in neither list,
        /// and callers treat that as not found.
        /// </summary>
        protected virtual bool SelectToolFromScan(int toolIdFromScan)
        {

            var toolFromScan =
                NotSelectedCollection.FirstOrDefault(ns => ns.Id == toolIdFromScan);

            if (toolFromScan != null)
            {
                OnProcessedScanWillSelect();
                SelectCommandExecute(toolFromScan);
                return true;
            }

            if (SelectedCollection.Any(t => t.Id == toolIdFromScan))
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.AlreadySelected));
                return true;
            }

            return false;
        }

        protected virtual void HandleOffListToolScan(ToolDisplay tool)
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NotFound));
        }

        protected virtual void HandleToolWithDifferentDeviceHomeLocationScan(ToolDisplay tool)
        {
            Log.Write(Log.Type.Error, "Tool does not belong to this device");
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, "Tool not assigned to this device"));
        }

        /// <summary>
        /// Activating an unselected item selects it, and activating a selected item clears it.
        /// </summary>
        public override System.Windows.Input.ICommand EditNotSelectedInstanceCommand => SelectCommand;
        public override System.Windows.Input.ICommand EditSelectedInstanceCommand => ClearCommand;
    }
}
