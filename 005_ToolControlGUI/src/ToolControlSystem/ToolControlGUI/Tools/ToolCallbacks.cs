/*
 * Wires four delegate callbacks onto a ToolDisplay so the tool can reach GUI services without
 * knowing them. These are issued-state verification, a session overlay, sound playback through the
 * event aggregator and message overlays.
 */
using System;
using System.Windows;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools {
    public static class ToolCallbacks {
        /// <summary>
        /// Add wiring needed when making a new tool.
        /// </summary>
        public static void AddCallbacks(IDisplayManagerInfo info, ToolDisplay tool, Func<int, ToolDisplay> toolGetter = null) {
            // Plain assignment replaces any earlier delegate, so calling AddCallbacks twice on one
            // tool leaves only the latest wiring.
            tool.IssuedStateChange_VerificationUpdate = (ToolDisplay theTool, bool? beingIssued, bool silentMode) => {
                theTool.IssuedStateChange(beingIssued, info, silentMode, toolGetter);
            };
            tool.StatusOverlayRequest = () => {
                // The captured info is read when the callback fires, so the overlay uses whichever
                // employee is current at that moment, not at wiring time.
                new SessionToolOverlayVM(info, info.CurrentEmployee, tool, isNew: true, autoAddToKit: true).Launch();
            };
            tool.SoundCallback = (SoundFiles sound, string custom) => {
                info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound, custom));
            };
            tool.MessageDisplayCallback = (string message) => {
                new MessageOverlayVM(message, info).Launch();
            };
        }
    }
}
