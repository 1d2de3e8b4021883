/*
 * Picker shown when a returned tool needs confirmation of which pocket it is in. It starts in
 * single-choice confirm mode, uses the first entry's tool name in its messages and outlines the
 * first entry's pocket. Choosing the first entry's own pocket confirms it as is, and choosing
 * another pocket swaps pocket data with that entry. Choosing an entry without detect data flags
 * the tool and shows a remove-tool message. A confirmation clears the need-confirmation status,
 * plays a sound, writes an event log, marks the tool confirmed and finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using EventLogBuilder = ToolControlSystem.EventLog.Events.Device.ToolConfirmationLogBuilder;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class NeedsConfirmClearPickerVM : AbstractPickToolForPocket<ToolDetectDataNeedsConfirmClear>
    {
        private readonly List<ToolDetectDataNeedsConfirmClear> mPocketsNeedingMatch;
        private MessageOverlayVM? mUserMessageOverlay;
        
        /// <summary>
        /// The base call indexes confirmSet[0], so an empty list throws here. The first entry is
        /// always the tool being confirmed.
        /// </summary>
        public NeedsConfirmClearPickerVM(List<ToolDetectDataNeedsConfirmClear> confirmSet,
            ImageSource drawerImage, IDeviceInfo info, Action<Boolean>? callback)
            : base(confirmSet, drawerImage, info, GUIStrings.ConfirmToolPresentInPocket + ": " + confirmSet[0].DetectData.ToolData.DisplayName + "\n" + 
                                                  GUIStrings.SelectCorrectToolInformation + ":", GUIStrings.DontKnow, confirmSet[0].DetectData.PocketData.Cache.PocketID, callback, true,
                GUIStrings.ReturnedToolWasNotConfirmed + "\n" + GUIStrings.ConfirmToolPresentInPocket + ": " + confirmSet[0].DetectData.ToolData.DisplayName)
        {
            mPocketsNeedingMatch = confirmSet;
        }

        /// <summary>
        /// Hard-cancels the remove-tool message if it is still shown, so finishing by another route
        /// does not leave it on screen.
        /// </summary>
        protected override void Finish(bool successfulFinish)
        {
            //if we have a message up, get rid of it
            if(mUserMessageOverlay != null)
            {
                mUserMessageOverlay.HardCancel();
                mUserMessageOverlay = null;
            }
            base.Finish(successfulFinish);
        }


        protected override void SelectItemCommandExecute(ToolDetectDataNeedsConfirmClear selectedChoice)
        {
            // Runs inside the error handler at OvlayNeedsConfirmSelection.
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                
                if(selectedChoice == null)
                {
                    Common.Log.Write(Common.Log.Type.Error, "Did not expect null selection here");
                    return;
                }

                //store local variables for safety because callbacks may be called in random thread order
                var matchedToolDetectData = mPocketsNeedingMatch[0].DetectData;
                // A choice without detect data confirms nothing. It sets ClearNeedsConfirmIfIssued
                // on the first entry and passes Finish(true) as the action of the message overlay
                // it launches.
                if(selectedChoice.DetectData == null)
                {
                    //do remove if issued mode, return
                    matchedToolDetectData.ClearNeedsConfirmIfIssued = true;
                    mUserMessageOverlay = new MessageOverlayVM(GUIStrings.RemoveToolToReassignPrompt, mInfo, () => Finish(true), 0, false, false);
                                                      
                    mUserMessageOverlay.Launch();
                    return;
                }

                var verifiedDetectData = selectedChoice.DetectData;

                //get the employee id before we clear it for event logging, if we have it
                int? employeeId = null;
                // The employee is read before Clear so the event log can still record it;
                // employeeId stays null when the tool has no such status.
                ToolStatusDisplay? ts = matchedToolDetectData.ToolData.GetToolStatusDisplay(ToolControlSystem.Enums.ToolStatuses.NeedConfirmation);
                if(ts != null)
                {
                    employeeId = ts.Employee.Id;
                    //clear it
                    ts.Clear();       
                }

                //swap the data in the pockets - but only if not matching
                if (matchedToolDetectData.PocketData.Cache.PocketID == verifiedDetectData.PocketData.Cache.PocketID)
                {
                    Common.Log.Write("User confirmed default selection");
                }
                else
                {
                    Common.Log.Write("User selected different tool TO DO log info");
                    matchedToolDetectData.SwapPockets(verifiedDetectData);
                }
                
                mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.ToolMoved, null, default(GuiShared.SoundInfo.PlayOptions)));
                // Logged with the UTC time. The issued location, generic id and work order are
                // null when the tool has no issued record.
                mInfo.SaveEventLogToDatabase(EventLogBuilder.ToolInfoConfirmAccepted(
                    mInfo.EventInfo, 
                    System.DateTime.UtcNow, 
                    employeeId: employeeId, 
                    toolId: matchedToolDetectData.ToolData.Id, 
                    homeLocationId: matchedToolDetectData.ToolData.ToolInfo.HomeLocationID, 
                    drawerNumber: matchedToolDetectData.ToolData.Drawer, 
                    issuedToLocationId: matchedToolDetectData.ToolData.IssuedTool?.IssuedTool.LocationId,
                    issuedToGenericId: matchedToolDetectData.ToolData.IssuedTool?.IssuedTool.GenericId,
                    workOrder:matchedToolDetectData.ToolData.IssuedTool?.IssuedTool.WorkOrder
                ));
                
                //set confirmed
                matchedToolDetectData.Confirmed = true;
                // Both flags are set only after logging, and Finish(true) then reports success to
                // the callback.
                matchedToolDetectData.ManuallyConfirmed = true;

                //finish the overlay
                Finish(true);
            }, ConditionLocations.OvlayNeedsConfirmSelection);
        }
    }
}
