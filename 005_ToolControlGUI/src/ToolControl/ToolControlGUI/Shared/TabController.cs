/*
 * Guards tab switches and hot-link navigation against losing unsaved edits. A tab's editable
 * content is found through its FrameworkElement's DataContext as an IAdminTabItem. When that
 * content or an overlay reports changes, a dialog is launched in a background task, and navigation
 * continues only from the response handler. For hot links, the save and clear responses re-enter
 * OnHotLinkRequestEvent so the change checks run again before the link executes. For tab
 * selection, the responses set SelectedItem directly. Each entry point runs inside
 * mInfo.ErrorHandlerFactory with its own condition location.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Log = Common.Log;

namespace ToolControlGUI.Shared
{
    public class TabController
    {
        private readonly TabControl mTabControl;
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// May be null; the hot-link check then treats it as having no changed overlays.
        /// </summary>
        private readonly OverlayManager mOverlayManager;

        public TabController(TabControl tabControl, IDisplayManagerInfo info, OverlayManager overlayManager)
        {
            this.mTabControl = tabControl;
            this.mInfo = info;
            this.mOverlayManager = overlayManager;
        }

        /// <summary>
        /// Runs the hot link only when neither the selected tab nor any overlay has unsaved
        /// changes. Otherwise it prompts, and the response handlers call back here so the checks
        /// repeat after saving or clearing. A null target does nothing.
        /// </summary>
        public void OnHotLinkRequestEvent(HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLink)
        {
            mInfo.ErrorHandlerFactory(() =>
            {
                if (target != null)
                {
                    string changesType;
                    var oldTab = mTabControl.SelectedItem as TabItem;
                    // Tab changes take priority; overlays are checked only when the selected tab
                    // is clean.
                    if (DoesTabHaveUnsavedChanges(oldTab, out changesType))
                    {
                        Log.Write("Unsaved changes on old tab, prompting user for action");
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ConditionsViewModel, mInfo, () =>
                        {
                            new DialogUnsavedChangesVM(mInfo,
                                (Nullable<bool> resp) => { OnUserUnsavedChangesResponse(oldTab, target, executeHotLink, resp); },
                                changesType).Launch();
                        });
                    }
                    else if (mOverlayManager?.IsChanged ?? false)
                    {
                        var changedOverlays = mOverlayManager.GetChangedOverlays();
                        // Save/clear is offered only when every changed overlay supports it. If
                        // even one does not, the hot link is not executed and only a warning
                        // message is shown.
                        if (changedOverlays.All(i => i.SupportsSaveClearChanges))
                        {
                            Log.Write("Unsaved changes on overlay(s), prompting user for action");
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ConditionsViewModel, mInfo, () =>
                            {
                                new DialogUnsavedChangesVM(mInfo,
                                    (Nullable<bool> resp) => { OnUserUnsavedChangesResponse(changedOverlays, target, executeHotLink, resp); }).Launch();
                            });
                        }
                        else
                        {
                            Log.Write("Unsaved changes on overlay(s), auto save/clear not supported, hot link request was cancelled");

                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ConditionsViewModel, mInfo, () =>
                            {
                                new MessageOverlayVM(GUIStrings.UnsavedChangesWarning, mInfo).Launch();
                            });
                        }
                    }
                    else
                    {
                        Log.Write(target.LogInfo());
                        // With a null executeHotLink, the request is only logged.
                        executeHotLink?.Invoke(target);
                    }
                }
            }, ConditionLocations.ConditionsViewModel);
        }

        /// <summary>
        /// Handles the dialog answer for a tab: true saves, false clears, and null (cancel) leaves
        /// the hot link unexecuted.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLinkCallback, Nullable<bool> userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    // != false covers true and also null, which is what results when the tab has
                    // no IAdminTabItem content. In those cases navigation is retried immediately.
                    // A false result leaves only the callback passed to SaveChanges to re-enter,
                    // on the UI thread.
                    if (GetAdminTabContentFromTab(oldTab)?.SaveChanges(() =>
                    {
                        ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() => OnHotLinkRequestEvent(target, executeHotLinkCallback));
                    }) != false)
                    {
                        OnHotLinkRequestEvent(target, executeHotLinkCallback);
                    }
                }
                else if (userSaveChangesChoice == false)
                {
                    GetAdminTabContentFromTab(oldTab)?.ClearChanges();
                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.HotLinkUnsavedChanges, HandlerType.Dialog);
        }

        /// <summary>
        /// Saves overlays in list order and stops at the first failure without navigating, so
        /// overlays saved before it stay saved. Clearing clears them all and retries.
        /// </summary>
        private void OnUserUnsavedChangesResponse(List<AbstractOverlayBaseVM> changedOverlays, HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLinkCallback, Nullable<bool> userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    foreach (var overlay in changedOverlays)
                    {
                        if (!overlay.SaveChanges())
                            return;
                    }

                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
                else if (userSaveChangesChoice == false)
                {
                    changedOverlays.ForEach(c => c.ClearChanges());
                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.HotLinkUnsavedOverlayChanges, HandlerType.Dialog);
        }

        public void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e, Action<TabItem> setTabContentCallback)
        {
            mInfo.ErrorHandlerFactory(() =>
            {
                // SelectionChanged is a bubbling routed event, so selections inside nested lists
                // or combo boxes within a tab also arrive here with a different OriginalSource;
                // those are ignored.
                if (e.OriginalSource == mTabControl)
                {
                    if (sender.Equals(mTabControl))
                    {
                        TabItem oldTab = null;
                        TabItem newTab = null;

                        // RemovedItems is empty on the first selection, leaving oldTab null so no
                        // unsaved-changes check is made.
                        if (e.RemovedItems.Count > 0)
                        {
                            oldTab = e.RemovedItems[0] as TabItem;
                        }

                        if (e.AddedItems.Count > 0)
                        {
                            newTab = e.AddedItems[0] as TabItem;
                        }

                        Log.Write($"Tab changed from {oldTab?.Name ?? "null" } to {newTab?.Name ?? "null"}");

                        if (oldTab != null)
                        {
                            if (DoesTabHaveUnsavedChanges(oldTab, out string changesType))
                            {
                                // Puts the old tab back before prompting and returns without
                                // calling setTabContentCallback, so the new tab's content is not
                                // loaded while the user decides.
                                e.Handled = true;
                                Log.Write("Unsaved changes, prompting user for action");
                                mTabControl.SelectedItem = oldTab;
                                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TabItemViewModel, mInfo,
                                    () => new DialogUnsavedChangesVM(mInfo, resp => OnUserUnsavedChangesResponse(oldTab, newTab, resp), changesType).Launch());
                                return;
                            }
                        }

                        setTabContentCallback?.Invoke(newTab);
                    }
                }
            }, ConditionLocations.TabItemViewModel);
        }

        /// <summary>
        /// Null (cancel) re-selects oldTab. True saves off the UI thread and moves to newTab unless
        /// SaveChanges returns false. False clears the changes and moves to newTab.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, TabItem newTab, bool? userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory(() =>
            {
                if (userSaveChangesChoice == null)
                {
                    mTabControl.SelectedItem = oldTab;
                }
                else
                {
                    object selectedTab;
                    var tabContent = GetAdminTabContentFromTab(oldTab);
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.UnsavedChanges, mInfo, () =>
                    {
                        if (userSaveChangesChoice == true)
                        {
                            // A null tabContent gives null != false, so the switch to newTab
                            // proceeds.
                            selectedTab = tabContent?.SaveChanges() != false ? newTab : oldTab;
                        }
                        else
                        {
                            tabContent?.ClearChanges();
                            selectedTab = newTab;
                        }

                        // The selection is applied on the UI thread because the background task
                        // cannot touch the TabControl directly.
                        ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<object>(() => mTabControl.SelectedItem = selectedTab);
                    });
                }
            }, ConditionLocations.UnsavedChanges, HandlerType.Dialog);
        }

        private bool DoesTabHaveUnsavedChanges(TabItem tab, out string changesType)
        {
            changesType = null;
            // Comparing with true makes missing content (null) count as unchanged; changesType
            // then stays null.
            return GetAdminTabContentFromTab(tab)?.IsChangedWithInfo(out changesType) == true;
        }

        public bool DoesSelectedTabHaveUnsavedChanges()
        {
            return DoesTabHaveUnsavedChanges(mTabControl.SelectedItem as TabItem, out _);
        }

        /// <summary>
        /// Returns null when the tab is null, its Content is not a FrameworkElement, or its
        /// DataContext does not implement IAdminTabItem.
        /// </summary>
        public IAdminTabItem GetAdminTabContentFromTab(TabItem tab)
        {
            return (tab?.Content as FrameworkElement)?.DataContext as IAdminTabItem;
        }
    }
}
