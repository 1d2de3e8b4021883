/*
 * Container view model for the tool states admin tab, holding five report display view models:
 * status, issued, inventory, maintenance and in-process. Each one is built lazily the first time
 * its property is read. It listens on the event manager for tool, master tool, location and report
 * updates and passes each one to whichever sub view models already exist. It keeps the IsSelected
 * flag of the current sub view model in step with the tab's own selection, and it forwards
 * workbench hot links to the issued view. No edits are kept, so the save and change members always
 * report nothing pending.
 */
using Common;
using Common.EventAggregator.Events;
using Common.Localize;
using ExcelDataReader;
using GuiShared;
using GuiShared.Events;
using GuiShared.ServiceManagers;
using GuiShared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Managers;
using ToolControl.Database.Stagers;
using ToolControl.Database.Values;
using ToolControlGUI.AdminClient;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Models;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class ToolStatesVM : NotifyPropertyChangedBase, IAdminTabItem
    {
        public IDisplayManagerInfo Info { get; }

        private ToolStatusStatesVM mToolStatusStates;
        /// <summary>
        /// The getter creates the sub view model on first read without raising PropertyChanged;
        /// only the private setter raises it. The other four properties follow the same pattern.
        /// </summary>
        public ToolStatusStatesVM ToolStatusStates
        {
            get
            {
                if (mToolStatusStates == null)
                {
                    mToolStatusStates = new ToolStatusStatesVM(Info);
                }

                return mToolStatusStates;
            }
            private set
            {
                mToolStatusStates = value;
                OnPropertyChanged(nameof(ToolStatusStates));
            }
        }

        private ToolIssuedStatesVM mIssuedToolStates;
        public ToolIssuedStatesVM IssuedToolStates
        {
            get
            {
                if (mIssuedToolStates == null)
                {
                    mIssuedToolStates = new ToolIssuedStatesVM(Info);
                }

                return mIssuedToolStates;
            }
            private set
            {
                mIssuedToolStates = value;
                OnPropertyChanged(nameof(IssuedToolStates));
            }
        }

        private ToolInventoryStatesVM mToolInventoryStates;
        public ToolInventoryStatesVM ToolInventoryStates
        {
            get
            {
                if (mToolInventoryStates == null)
                {
                    mToolInventoryStates = new ToolInventoryStatesVM(Info);
                }

                return mToolInventoryStates;
            }
            private set
            {
                mToolInventoryStates = value;
                OnPropertyChanged(nameof(ToolInventoryStates));
            }
        }

        private MaintenanceStatesVM mMaintenanceStates;
        public MaintenanceStatesVM MaintenanceStates
        {
            get
            {
                if (mMaintenanceStates == null)
                {
                    mMaintenanceStates = new MaintenanceStatesVM(Info);
                }

                return mMaintenanceStates;
            }
            private set
            {
                mMaintenanceStates = value;
                OnPropertyChanged(nameof(MaintenanceStates));
            }
        }

        private InProcessStatesVM mInProcessStates;
        public InProcessStatesVM InProcessStates
        {
            get
            {
                if (mInProcessStates == null)
                {
                    mInProcessStates = new InProcessStatesVM(Info);
                }

                return mInProcessStates;
            }
            private set
            {
                mInProcessStates = value;
                OnPropertyChanged(nameof(InProcessStates));
            }
        }

        public ToolStatesVM(IDisplayManagerInfo info)
        {
            Info = info;

            // All four handlers are subscribed on a background thread, so anything they call runs
            // off the UI thread. Dispose removes these same subscriptions.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);  
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<ReportUpdateEvent>().Subscribe(OnReportUpdated, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// Passes the backing fields rather than the properties, so sub view models that were never
        /// opened arrive as null and are not created. Every caller therefore uses the
        /// null-conditional operator.
        /// </summary>
        private void DoForAllSubs(Action<AbstractReportDisplayVM> theAction)
        {
            theAction(mToolStatusStates);
            theAction(mIssuedToolStates);
            theAction(mMaintenanceStates);
            theAction(mToolInventoryStates);
            theAction(mInProcessStates);
        }

        private void OnToolUpdate(List<int> ids)
        {
            // The changed ids are not used; every existing sub view model is simply asked to
            // refresh.
            DoForAllSubs((sub) =>
            {
                sub?.RequestRefresh();
            });
        }

        private void OnMasterToolUpdate((List<int> toolIds, List<int> partIds) update)
        {
            // Both the tool and the part id lists are ignored, and each existing sub view model is
            // refreshed.
            DoForAllSubs((sub) =>
            {
                sub?.RequestRefresh();
            });
        }

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            // A location change requests a full rebuild rather than a refresh, unlike the two tool
            // update handlers.
            DoForAllSubs((sub) =>
            {
                sub?.RequestReportRebuild();
            });
        }

        private void OnReportUpdated(int id)
        {
            WcfReport report;

            // The changed report is read from the database once, on this background thread. The
            // using block closes the connection before the same WcfReport is handed to every
            // existing sub view model.
            using(DbConnection cnn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                cnn.Open();
                WcfReportGetter getter = new WcfReportGetter(cnn);

                report = getter.GetByPrimaryKey(id);
            }

            DoForAllSubs((sub) =>
            {
                sub?.OnReportUpdated(report);
            });
        }

        private AbstractReportDisplayVM mCurrentToolStatesVM;
        public AbstractReportDisplayVM CurrentToolStatesVM
        {
            get
            {
                return mCurrentToolStatesVM;
            }
            // Assigning the same instance does nothing. Otherwise the previous view model is
            // deselected and the new one, if not null, is selected, so at most one sub view model
            // is flagged through this property.
            set
            {
                if (mCurrentToolStatesVM != value)
                {
                    if (mCurrentToolStatesVM != null)
                    {
                        mCurrentToolStatesVM.IsSelected = false;
                    }

                    mCurrentToolStatesVM = value;

                    if (mCurrentToolStatesVM != null)
                    {
                        mCurrentToolStatesVM.IsSelected = true;
                    }
                }
            }
        }

        /*  Tab stuff  */

        public bool SaveChanges()
        {
            return true;
        }

        public bool SaveChanges(Action delaySuccessCallback)
        {
            // No edits are tracked here, so saving always succeeds, and this overload returns at
            // once without calling delaySuccessCallback.
            return SaveChanges();
        }

        public void ClearChanges()
        { }

        /// <summary>
        /// Always false, so IsChangedWithInfo reports no change with a null change type.
        /// </summary>
        public bool IsChanged { get { return false; } }
        public bool IsChangedWithInfo(out string changeType)
        {
            changeType = null;

            return IsChanged;
        }

        public bool IsFiltered
        {
            get
            {
                // Only the current sub view model's filter state counts; with none current, the
                // tab is treated as unfiltered.
                return mCurrentToolStatesVM != null && mCurrentToolStatesVM.IsFiltered;
            }
        }

        public void ClearFilters()
        {
            CurrentToolStatesVM.ClearFilters();
        }

        private bool mIsSelected;
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                // The new value is pushed to the current sub view model only, so just the visible
                // report follows the tab's selection.
                if (mIsSelected != value)
                {
                    if (mCurrentToolStatesVM != null)
                    {
                        mCurrentToolStatesVM.IsSelected = value;
                    }

                    mIsSelected = value;
                }
            }
        }

        public void Dispose()
        {
            // Only sub view models that were created are disposed. Each field is then set to null,
            // so DoForAllSubs skips it if an event arrives before the unsubscribes below.
            if (mToolStatusStates != null)
            {
                mToolStatusStates.Dispose();
                mToolStatusStates = null;
            }
            if (mIssuedToolStates != null)
            {
                mIssuedToolStates.Dispose();
                mIssuedToolStates = null;
            }
            if (mToolInventoryStates != null)
            {
                mToolInventoryStates.Dispose();
                mToolInventoryStates = null;
            }
            if (mMaintenanceStates != null)
            {
                mMaintenanceStates.Dispose();
                mMaintenanceStates = null;
            }
            if (mInProcessStates != null)
            {
                mInProcessStates.Dispose();
                mInProcessStates = null;
            }

            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
            Info.EventManager.GetEvent<ReportUpdateEvent>().Unsubscribe(OnReportUpdated);
        }

        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            // Reading IssuedToolStates creates that view model if the issued tab was never opened,
            // so the link is applied even before its view exists.
            if (hotLink.Type == HotLinkTargetTypes.Workbench)
            {
                IssuedToolStates.ExecuteHotLink(hotLink);
            }
        }
    }
}
