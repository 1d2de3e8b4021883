/*
 * Screens a selection of tools before issue for status lockouts, both in candidates that are
 * locked out themselves and in candidate kits whose unissued descendants in the full tool list are
 * locked out. When nothing is found it calls continueCallback at once. Otherwise it builds one
 * text listing the locked-out tools and then the affected kits. A user with the bypass permission
 * is asked whether to issue anyway; any other user is only told. Each path ends in
 * continueCallback or in cancelCallback with the locked-out tools and kits.
 */
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using GuiShared.Events;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;


namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    public static class IssueCheckStatusLockoutVM
    {
        /// <summary>
        /// The result arrives only through the callbacks, possibly after a dialog closes; a null
        /// callback is skipped through the ?. calls.
        /// </summary>
        public static void HandleCheckForIssuedLockOutStatus(
            List<ToolDisplay> issueCandidates,
            List<ToolDisplay> fullToolList,
            IDeviceInfo deviceInfo,
            Action continueCallback,
            Action<List<ToolDisplay>> cancelCallback )
        {
            var lockedOutTools = issueCandidates.Where(it => it.IsStatusIssueLockout).ToList(); 
            var lockedOutKits = new List<ToolDisplay>(); 
            string message="";

            // Kits already marked locked out are left out here because lockedOutTools holds them;
            // only the other kits need their contents searched.
            foreach (var kit in issueCandidates.Where(it=>!it.IsStatusIssueLockout && it.IsKit).ToList())
            {
                var statusLockOutChildren = new List<ToolDisplay>();

                GetStatusLockOutChildren(kit.Id);
                
                // Walks the kit tree depth-first through ParentToolID links in fullToolList.
                // Issued children are ignored, and issued sub-kits are not descended into, so
                // their contents never count. A child that is both a kit and locked out is
                // collected and also searched.
                void GetStatusLockOutChildren(int parentId)
                {
                    foreach (var tool in fullToolList.Where(t => t.ToolInfo.ParentToolID == parentId).ToList())
                    {
                        if (tool.IsStatusIssueLockout && !tool.IsIssued)
                        {
                            statusLockOutChildren.Add(tool);
                        }

                        if (tool.IsKit && !tool.IsIssued)
                        {
                            GetStatusLockOutChildren(tool.Id);
                        }
                    }
                }

                // Example: kit K holds sub-kit S, which holds the locked-out, unissued tool T. The
                // recursion reaches T through S, so K is flagged, and its block lists T with its
                // status text under a '*** Kit ***' header and ends with a row of asterisks.
                if (statusLockOutChildren.Count>0)
                {
                    lockedOutKits.Add(kit);
                    if (message.Length>0)
                    {
                        message += "\n";
                    }
                    
                    message += "*** "+GUIStrings.Kit+" *** "+kit.PrimaryGridData + ", " + kit.ToolDescriptionString + " \n"
                         + string.Join("\n", from loc in statusLockOutChildren
                             select "  " + loc.PrimaryGridData + ", " + loc.ToolDescriptionString + "\n  (" +
                                    loc.StatusDescriptionString + ")") + "\n**********";
                }
            }


            if (lockedOutTools.Count > 0 || lockedOutKits.Count > 0)
            {
                // Plain locked-out tools come first, each as identifier, description and status in
                // parentheses; the kit blocks are appended after them.
                string extraLockedOutToolsMessage = string.Join
                (
                    "\n", from lot in lockedOutTools
                    select lot.PrimaryGridData + ", " + lot.ToolDescriptionString
                           + "\n(" + lot.StatusDescriptionString + ")"
                );

                if (message.Length > 0)
                {
                    if (extraLockedOutToolsMessage.Length > 0)
                    {
                        extraLockedOutToolsMessage += "\n";
                    }

                    extraLockedOutToolsMessage += message;
                }
               
                // Permission flags are indexed by the enum's integer value; with BypassToolLockOut
                // the user may issue despite the lockouts.
                if (deviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.BypassToolLockOut])
                {
                    Log.Write($"{lockedOutTools.Count} of the selected tools have a status lockout, user has permissions, prompting for action:\n{extraLockedOutToolsMessage}");

                    // Choosing to issue continues with the whole selection, locked items included;
                    // the other button passes the tools and kits to cancelCallback.
                    void DialogResponseCallback(bool issue)
                    {
                        if (issue)
                        {
                            continueCallback?.Invoke();
                        }
                        else
                        {
                            cancelCallback?.Invoke(lockedOutTools.Concat(lockedOutKits).ToList());
                        }
                    }

                    new DialogOverlayVM
                    (
                        GUIStrings.IssuedToolStatusLockoutIssueWarning + "\n" + extraLockedOutToolsMessage,
                        deviceInfo,
                        DialogResponseCallback,
                        GUIStrings.ToolIssue,
                        GUIStrings.RemoveFromSelection,
                        dialogHeight: 28
                    ).Launch();
                }
                else
                {
                    Log.Write($"{lockedOutTools.Count} of the selected tools cannot be issued due to a status lockout, notifying user:\n{extraLockedOutToolsMessage}");

                    // Without the permission there is no choice: closing the message always
                    // cancels with the locked items and clears the selection.
                    new MessageOverlayVM
                    (
                        GUIStrings.IssuedToolStatusLockoutForbiddenWarning + ":\n" + extraLockedOutToolsMessage,
                        deviceInfo,
                        () => { cancelCallback?.Invoke(lockedOutTools.Concat(lockedOutKits).ToList()); },
                        clearSelectionOnClose: true
                    ).Launch();
                }
            }
            else
            {
                continueCallback?.Invoke();
            }
        }
    }
}
