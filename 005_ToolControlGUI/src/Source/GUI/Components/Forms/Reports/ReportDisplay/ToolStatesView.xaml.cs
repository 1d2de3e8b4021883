/*
 * Code-behind for the tool states tab control. On a tab change, it builds the selected tab's view
 * on the first visit and tells the ToolStatesVM data context which report display view model is
 * current. The work runs as a background task, moving to the UI thread only to create or read
 * views. If the newly current report is still filtered, a dialog overlay warns about it.
 */
using GuiShared.Events;
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Threading;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// Interaction logic for ToolStatesView.xaml
    /// </summary>
    public partial class ToolStatesView : UserControl
    {
        public ToolStatesView()
        {
            InitializeComponent();
        }

        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToolStatesVM toolStatesManager;

            //this is keeping the event from firing it because of the new tab control checking the
            //entire parent chain if an include is broken, it may exit out of the parent's logic
            if (e.OriginalSource == ToolStatesTabControl)
            {
                // SelectionChanged also bubbles up from selectors inside the tab pages, so only
                // events raised by and handled at ToolStatesTabControl itself go further.
                if (!sender.Equals(ToolStatesTabControl))
                {
                    return;
                }

                toolStatesManager = DataContext as ToolStatesVM;

                TabItem newTab = null;
                object removedItem = null;
                // Only the first added item is used. When the selection is cleared to nothing,
                // newTab stays null and the current view model is later set to null.
                if (e.RemovedItems.Count > 0)
                {
                    removedItem = e.RemovedItems[0];
                }
                if (e.AddedItems.Count > 0)
                {
                    newTab = e.AddedItems[0] as TabItem;
                }
                // Content is read here on the UI thread so the background task does not touch the
                // TabItem for it. A null copy means the tab has not yet been given a view.
                object newTabContentCopyForBackground = newTab?.Content;

                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    if (newTab != null)
                    {

                        if (newTabContentCopyForBackground == null)
                        {
                            AbstractReportDisplayVM newTabReportDisplayVM = null;
                            // Each page maps to one lazily created property, so a first visit to
                            // IssuedPage creates IssuedToolStates on this background thread. A tab
                            // matching no page leaves the content empty and skips the steps below.
                            if (newTab == StatusPage)
                            {
                                newTabReportDisplayVM = toolStatesManager.ToolStatusStates;
                            }
                            if (newTab == IssuedPage)
                            {
                                newTabReportDisplayVM = toolStatesManager.IssuedToolStates;
                            }
                            if (newTab == InventoryPage)
                            {
                                newTabReportDisplayVM = toolStatesManager.ToolInventoryStates;
                            }
                            if (newTab == MaintenancePage)
                            {
                                newTabReportDisplayVM = toolStatesManager.MaintenanceStates;
                            }
                            if (newTab == InProcessPage)
                            {
                                newTabReportDisplayVM = toolStatesManager.InProcessStates;
                            }

                            if (newTabReportDisplayVM != null)
                            {
                                // The view is created and assigned on the UI thread, and the local
                                // copy is updated so the step below sees the new content.
                                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                                {
                                    newTabContentCopyForBackground = newTabReportDisplayVM.CreateView();
                                    newTab.Content = newTabContentCopyForBackground;

                                });
                            }
                        }

                        if (newTabContentCopyForBackground != null)
                        {
                            // The current view model is taken from the view's DataContext rather
                            // than from the mapping above, so revisits that skip view creation
                            // still resolve it.
                            AbstractReportDisplayVM newTabContentVM = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<AbstractReportDisplayVM>(() =>
                            {
                                return (newTab.Content as UserControl).DataContext as AbstractReportDisplayVM;
                            });

                            AbstractReportDisplayVM oldVM = toolStatesManager.CurrentToolStatesVM;
                            toolStatesManager.CurrentToolStatesVM = newTabContentVM;

                            // The filtered warning appears only when the current view model
                            // actually changed. A false answer from the overlay clears the
                            // filters, while a true answer keeps them.
                            if (oldVM != toolStatesManager.CurrentToolStatesVM)
                            {
                                if (toolStatesManager.CurrentToolStatesVM?.IsFiltered ?? false)
                                {
                                    GuiShared.ViewModels.DialogOverlayVM overlay = new GuiShared.ViewModels.DialogOverlayVM(
                                        ToolControlSystem.LocalizedText.GUIStrings.FilteredViewWarning, 
                                        toolStatesManager.Info, (x) =>
                                    {
                                        if (!x)
                                        {
                                            toolStatesManager.CurrentToolStatesVM.ClearFilters();
                                        }
                                    }, 
                                        ToolControlSystem.LocalizedText.GUIStrings.Continue, ToolControlSystem.LocalizedText.GUIStrings.Clear);
                                    overlay.Launch();
                                }
                            }
                        }
                    }
                    else
                    {
                        toolStatesManager.CurrentToolStatesVM = null;
                    }

                });
            }
        }
    }
}
