/*
 * Backs a history tab that lists event log entries for a date range, either for the current
 * location or for a forensics target, and shows archive, portal or verification images for the
 * selected entry. A filter request is validated, copied with UTC times and an end extended by one
 * day, and passed to a background sync whose results fill HistoryItems. A sorted, filtered
 * collection view exposes HistoryItems to the grid. Live events from the event aggregator are
 * queued under mUpdateLock and flushed through a throttler, and each download prunes that queue so
 * rows it already fetched are not added twice. BusyDownloading, which ChangeFilterMode holds while
 * it downloads, pauses the live flush and makes the spreadsheet export wait before it copies the
 * view's rows.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using Reports;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.Images;
using ToolControlOperations;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.History
{
    /// <summary>
    /// Reports no pending edits to the admin tab host: SaveChanges always returns true, IsChanged
    /// is always false and ClearChanges does nothing.
    /// </summary>
    public class HistoryVM : AbstractFilteredDataGridColumns, AdminClient.IAdminTabItem
    {
        /// <summary>
        /// Passed to ConvertWcfEventToDisplayEvent for every queued live event, so live rows get
        /// their action names through the same LogActions converter.
        /// </summary>
        private readonly TypeConverter mLogActionLocalizer = TypeDescriptor.GetConverter(typeof(LogActions));
        /// <summary>
        /// Restarted at the start of each ChangeFilterMode run and read once at its end for the
        /// timing log line.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();
        /// <summary>
        /// Both spans are set to seven days in the constructor. The history range counts back from
        /// today's date at midnight, while the forensics range counts back from the current moment.
        /// </summary>
        private TimeSpan mDefaultHistoryLoadTimeSpan;
        private TimeSpan mDefaultForensicsLoadTimeSpan;
        /// <summary>
        /// Holds the request as the user chose it, in local dates; the export header and the
        /// IsFiltered test read it.
        /// </summary>
        private WcfDbEventStreamRequest mCurrentFilterMode;
        /// <summary>
        /// UTC copy of the current request, used by the sync and by live event conversion. It stays
        /// null until a request first passes validation in ChangeFilterMode, and OnEventUpdate
        /// checks for that.
        /// </summary>
        private WcfDbEventStreamRequest mEffectiveFilterMode;
        private WcfDbEventStreamRequest mNormalFilterMode;
        private bool mIsFiltered;
        private CollectionViewSource mHistoryItemsCollectionViewSource;
        /// <summary>
        /// Every assignment through SelectedEventDisplay reloads the session and image state for
        /// the new row.
        /// </summary>
        private EventDisplay mSelectedEventDisplay;
        private string mToolHighliteDetailsString = GUIStrings.None;
        private string mEventImageErrorMessage = string.Empty;
        private bool mArchiveImageDisplayEnabled = true;
        private bool mToolROIDisplayEnabled = true;
        private string mOpenImageErrorMessage = string.Empty;
        private string mCloseImageErrorMessage = string.Empty;
        /// <summary>
        /// Stays an empty rectangle until an ROI record is first loaded for a selected event.
        /// </summary>
        private Rectangle mToolROI = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Reused while the selected event keeps the same RoiID, so moving between rows of one ROI
        /// makes no further service call.
        /// </summary>
        private WcfRoi mLastRoiCached;
        /// <summary>
        /// Keyed on session ID and LocationID; UpdateSessionCache calls the service only when the
        /// selected event's session or device differs from these.
        /// </summary>
        private WcfSession mLastSessionCached;
        /// <summary>
        /// Each image getter is created on first use and then refreshed in place through
        /// RefreshIfRequired.
        /// </summary>
        private ArchiveImageGetter mOpenImageGetter;
        private ArchiveImageGetter mCloseImageGetter;
        private PortalImageGetter mPortalImageGetter;
        private VerificationImageCaptureGetter mVerificationImageCaptureGetter;
        /// <summary>
        /// Points at whichever getter supplied the current event image, so the event image export
        /// saves from the same source that is on screen.
        /// </summary>
        private AbstractImageGetter mActiveEventImageGetter;
        private bool mShowEventImage;
        private ImageSource mEventImageSource;
        private string mEventImageLabel;
        private bool mToolRoiIsActive;
        private ImageSource mOpenImageSource;
        private ImageSource mCloseImageSource;
        private bool mBusyDownloading;
        public string ShowImagesString { get; } = GUIStrings.Show + ": " + GUIStrings.ArchiveImage;
        public string HideImagesString { get; } = GUIStrings.Hide + ": " + GUIStrings.ArchiveImage;

        /// <summary>
        /// Order matters here. The commands and the collection view are created first, the default
        /// filter is built next, and only then is the first download started, because
        /// ChangeFilterMode clears HistoryItems and reads the current filter.
        /// </summary>
        public HistoryVM(IDisplayManagerInfo info)
            : base(info)
        {
            mDefaultHistoryLoadTimeSpan = TimeSpan.FromDays(7);
            mDefaultForensicsLoadTimeSpan = TimeSpan.FromDays(7);
            // The subscription is made before the first download starts, so events raised during
            // that download are queued. OnEventUpdate does not schedule a flush while
            // BusyDownloading is set, and ChangeFilterMode requests the flush when it finishes.
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.UIThread, true);
            TestColumnChangeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_TestColumnChange) { CanExecuteDelegate = x => true, ExecuteDelegate = x => TestColumnChangeCommandExecute() };
            EditHistoryFilterCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_EditHistoryFilter) { CanExecuteDelegate = x => true, ExecuteDelegate = x => EditHistoryFilterCommandExecute() };
            ExportDataCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_ExportData) { CanExecuteDelegate = x => true, ExecuteDelegate = x => ExportDataCommandExecute() };
            ExportOpenImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_ExportOpenImage) { CanExecuteDelegate = x => ExportOpenImageCommandCanExecute(), ExecuteDelegate = x => ExportOpenImageCommandExecute() };
            ExportCloseImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_ExportCloseImage) { CanExecuteDelegate = x => ExportCloseImageCommandCanExecute(), ExecuteDelegate = x => ExportCloseImageCommandExecute() };
            ExportEventImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.History_ExportEventImage) { CanExecuteDelegate = x => ExportEventImageCommandCanExecute(), ExecuteDelegate = x => ExportEventImageCommandExecute() };
            // Enabled only while IsAltFilterMode is true, which ChangeFilterMode sets whenever the
            // applied request is a forensics one.
            ClearForensicsModeCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.History_ClearForensicsMode) { CanExecuteDelegate = x => IsAltFilterMode, ExecuteDelegate = x => ClearForensicsModeCommandExecute() };
            // The collection and its view are built on the UI thread, where the grid binds to
            // them. Rows sort newest first by EventTime, and the per-column filter predicate
            // decides which rows are visible.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                HistoryItems = new ObservableCollectionRange<EventDisplay>();
                mHistoryItemsCollectionViewSource = new CollectionViewSource { Source = HistoryItems };
                HistoryItemsView = mHistoryItemsCollectionViewSource.View;
                HistoryItemsView.SortDescriptions.Add(new SortDescription("EventTime", ListSortDirection.Descending));
                HistoryItemsView.Filter = FilterPredicate;
            });
            BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);
            InitializeCurrentFilterMode();
            // Each entry pairs a header with an EventDisplay property name. The export resolves
            // every BindingTarget by reflection, so these names must match EventDisplay properties
            // exactly.
            List<CustomColumnInfo> columns = new List<CustomColumnInfo>
            {
                new CustomColumnInfo(GUIStrings.Date, "EventTimeLocal", false),
                new CustomColumnInfo(GUIStrings.Action, "ActionName"),
                new CustomColumnInfo(GUIStrings.DrawerAbbrev, "Drawer"),
                new CustomColumnInfo(GUIStrings.PartNumber, "PartNumber"),
                new CustomColumnInfo(GUIStrings.Employee, "EmployeeName"),
                new CustomColumnInfo(GUIStrings.AffectedEmployee, "AffectedEmployeeName"),
                new CustomColumnInfo(GUIStrings.LocationSource, "LocationSourceName"),
                new CustomColumnInfo(GUIStrings.LocationDestination, "LocationDestName"),
                new CustomColumnInfo(GUIStrings.Group, "GroupName"),
                new CustomColumnInfo(GUIStrings.WorkOrder, "WorkOrder"),
                new CustomColumnInfo(GUIStrings.Info, "DataIdString"),
                new CustomColumnInfo(GUIStrings.Data, "Data"),
            };
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => VisibleColumns = new ObservableCollectionRange<CustomColumnInfo>(columns));
            // This call is not awaited, so the constructor returns before the first download
            // completes.
            InitializeHistoryAtCreation();
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated, ThreadOption.UIThread, true);
        }

        /// <summary>
        /// Runs when a column filter changes: the view is refreshed to reapply the predicate, and
        /// then IsFiltered is recomputed.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);
            FilterChanged();
        }
        
        
        /// <summary>
        /// Builds the default normal request. If today is day D, the start is D minus seven days at
        /// midnight and the end is D at midnight. ChangeFilterMode later adds a day to the end, so
        /// today's events are included. With no current location, the object ID is -1 and the label
        /// says None.
        /// </summary>
        private void InitializeCurrentFilterMode()
        {
            DateTime now = DateTime.Now.Date;
            DateTime defaultStart = now - mDefaultHistoryLoadTimeSpan;
            CurrentFilterMode = new WcfDbEventStreamRequest(
                defaultStart,
                now,
                mInfo.CurrentLocation?.Id ?? -1,
                mInfo.SelectedLanguage,
                GUIStrings.Normal + ": " + (mInfo.CurrentLocation?.DisplayName ?? GUIStrings.None));
            mNormalFilterMode = mCurrentFilterMode;
        }

        /// <summary>
        /// An async void wrapper lets the constructor and ClearFilters start a download without
        /// awaiting it. Failures during the sync are caught inside ChangeFilterMode.
        /// </summary>
        private async void InitializeHistoryAtCreation()
        {
            await ChangeFilterMode(mCurrentFilterMode);            
        }

        /// <summary>
        /// Unsubscribes from both aggregator events before base disposal, so no further location or
        /// event callbacks reach this instance.
        /// </summary>
        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);
            base.Dispose();
        }

        /// <summary>
        /// In forensics mode the view keeps its target when the location changes. In normal mode
        /// the request is cloned to keep the date range, retargeted at the new location and
        /// downloaded again.
        /// </summary>
        private async void OnCurrentLocationUpdated(WcfLocation obj)
        {
            if (!mCurrentFilterMode.IsForensicsMode)
            {
                WcfDbEventStreamRequest newMode = mCurrentFilterMode.Clone();
                newMode.ObjectID = mInfo.CurrentLocation.Id;
                newMode.DisplayText = GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName;
                await ChangeFilterMode(newMode);
            }
        }

        public ObservableCollectionRange<CustomColumnInfo> VisibleColumns { get; set; }

        public bool SaveChanges() => true;
        public void ClearChanges()
        {

        }

        public bool IsChanged => false;
        public bool IsSelected { get; set; }

        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool IsFiltered
        {
            get { return mIsFiltered; }
            set
            {
                if (mIsFiltered != value)
                {
                    mIsFiltered = value;
                    OnPropertyChanged("IsFiltered");
                }
            }
        }

        /// <summary>
        /// Marks the view as filtered when the range does not cover today, the mode is forensics,
        /// or a column filter is active. With the default range the end is today at midnight;
        /// adding one day gives tomorrow at midnight, which is later than now, so the view is not
        /// marked filtered. An end of three days ago plus one day is earlier than now, so the view
        /// is marked filtered.
        /// </summary>
        private void FilterChanged()
        {
            IsFiltered =
                mCurrentFilterMode.EndTime.AddDays(1) < DateTime.Now ||
                mCurrentFilterMode.StartTime > DateTime.Now ||
                mCurrentFilterMode.IsForensicsMode ||
                DataGridColumnFilterIsActive();
        }

        /// <summary>
        /// Resets to the default seven-day request at the current location, starts its download
        /// without awaiting it, and clears the column filters.
        /// </summary>
        public void ClearFilters()
        {
            InitializeCurrentFilterMode();
            InitializeHistoryAtCreation();
            ClearDataGridColumnFilters();
        }

        /// <summary>
        /// Turns a hot link into a forensics request over the last forensics span, counted from
        /// this moment. The user then confirms it in the filter editor, with the current mode
        /// offered as the alternative.
        /// </summary>
        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            DateTime now = DateTime.Now;
            // Device links whose location is a cabinet or a tower use the constructor that takes
            // three IDs plus a transaction action. The action is chosen by the device's location
            // type.
            if (hotLink.ForensicsType == EventLogDataTypes.Device && (hotLink.DeviceLocationType == LocationTypes.Cabinet || hotLink.DeviceLocationType == LocationTypes.Tower))
            {
                WcfDbEventStreamRequest hotLinkMode = new WcfDbEventStreamRequest(
                    now - mDefaultForensicsLoadTimeSpan,
                    now,
                    hotLink.Id,
                    hotLink.AdditionalId,
                    hotLink.ThirdId,
                    hotLink.DeviceLocationType == LocationTypes.Cabinet ? LogActions.InventoryTransactionDoneEmpNameUnauth : LogActions.Tower_InventoryTransactionDoneEmpNameUnauth,
                    GUIStrings.Forensics + ": " + hotLink.DisplayName,
                    mInfo.SelectedLanguage);
                AskUserToSelectFilterMode(hotLinkMode, mCurrentFilterMode);
            }
            else
            {
                WcfDbEventStreamRequest hotLinkMode = new WcfDbEventStreamRequest(
                    now - mDefaultForensicsLoadTimeSpan,
                    now,
                    hotLink.ForensicsType,
                    hotLink.Id,
                    GUIStrings.Forensics + ": " + hotLink.DisplayName,
                    mInfo.SelectedLanguage);
                AskUserToSelectFilterMode(hotLinkMode, mCurrentFilterMode);
            }
        }

        public ObservableCollectionRange<EventDisplay> HistoryItems { get; set; }
        public ICollectionView HistoryItemsView { get; private set; }

        /// <summary>
        /// The setter notifies and reloads on every assignment, even when the same row is assigned
        /// again.
        /// </summary>
        public EventDisplay SelectedEventDisplay
        {
            get { return mSelectedEventDisplay; }
            set
            {
                mSelectedEventDisplay = value;
                OnPropertyChanged("SelectedEventDisplay");
                OnSelectedEventDisplayChanged(value);
            }
        }

        public string ToolHighliteDetailsString
        {
            get { return mToolHighliteDetailsString; }
            set
            {
                if (mToolHighliteDetailsString != value)
                {
                    mToolHighliteDetailsString = value;
                    OnPropertyChanged("ToolHighliteDetailsString");
                }
            }
        }

        /// <summary>
        /// The session lookup runs first because the archive image update reads mLastSessionCached.
        /// </summary>
        private void OnSelectedEventDisplayChanged(EventDisplay selectedEventDisplay)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.History_OnSelectedEventDisplayChanged, mInfo, () =>
            {
                ExceptionHelper.ConvertToToolControlWrapper(ConditionLocations.Wcf_GetSessionInfo_HistoryVM, () =>
                {
                    UpdateSessionCache(selectedEventDisplay);
                });
                UpdateArchiveImageDisplayForSelectedEventDisplayChanged(selectedEventDisplay);
            });
        }

        /// <summary>
        /// Runs only when the event has both a session ID and a device ID. The service call is made
        /// only on a cache miss, and FilesAvailable is then copied from the cached session onto the
        /// selected event.
        /// </summary>
        private void UpdateSessionCache(EventDisplay selectedEventDisplay)
        {
            int deviceID, sessionId;
            if (selectedEventDisplay != null && selectedEventDisplay.SessionID.HasValue && selectedEventDisplay != null && selectedEventDisplay.DeviceID.HasValue)
            {
                sessionId = selectedEventDisplay.SessionID.Value;
                deviceID = selectedEventDisplay.DeviceID.Value;
                if (mLastSessionCached == null || mLastSessionCached.SessionID != sessionId || mLastSessionCached.LocationID != deviceID)
                {
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.Wcf_GetSessionInfo, () => mLastSessionCached = mInfo.ServiceInterface.GetSessionInfo(deviceID, sessionId), false, true);
                }
                selectedEventDisplay.FilesAvailable = mLastSessionCached?.FilesAvailable;
            }
        }

        /// <summary>
        /// Does nothing when there is no selection or archive images are turned off. Otherwise it
        /// fills in the tool label, the open and closed drawer images, an action-specific event
        /// image, and finally the ROI overlay, which is shown only when no event image is shown.
        /// </summary>
        private void UpdateArchiveImageDisplayForSelectedEventDisplayChanged(EventDisplay selectedEventDisplay)
        {
            if (selectedEventDisplay == null || !this.ArchiveImageDisplayEnabled)
            {
                return;
            }
            // For example, part number P and tool name T give "P - T"; an event without a tool
            // shows None.
            ToolHighliteDetailsString = selectedEventDisplay.ToolID != null ? selectedEventDisplay.PartNumber + " - " + selectedEventDisplay.ToolName : GUIStrings.None;
            // Despite its name, this flag becomes true when at least one of the two drawer images
            // loads, and it gates the ROI overlay below.
            bool openAndClosedCached = false;
            // Archive images need a drawer number above zero plus a session and a device. Any
            // other event shows the not-associated message in both panes.
            if (selectedEventDisplay.Drawer > 0 && selectedEventDisplay.SessionID != null && selectedEventDisplay.DeviceID != null)
            {
                // The event image is hidden first and switched back on below only when the action
                // has its own image.
                ShowEventImage = false;
                EventImageSource = null;
                int newDrawerId = selectedEventDisplay.Drawer.Value;
                // Without a session record, both panes show the session-not-complete message
                // instead of an image.
                if (mLastSessionCached != null)
                {
                    // On later selections, RefreshIfRequired reports whether the getter reloaded.
                    // The image is also re-read when the pane is still empty from a previous
                    // failure.
                    if (mOpenImageGetter == null)
                    {
                        mOpenImageGetter = new ArchiveImageGetter(mLastSessionCached, newDrawerId, false, mInfo);
                        OpenImageSource = mOpenImageGetter.ImageSource;
                    }
                    else if (mOpenImageGetter.RefreshIfRequired(mLastSessionCached, newDrawerId, false) || OpenImageSource == null)
                    {
                        OpenImageSource = mOpenImageGetter.ImageSource;
                    }
                    if (OpenImageSource == null)
                    {
                        OpenImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                    }
                    else
                    {
                        openAndClosedCached = true;
                        OpenImageErrorMessage = string.Empty;
                    }

                    // Same steps as for the open image, with the getter flag set to true for the
                    // closed drawer image.
                    if (mCloseImageGetter == null)
                    {
                        mCloseImageGetter = new ArchiveImageGetter(mLastSessionCached, newDrawerId, true, mInfo);
                        CloseImageSource = mCloseImageGetter.ImageSource;
                    }
                    else if (mCloseImageGetter.RefreshIfRequired(mLastSessionCached, newDrawerId, true) || CloseImageSource == null)
                    {
                        CloseImageSource = mCloseImageGetter.ImageSource;
                    }
                    if (CloseImageSource == null)
                    {
                        CloseImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                    }
                    else
                    {
                        openAndClosedCached = true;
                        CloseImageErrorMessage = string.Empty;

                    }
                }
                else
                {
                    OpenImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;
                    CloseImageErrorMessage = GUIStrings.SessionNotCompleteForEvent;

                    CloseImageSource = null;
                    OpenImageSource = null;
                }
            }
            else
            {
                OpenImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
                CloseImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
                CloseImageSource = null;
                OpenImageSource = null;
            }
            // The getter is chosen by action but built lazily, because it needs the device serial
            // number, which is looked up from the database only afterwards. Actions other than
            // those listed leave it null.
            Func<string, AbstractImageGetter> getEventImageGetter = null;
            switch (selectedEventDisplay.ActionID)
            {
                case LogActions.ToolVerifiedOutOfPortal:
                case LogActions.Tower_ToolVerifiedOutOfPortal:
                    getEventImageGetter = (serialNumber) =>
                    {
                        EventImageLabel = GUIStrings.SecurityImage;
                        if (mPortalImageGetter == null)
                        {
                            mPortalImageGetter = new PortalImageGetter(serialNumber, selectedEventDisplay.EventTime, mInfo);
                        }
                        else
                        {
                            mPortalImageGetter.RefreshIfRequired(serialNumber, selectedEventDisplay.EventTime);
                        }
                        return mPortalImageGetter;
                    };
                    break;
                case LogActions.CloseAfterPartsRemoved:
                case LogActions.Tower_CloseAfterPartsRemoved:
                    getEventImageGetter = (serialNumber =>
                    {
                        EventImageLabel = GUIStrings.VerificationImage;
                        // A verification image needs a tool ID, a tool data type and DataIdIs.
                        // Without them the lambda returns null, and the could-not-load message is
                        // shown.
                        if (selectedEventDisplay.ToolID == null || selectedEventDisplay.DataType != (int)EventLogDataTypes.Tool || selectedEventDisplay.DataIdIs == null)
                        {
                            return null;
                        }
                        if (mVerificationImageCaptureGetter == null)
                        {
                            mVerificationImageCaptureGetter = new VerificationImageCaptureGetter(serialNumber, selectedEventDisplay.EventTime, selectedEventDisplay.ToolID.Value, selectedEventDisplay.DataIdIs.Value, mInfo);
                        }
                        else
                        {
                            mVerificationImageCaptureGetter.RefreshIfRequired(serialNumber, selectedEventDisplay.EventTime, selectedEventDisplay.ToolID.Value, selectedEventDisplay.DataIdIs.Value);
                        }
                        return mVerificationImageCaptureGetter;
                    });
                    break;
            }
            // The event's source inventory location is resolved to a device serial number through
            // a short-lived database connection.
            if (getEventImageGetter != null && selectedEventDisplay.LocationSourceID != null)
            {
                ShowEventImage = true;
                string serialNumber = null;
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    WcfDeviceGetter getter = new WcfDeviceGetter(conn);
                    serialNumber = getter.GetByInventoryLocationId(selectedEventDisplay.LocationSourceID.Value)?.SerialNumber;
                }
                // With no matching device, no getter is kept, and the event image pane shows the
                // could-not-load message.
                if (serialNumber != null)
                {
                    mActiveEventImageGetter = getEventImageGetter(serialNumber);
                }
                else
                {
                    mActiveEventImageGetter = null;
                }
                EventImageSource = mActiveEventImageGetter?.ImageSource;
                if (EventImageSource == null)
                {
                    EventImageErrorMessage = GUIStrings.CouldNotLoadImageForEvent;
                }
                else
                {
                    EventImageErrorMessage = string.Empty;
                }
            }
            else
            {
                EventImageSource = null;
                EventImageErrorMessage = GUIStrings.ImageNotAssociatedWithEvent;
            }

            // The ROI overlay applies to the archive images only, so it is evaluated only when ROI
            // display is on and no event image has taken their place.
            if (ToolROIDisplayEnabled && !ShowEventImage)
            {
                if (selectedEventDisplay.RoiID.HasValue && openAndClosedCached)
                {
                    bool cacheRefreshed = false;
                    // The service is called only for a new ROI ID. cacheRefreshed is set inside
                    // the lambda, after the call returns a result.
                    if (mLastRoiCached == null || mLastRoiCached.ID != selectedEventDisplay.RoiID)
                    {
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.Wcf_GetRoiInfo, () =>
                        {
                            mLastRoiCached = mInfo.ServiceInterface.GetRoiInfo(selectedEventDisplay.RoiID.Value);
                            cacheRefreshed = true;
                        }, false, true);
                    }
                    // The rectangle is rebuilt when the overlay was inactive or the ROI was just
                    // reloaded; otherwise the previous rectangle stays in place.
                    if ((!ToolRoiIsActive || cacheRefreshed) && mLastRoiCached != null)
                    {
                        ToolROI = new Rectangle(mLastRoiCached.X, mLastRoiCached.Y, mLastRoiCached.Width, mLastRoiCached.Height);
                    }
                    // Switching this from false to true re-enters OnSelectedEventDisplayChanged
                    // through its setter. On that second pass the flag is already true and the ROI
                    // is cached, so the setter makes no further call.
                    ToolRoiIsActive = true;
                }
                else
                {
                    ToolRoiIsActive = false;
                }
            }
        }

        public bool ShowEventImage
        {
            get { return mShowEventImage; }
            set
            {
                if (mShowEventImage != value)
                {
                    mShowEventImage = value;
                    OnPropertyChanged("ShowEventImage");
                }
            }
        }

        public ImageSource EventImageSource
        {
            get { return mEventImageSource; }
            set
            {
                mEventImageSource = value;
                OnPropertyChanged("EventImageSource");
            }
        }

        public string EventImageLabel
        {
            get { return mEventImageLabel; }
            set
            {
                mEventImageLabel = value;
                OnPropertyChanged("EventImageLabel");
            }
        }

        public string EventImageErrorMessage
        {
            get { return this.mEventImageErrorMessage; }
            set
            {
                mEventImageErrorMessage = value;
                OnPropertyChanged("EventImageErrorMessage");
            }
        }

        /// <summary>
        /// Turning archive images on reloads them for the current selection. Turning them off also
        /// turns off ROI display, which in turn clears ToolRoiIsActive. The notification is raised
        /// on every assignment.
        /// </summary>
        public bool ArchiveImageDisplayEnabled
        {
            get { return this.mArchiveImageDisplayEnabled; }
            set
            {
                mArchiveImageDisplayEnabled = value;
                if (value)
                {
                    OnSelectedEventDisplayChanged(this.SelectedEventDisplay);
                }
                else
                {
                    this.ToolROIDisplayEnabled = false;
                }
                OnPropertyChanged("ArchiveImageDisplayEnabled");
            }
        }

        /// <summary>
        /// The backing field is updated before the reload, so the nested pass through the selection
        /// update sees the new value and does not recurse again.
        /// </summary>
        public bool ToolRoiIsActive
        {
            get { return mToolRoiIsActive; }
            set
            {
                if (mToolRoiIsActive != value)
                {
                    mToolRoiIsActive = value;
                    if (value)
                    {
                        OnSelectedEventDisplayChanged(this.SelectedEventDisplay);
                    }
                    OnPropertyChanged("ToolRoiIsActive");
                }
            }
        }

        /// <summary>
        /// Turning ROI display on reloads the selection so the overlay can be shown; turning it off
        /// deactivates the overlay.
        /// </summary>
        public bool ToolROIDisplayEnabled
        {
            get { return mToolROIDisplayEnabled; }
            set
            {
                mToolROIDisplayEnabled = value;
                if (value)
                {
                    OnSelectedEventDisplayChanged(this.SelectedEventDisplay);
                }
                else
                {
                    this.ToolRoiIsActive = false;
                }
                OnPropertyChanged("ToolROIDisplayEnabled");
            }
        }

        public string OpenImageErrorMessage
        {
            get { return mOpenImageErrorMessage; }
            set
            {
                mOpenImageErrorMessage = value;
                OnPropertyChanged("OpenImageErrorMessage");
            }
        }

        public string CloseImageErrorMessage
        {
            get { return mCloseImageErrorMessage; }
            set
            {
                mCloseImageErrorMessage = value;
                OnPropertyChanged("CloseImageErrorMessage");
            }
        }

        public ImageSource OpenImageSource
        {
            get { return mOpenImageSource; }
            set
            {
                mOpenImageSource = value;
                OnPropertyChanged("OpenImageSource");
            }
        }

        public ImageSource CloseImageSource
        {
            get { return mCloseImageSource; }
            set
            {
                mCloseImageSource = value;
                OnPropertyChanged("CloseImageSource");
            }
        }

        public System.Drawing.Rectangle ToolROI
        {
            get { return mToolROI; }
            set
            {
                mToolROI = value;
                OnPropertyChanged("ToolROI");
            }
        }

        public WcfDbEventStreamRequest CurrentFilterMode
        {
            get { return mCurrentFilterMode; }
            set
            {
                mCurrentFilterMode = value;
                OnPropertyChanged("CurrentFilterMode");
            }
        }

        /// <summary>
        /// ChangeFilterMode tests and sets this under mUpdateLock to claim the single download
        /// slot. OnEventUpdate, ThrottledDequeue and the export all check it before touching rows.
        /// </summary>
        public bool BusyDownloading
        {
            get

            {
                return mBusyDownloading;
            }
            set
            {
                mBusyDownloading = value;
                OnPropertyChanged("BusyDownloading");
            }
        }

        public ICommand EditHistoryFilterCommand { get; }
        public ICommand ExportDataCommand { get; }
        public ICommand ExportOpenImageCommand { get; }
        public ICommand ExportCloseImageCommand { get; }
        public ICommand ExportEventImageCommand { get; }
        public ICommand TestColumnChangeCommand { get; }
        public ICommand ClearForensicsModeCommand { get; }

        private bool mIsAltFilterMode;
        /// <summary>
        /// Reflects whether the last applied request was a forensics one, and enables the command
        /// that clears forensics mode.
        /// </summary>
        public bool IsAltFilterMode
        {
            get { return mIsAltFilterMode; }
            set
            {
                mIsAltFilterMode = value;
                OnPropertyChanged("IsAltFilterMode");
            }
        }

        /// <summary>
        /// Leaves forensics mode by keeping the current date range and switching the target back to
        /// the current location.
        /// </summary>
        private async void ClearForensicsModeCommandExecute()
        {
            await ChangeFilterMode(new WcfDbEventStreamRequest(
                mCurrentFilterMode.StartTime,
                mCurrentFilterMode.EndTime,
                mInfo.CurrentLocation.Id,
                mInfo.SelectedLanguage,
                GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName));
        }

        /// <summary>
        /// In forensics mode, the editor opens with a clone of the current forensics request as the
        /// primary choice and a normal request as the alternative. In normal mode, the normal
        /// request is primary and the alternative is null.
        /// </summary>
        private void EditHistoryFilterCommandExecute()
        {
            WcfDbEventStreamRequest newNormalMode = new WcfDbEventStreamRequest(
                mCurrentFilterMode.StartTime,
                mCurrentFilterMode.EndTime,
                mInfo.CurrentLocation.Id,
                mInfo.SelectedLanguage,
                GUIStrings.Normal + ": " + mInfo.CurrentLocation.DisplayName);
            WcfDbEventStreamRequest newAltMode = mIsAltFilterMode ? mCurrentFilterMode.Clone() : null;
            AskUserToSelectFilterMode(mIsAltFilterMode ? newAltMode : newNormalMode, mIsAltFilterMode ? newNormalMode : newAltMode);
        }

        /// <summary>
        /// The editor calls back with the chosen request, or with null, which
        /// OnUserSelectedHistoryFilter logs and then ignores.
        /// </summary>
        private void AskUserToSelectFilterMode(WcfDbEventStreamRequest primaryMode, WcfDbEventStreamRequest secondaryMode)
        {
            new HistoryFilterEditorVM(mInfo, primaryMode, secondaryMode, OnUserSelectedHistoryFilter).Launch();
        }

        private async void OnUserSelectedHistoryFilter(WcfDbEventStreamRequest newMode)
        {
            if (newMode == null)
            {
                Log.Write("Null response");
                return;
            }
            Log.Write("User input: " + newMode.LogInfo());
            await ChangeFilterMode(newMode);
        }

        /// <summary>
        /// Applies a new request end to end. It validates the request, claims the download slot,
        /// stores the request, derives the UTC request, replaces HistoryItems with the synced rows,
        /// then releases the slot and flushes any live events that were queued in the meantime. An
        /// invalid request is reported and leaves the current view unchanged.
        /// </summary>
        private async Task ChangeFilterMode(WcfDbEventStreamRequest newMode)
        {
            List<string> modeIssues = newMode.Validate();
            if (modeIssues.Count > 0)
            {
                string displayString = string.Join(Environment.NewLine, modeIssues);
                Log.Write(Log.Type.WARNING, "Validation error: " + displayString);
                new MessageOverlayVM(displayString, mInfo).Launch();
                return;
            }
            // Concurrent callers poll every 500 ms until they can set BusyDownloading themselves,
            // so only one download runs at a time and later requests wait their turn.
            while (true)
            {
                lock (mUpdateLock)
                {
                    if (!BusyDownloading)
                    {
                        BusyDownloading = true;
                        break;
                    }
                }
                await Task.Delay(500);
            }
            mStopWatch.Restart();
            if (!newMode.IsForensicsMode)
            {
                mNormalFilterMode = newMode;
            }
            CurrentFilterMode = newMode;
            // The end is moved one day forward before the UTC conversion. An end of day D at local
            // midnight becomes day D plus one at local midnight, so all of day D is requested.
            mEffectiveFilterMode = newMode.Clone();
            mEffectiveFilterMode.StartTime = newMode.StartTime.ToUniversalTime();
            mEffectiveFilterMode.EndTime = newMode.EndTime.AddDays(1).ToUniversalTime();

            // The rows are cleared before the service check, so a missing stream interface leaves
            // the grid empty along with the error overlay.
            HistoryItems.Clear();
            if (mInfo.StreamInterface == null)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ServiceWrapperServiceInterfaceConnectionException, ConditionLocations.History_ChangeFilterMode), mInfo, null, GUIStrings.ServiceConnectionRequired).Launch();
            }
            else
            {
                try
                {
                    // The sync runs on the thread pool. Its exceptions are logged and shown as
                    // overlays, and execution then continues to release BusyDownloading.
                    List<EventDisplay> eventsList = await Task.Run(() => new GuiShared.ServiceInterface.DbSyncer(mInfo).SyncDisplayEventLogs(mEffectiveFilterMode));
                    // This must happen before the rows are added, so that the later flush skips
                    // live events this download already contains.
                    RemoveRedundantEventLogs(eventsList);
                    HistoryItems.AddRange(eventsList);
                }
                catch (ToolControlException tcEx)
                {
                    Log.Write(tcEx);
                    new MessageOverlayVM(ExceptionHelper.DisplayStringForToolControlException(tcEx),mInfo).Launch();
                }
                catch (Exception e)
                {
                    ConditionInfo condition = new ConditionInfo(ConditionCodes.InternalException, ConditionLocations.History_ChangeFilterMode, e.Message);
                    Log.Write(Log.Type.ERROR, $"{condition.DevInfo()}: {e}");
                    new MessageOverlayVM(ExceptionHelper.DisplayStringForConditionInfo(condition), mInfo).Launch();
                }
            }

            FilterChanged();
            BusyDownloading = false;
            IsAltFilterMode = newMode.IsForensicsMode;
            BaseThreadHelper.RefreshOnUIThread(HistoryItemsView, true);
            Log.Write($"Refresh history filter took {mStopWatch.ElapsedMilliseconds} msecs");
            // A null argument skips enqueuing and only requests a throttled flush of events that
            // arrived while the download was in progress.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => this.OnEventUpdate(null));
        }

        /// <summary>
        /// Keeps only queued events whose ID is above the largest downloaded ID. If the downloaded
        /// maximum is 120 and the queue holds 118, 121 and 125, then 121 and 125 remain. When
        /// either list is empty, nothing changes.
        /// </summary>
        private void RemoveRedundantEventLogs(List<EventDisplay> downloadedEvents)
        {
            lock (mUpdateLock)
            {
                if (mEventQueue.Count == 0 || downloadedEvents.Count == 0)
                {
                    return;
                }
                int downloadedEventsMaxId = downloadedEvents.Select(evt => evt.ID).Max();
                IEnumerable<WcfEventLog> filteredEventQueue = mEventQueue.ToList().Where(evt => evt.ID > downloadedEventsMaxId);
                mEventQueue = new Queue<WcfEventLog>(filteredEventQueue);
            }
        }


        /// <summary>
        /// Holds live events that are waiting for conversion. RemoveRedundantEventLogs replaces the
        /// whole queue, so it is read and written only under mUpdateLock.
        /// </summary>
        private Queue<WcfEventLog> mEventQueue = new Queue<WcfEventLog>();
        /// <summary>
        /// Guards the event queue, the BusyDownloading test-and-set, the addition of live rows, and
        /// the row copy taken by the export.
        /// </summary>
        private readonly object mUpdateLock = new object();
        /// <summary>
        /// Created on the first flush request and reused afterwards, so repeated event bursts share
        /// one throttled ThrottledDequeue.
        /// </summary>
        private Throttler mRefreshThrottler;

        /// <summary>
        /// Non-null batches are always queued. Their flush is deferred while a download runs or
        /// before any request has been applied, and ChangeFilterMode's closing null call requests
        /// it instead.
        /// </summary>
        private void OnEventUpdate(WcfEventLog[] events)
        {
            lock (mUpdateLock)
            {
                if (events != null)
                {
                    foreach (WcfEventLog e in events)
                    {
                        mEventQueue.Enqueue(e);
                    }
                    if (BusyDownloading || mEffectiveFilterMode == null)
                    {
                        return;
                    }
                }
                if (mRefreshThrottler == null)
                {
                    mRefreshThrottler = new Throttler(ThrottledDequeue, 5000);
                }
                mRefreshThrottler.RequestAction(false);
            }
        }

        /// <summary>
        /// Returns with the queue intact if a download has started since the flush was requested.
        /// Otherwise it converts each queued event against the UTC request, drops conversions that
        /// return null, and adds the rest in one range, all while holding the lock.
        /// </summary>
        private void ThrottledDequeue()
        {
            List<EventDisplay> newEvents = new List<EventDisplay>();
            lock (mUpdateLock)
            {
                if (BusyDownloading)
                {
                    return;
                }
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    EventLogDb eventLogDb = new EventLogDb(conn);
                    while (mEventQueue.Count > 0)
                    {
                        WcfEventLog e = mEventQueue.Dequeue();
                        EventDisplay converted = eventLogDb.ConvertWcfEventToDisplayEvent(e, mEffectiveFilterMode, mLogActionLocalizer);
                        if (converted != null)
                        {
                            newEvents.Add(converted);
                        }
                    }
                }
                if (newEvents.Count > 0)
                {
                    HistoryItems.AddRange(newEvents);
                }
            }
        }

        /// <summary>
        /// Set by the view. The export pairs each returned width with VisibleColumns by index, so
        /// it must return the widths in column order and no more widths than there are visible
        /// columns.
        /// </summary>
        public Func<List<double>> ColumnWidthsGetter { get; set; }

        /// <summary>
        /// The picker's callback runs inside the error handler factory, so failures in the export,
        /// including its timeout, are handled there.
        /// </summary>
        private void ExportDataCommandExecute()
        {
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Spreadsheet, false, filepath => mInfo.ErrorHandlerFactory(() => ExportDataCommandConfirmedCallback(filepath), ConditionLocations.History_ExportDataCommand_FilePickerCallback), mInfo, FormatHelper.ExportDefaultFilenameGetter(GUIStrings.History)).Launch();
        }

        /// <summary>
        /// Toggles two columns on each run: the destination parent name column and the work order
        /// column are each removed if present and added at the end if absent.
        /// </summary>
        private void TestColumnChangeCommandExecute()
        {
            CustomColumnInfo testColumn = VisibleColumns.FirstOrDefault(c => c.Header =="*Dest Parent Name");
            if (testColumn != null)
            {
                VisibleColumns.Remove(testColumn);
            }
            else
            {
                VisibleColumns.Add(new CustomColumnInfo("*Dest Parent Name", "LocationDestParentName"));
            }

            CustomColumnInfo workOrderColumn = VisibleColumns.FirstOrDefault(c => c.Header == GUIStrings.WorkOrder);
            if (workOrderColumn != null)
            {
                VisibleColumns.Remove(workOrderColumn);
            }
            else
            {
                VisibleColumns.Add(new CustomColumnInfo(GUIStrings.WorkOrder, "WorkOrder"));
            }
        }

        /// <summary>
        /// A null path means no file was chosen. Otherwise the method waits for any download to
        /// finish, copies the rows the view currently shows (column filters included), orders them
        /// newest first, reads each cell by reflection, and writes a spreadsheet whose header lists
        /// the date range, any forensics target and the active column filters.
        /// </summary>
        private void ExportDataCommandConfirmedCallback(string destinationPath)
        {
            if (destinationPath == null)
            {
                return;
            }
            List<(string, double)> dataGridColumnWidths = ColumnWidthsGetter().Select((w, idx) => (VisibleColumns[idx].Header, w)).ToList();
            List<PropertyInfo> dataGridColumnBindingSources = VisibleColumns.Select(vc => typeof(EventDisplay).GetProperty(vc.BindingTarget)).ToList();
            List<EventDisplay> historyItemsCopy = null;

            // Up to 20 attempts with a 500 ms sleep between them, about ten seconds in all, before
            // the TimeoutException below is thrown.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                lock (mUpdateLock)
                {
                    if (BusyDownloading)
                    {
                        Log.Write("Wait until history is done downloading");
                    }
                    else
                    {
                        // The copy is taken on the UI thread while holding mUpdateLock, which
                        // ThrottledDequeue also needs before adding rows.
                        ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => historyItemsCopy = mHistoryItemsCollectionViewSource.View.Cast<EventDisplay>().ToList());
                        break;
                    }
                }
                Thread.Sleep(500);
            }
            if (historyItemsCopy == null)
            {
                throw new TimeoutException("Timed-out waiting for data download");
            }
            List<string[]> data = new List<string[]>();
            foreach (EventDisplay evt in historyItemsCopy.OrderByDescending(item => item.EventTime))
            {
                // Cells follow VisibleColumns order. A null property value gives a null cell
                // rather than an empty string.
                data.Add(dataGridColumnBindingSources.Select(vp => vp.GetValue(evt)?.ToString()).ToArray());
            }
            List<string> filterApplied = new List<string>();
            filterApplied.Add($"{GUIStrings.DateRange}: {mCurrentFilterMode.StartTime:d} - {mCurrentFilterMode.EndTime:d}");
            if (mCurrentFilterMode.IsForensicsMode)
            {
                filterApplied.Add(mCurrentFilterMode.DisplayText);
            }
            filterApplied.AddRange(FilterDisplaysGetter());
            new ExcelExporter(GUIStrings.History, new List<string> {FormatHelper.FilteredByFormattedGetter(mInfo.CurrentLocation, filterApplied), FormatHelper.RunTimeFormattedGetter()}, dataGridColumnWidths, data).Execute(destinationPath);
            new MessageOverlayVM(GUIStrings.ExportComplete, mInfo).Launch();
        }

        /// <summary>
        /// Each image export is enabled only while its pane holds an image.
        /// </summary>
        private bool ExportOpenImageCommandCanExecute()
        {
            return OpenImageSource != null;
        }

        private bool ExportCloseImageCommandCanExecute()
        {
            return CloseImageSource != null;
        }

        private bool ExportEventImageCommandCanExecute()
        {
            return EventImageSource != null;
        }

        /// <summary>
        /// The picker suggests the getter's own file name when the closed image getter has file
        /// info, and passes null otherwise.
        /// </summary>
        private void ExportCloseImageCommandExecute()
        {
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, (string x) => OnExportImagePathSelected(x, true), mInfo, mCloseImageGetter?.FileInfo?.FileName).Launch();
        }

        private void ExportOpenImageCommandExecute()
        {
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, (string x) => OnExportImagePathSelected(x, false), mInfo, mOpenImageGetter?.FileInfo?.FileName).Launch();
        }

        private void ExportEventImageCommandExecute()
        {
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Image, false, OnEventImagePathSelected, mInfo, mActiveEventImageGetter?.FileInfo?.FileName).Launch();
        }

        /// <summary>
        /// isCloseImage chooses which archive getter writes the file. A failed save is logged and
        /// reported with the file-save error overlay, and a null path does nothing.
        /// </summary>
        private void OnExportImagePathSelected(string path, bool isCloseImage)
        {
            Log.Write($"User selected path {path} isCloseImage {isCloseImage}");
            if (path != null)
            {
                try
                {
                    if (isCloseImage)
                    {
                        mCloseImageGetter.SaveToFile(path);
                    }
                    else
                    {
                        mOpenImageGetter.SaveToFile(path);
                    }
                    Log.Write("Successfully saved image");
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
                }
            }
        }

        /// <summary>
        /// Saves through the getter that produced the displayed event image. A failed save is
        /// logged and reported, and a null path does nothing.
        /// </summary>
        private void OnEventImagePathSelected(string path)
        {
            Log.Write("User selected path " + path + " for event image");
            if (path != null)
            {
                try
                {
                    mActiveEventImageGetter.SaveToFile(path);
                    Log.Write("Successfully saved image");
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    new MessageOverlayVM(GUIStrings.FileSaveError, mInfo).Launch();
                }
            }
        }
    }
}
