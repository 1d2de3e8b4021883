/*
 * Backs the panel that shows and edits one selected tool. SelectedToolChanged does most of the
 * work: it loads the employee's permissions, home location path and default tool from the
 * database, moves the view off tabs the new tool cannot use, and hands the selection to the
 * status, ID card, attachments and tag editor helpers before asking for a kit rebuild. Each
 * command's CanExecute reads the Can* flags, which combine the allow switches given to the
 * constructor with per-location permissions. Edits go either into the in-memory ToolDisplay (tag,
 * colour, quantity, home location) or through updaters and service calls. Kit rows come from a
 * throttled action that matches the kit's actual child tools against the master tool's template.
 * Subscriptions made in the constructor are removed in Dispose.
 */
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlGUI.Locations;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.Tools.ToolMaintenances;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using static ToolControlGUI.Printer.BarcodeLabelMaker;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The ITagEditSupport members in the region below let the TagEditor created in the constructor
    /// read, validate, set and print the selected tool's tag through this class.
    /// </summary>
    public class ToolChangeVM : AbstractFilteredDataGridColumns, IDisposable, ITagEditSupport, IToolGridDevice, IFilteredDataGridColumns
    {
        /// <summary>
        /// When true, the kit collection view is never built or refreshed here, and only
        /// StatusChange gets its views created and refreshed.
        /// </summary>
        private readonly bool mStatusEditOnly;
        /// <summary>
        /// A switch set by the caller. It is ANDed with each location permission, so when it is
        /// false, info editing, issued-state override, tolerance, home location, template and kit
        /// edits all stay disabled whatever the employee's rights are.
        /// </summary>
        private readonly bool mAllowToolInfoEdit;
        /// <summary>
        /// Gates only CanEditMaintenance, together with the ToolEditInfo permission.
        /// </summary>
        private readonly bool mAllowToolMaintEdit;
        /// <summary>
        /// Built once in the constructor from an open connection. The same cache is shared with
        /// StatusChange and with every ChildDisplay, and it supplies PrimaryHeader.
        /// </summary>
        private readonly ToolControl.Database.DisplayClasses.ToolDisplayCache mInfoCache;
        /// <summary>
        /// Inventory location of the device this GUI runs on. It stays null when
        /// GetForCurrentDevice returns null, and it is passed to the change updater in
        /// ExecuteChangeUpdater.
        /// </summary>
        private readonly int? mLocalLocationId;

        private bool mSelectedToolIsDevice;
        /// <summary>
        /// Recomputed on every selection from the master tool's issue behavior. The setter notifies
        /// even when the value is unchanged.
        /// </summary>
        public bool SelectedToolIsDevice
        {
            get => mSelectedToolIsDevice;
            set
            {
                mSelectedToolIsDevice = value;
                OnPropertyChanged("SelectedToolIsDevice");
            }
        }

        #region Tab selection

        /// <summary>
        /// This class only ever sets these flags to true, to force a tab into view. The setters
        /// below skip notification when the value does not change.
        /// </summary>
        private bool mInfoTabSelected;
        private bool mStatusTabSelected;
        private bool mPocketTabSelected;
        private bool mIssuedTabSelected;
        private bool mKitTabSelected;
        private bool mMaintenanceTabSelected;
        private bool mAttachmentsTabSelected;

        public bool InfoTabSelected
        {
            get => mInfoTabSelected;
            set
            {
                if (mInfoTabSelected != value)
                {
                    mInfoTabSelected = value;
                    OnPropertyChanged("InfoTabSelected");
                }
            }
        }

        public bool StatusTabSelected
        {
            get => mStatusTabSelected;
            set
            {
                if (mStatusTabSelected != value)
                {
                    mStatusTabSelected = value;
                    OnPropertyChanged("StatusTabSelected");
                }
            }
        }

        public bool PocketTabSelected
        {
            get => mPocketTabSelected;
            set
            {
                if (mPocketTabSelected != value)
                {
                    mPocketTabSelected = value;
                    OnPropertyChanged("PocketTabSelected");
                }
            }
        }

        public bool IssuedTabSelected
        {
            get => mIssuedTabSelected;
            set
            {
                if (mIssuedTabSelected != value)
                {
                    mIssuedTabSelected = value;
                    OnPropertyChanged("IssuedTabSelected");
                }
            }
        }

        public bool KitTabSelected
        {
            get => mKitTabSelected;
            set
            {
                if (mKitTabSelected != value)
                {
                    mKitTabSelected = value;
                    OnPropertyChanged("KitTabSelected");
                }
            }
        }

        public bool MaintenanceTabSelected
        {
            get => mMaintenanceTabSelected;
            set
            {
                if (mMaintenanceTabSelected != value)
                {
                    mMaintenanceTabSelected = value;
                    OnPropertyChanged("MaintenanceTabSelected");
                }
            }
        }

        public bool AttachmentsTabSelected
        {
            get => mAttachmentsTabSelected;
            set
            {
                if (mAttachmentsTabSelected != value)
                {
                    mAttachmentsTabSelected = value;
                    OnPropertyChanged("AttachmentsTabSelected");
                }
            }
        }

        #endregion

        /// <summary>
        /// Passed to CommitToolOverlayVM when a kit is edited. Permissions, issuing and process
        /// completion use mInfo.CurrentEmployee instead.
        /// </summary>
        public WcfEmployee SessionEmployee { get; }
        /// <summary>
        /// Copied once at construction from mInfo.EventInfo, and null when EventInfo is null.
        /// </summary>
        public WcfLocation WorkLocation { get; }
        public WcfLocationGeneric LocationGeneric { get; }
        /// <summary>
        /// Receives every new selection together with its permission array, and shares IdCard with
        /// this class.
        /// </summary>
        public ToolChangeStatusVM StatusChange { get; }

        /// <summary>
        /// Convenience overload that always passes false for allowToolInfoEdit, so only maintenance
        /// editing can be enabled through it. Note that statusEditOnly is third here but fifth in
        /// the main constructor.
        /// </summary>
        public ToolChangeVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly = false, bool allowToolMaintEdit = false,
                            bool initiallySelectStatusTab = false)
            : this(info, sessionEmployee, false, allowToolMaintEdit, statusEditOnly, initiallySelectStatusTab) { }

        /// <summary>
        /// Holds at most one region of interest, the one for the selected tool's pocket, filled by
        /// UpdateLocateToolInfo for the locate image.
        /// </summary>
        public ObservableCollectionRange<WcfRoi> RoiCollection { get; } = new ObservableCollectionRange<WcfRoi>();

        /// <summary>
        /// The order of steps matters. The initial tab is set first, then the cache and local
        /// device id are read, then the helpers and commands are created, the events subscribed,
        /// and the kit view requested. CreateCollectionViews runs before InitKit creates
        /// mKitToolCollection. That is fine because the throttled kit action returns before
        /// touching the collection while SelectedToolDisplay is null, as it is during construction.
        /// </summary>
        public ToolChangeVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee,
                            bool allowToolInfoEdit, bool allowToolMaintEdit, bool statusEditOnly = false, bool initiallySelectStatusTab = false)
            : base(info)
        {
            SessionEmployee = sessionEmployee;
            WorkLocation = mInfo.EventInfo?.WorkLocation;
            LocationGeneric = mInfo.EventInfo?.LocationGeneric;
            mAllowToolInfoEdit = allowToolInfoEdit;
            mAllowToolMaintEdit = allowToolMaintEdit;
            mStatusEditOnly = statusEditOnly;

            // The five condition locations label the tag editor's commands for error reporting.
            ToolTagEditor = new TagEditor(this, info,
                ConditionLocations.CmdEditTextTagFromToolChange,
                ConditionLocations.CmdGenTagFromToolChange,
                ConditionLocations.CmdEditTextTagDupeFromToolChange, ConditionLocations.CmdShowTexTagFromToolChange, ConditionLocations.CmdShowBarTagFromToolChange);

            // Exactly one tab flag starts as true.
            if (initiallySelectStatusTab)
                StatusTabSelected = true;
            else
                InfoTabSelected = true;

            // This connection serves only the constructor's lookups and is disposed at the end of
            // the block. Every other method opens its own short-lived connection.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                mInfoCache = new ToolControl.Database.DisplayClasses.ToolDisplayCache(dbConnection, mInfo.UserDefinedFieldCache);
                mLocalLocationId = new WcfDeviceGetter(dbConnection).GetForCurrentDevice()?.InventoryLocationId;
            }
            IdCard = new ToolIdCardVM(info);
            // IdCard is passed in so status changes and the ID card work on the same card view
            // model.
            StatusChange = new ToolChangeStatusVM(mInfo, mInfoCache, IdCard);
            // Lazy, so AttachmentsVM is only built on its first access, using the selection id and
            // permissions at that moment. Later selections are forwarded to it only once it
            // exists.
            mAttachmentsVM = new Lazy<AttachmentsVM>(() => new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Tool, mSelectedToolDisplay?.Id, mPermissions, true));

            // The command parameter is cast to ToolDisplay, so the binding must pass the issued
            // tool row.
            EditIssuedToolCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdEditIssuedToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanEditInfo && allowToolInfoEdit,
                    ExecuteDelegate = (x) => EditIssuedToolCommandExecute((ToolDisplay)x)
                };

            // Toggles an admin override of the issued state. Enablement is decided by
            // OverrideIssuedStateCommandCanExecute.
            OverrideIssuedStateCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdOverrideIssuedStateCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => OverrideIssuedStateCommandCanExecute(),
                    ExecuteDelegate = (x) => OverrideIssuedStateCommandExecute()
                };

            // Delivers the tool passed as the command parameter through a single-target mass edit.
            DeliverIssuedToolCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdDeliverIssuedToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanEditInfo,
                    ExecuteDelegate = (x) => DeliverIssuedToolCommandExecute((ToolDisplay) x)
                };

            // The command parameter is cast to ToolMaintenanceDisplay.
            EditToolMaintenanceCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdEditToolMaintenanceCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanEditMaintenance,
                    ExecuteDelegate = (x) => EditToolMaintenanceCommandExecute((ToolMaintenanceDisplay)x)
                };

            ChangeHomeLocationCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdChangeHomeLocationForToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanChangeHomeLocation,
                    ExecuteDelegate = (x) => ChangeHomeLocationExecute()
                };

            ChangeColorTagCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdChangeColorTagForToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanEditInfo,
                    ExecuteDelegate = (x) => ChangeColorTagExecute()
                };

            ClearColorTagCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdClearColorTagForToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => ClearColorTagCanExecute(),
                    ExecuteDelegate = (x) => ClearColorTagExecute()
                };

            // Shows or hides the drawer locate image, and is only enabled when the selected tool
            // has pocket info.
            LocateToolCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdLocateToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => LocateToolComandCanExecute(),
                    ExecuteDelegate = (x) => LocateToolCommandExecute()
                };

            ReactivateCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdReactivateToolCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => ReactivateCommandCanExecute(),
                    ExecuteDelegate = (x) => ReactivateCommandExecute()
                };

            SetCustomToleranceCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdSetCustomToleranceCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => SetCustomToleranceCommandCanExecute(),
                    ExecuteDelegate = (x) => SetCustomToleranceCommandExecute()
                };
            CompleteProcessCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CompleteProcessCommandExecute, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanCompleteProcessCommandExecute(),
                    ExecuteDelegate = (x) => CompleteProcessCommandExecute()
                };

            // The command parameter is cast to bool and passed on as the reloading flag, so the
            // binding must supply a bool.
            ChangeQuantityCommand =
                new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CmdChangeToolQuantityCommand, HandlerType.Generic, true)
                {
                    CanExecuteDelegate = (x) => CanEditInfo && SelectedToolDisplay != null,
                    ExecuteDelegate = (x) => ChangeQuantityCommandExecute((bool)x)
                };

            // All three handlers run on a background thread. That is why kit rebuilds go through
            // the throttler and the locate and UI-bound work is marshalled where needed.
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<PocketUpdateEvent>().Subscribe(OnPocketUpdated, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdated, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);

            // Requests the first kit build immediately. With no selection yet, it only sets up the
            // throttler.
            CreateCollectionViews();
            InitKit();
        }

        /// <summary>
        /// IsValueCreated is checked first because reading Value would otherwise build an
        /// AttachmentsVM just to dispose it.
        /// </summary>
        public override void Dispose()
        {
            if (mAttachmentsVM.IsValueCreated)
            {
                mAttachmentsVM.Value.Dispose();
            }

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            mInfo.EventManager.GetEvent<PocketUpdateEvent>().Unsubscribe(OnPocketUpdated);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            // The throttler only exists after the first CreateCollectionViews call, hence the
            // null-conditional.
            mKitViewRefreshThrottler?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// While an issued-state override is pending (mOverridedQuantity has a value), any
        /// issued-tool change in the update is flagged as an admin override before being sent. A
        /// tool must be selected, because its device location is read.
        /// </summary>
        public void ExecuteChangeUpdater(WcfToolChangeUpdate update)
        {
            if (mOverridedQuantity.HasValue && update.IssuedToolChange != null)
            {
                update.IssuedToolChange.IsAdminOverride = true;
            }
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, update,
                SelectedToolDisplay.ToolInfo.DeviceLocationID, mLocalLocationId);
        }

        private ToolDisplay mSelectedToolDisplay;

        /// <summary>
        /// Every assignment notifies and calls UpdateLocateToolInfo, which does nothing unless the
        /// locate image is shown.
        /// </summary>
        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged("SelectedToolDisplay");
                UpdateLocateToolInfo();
            }
        }

        public ToolIdCardVM IdCard { get; }

        private WcfDefaultTool mDefaultTool;

        public WcfDefaultTool DefaultTool
        {
            get => mDefaultTool;
            private set
            {
                mDefaultTool = value;
                OnPropertyChanged("DefaultTool");
            }
        }

        /// <summary>
        /// Builds the home location path starting below rootLocationId, then appends the drawer or
        /// the compartment. For example, a path "Cab1/Shelf2" with Drawer 3 gives "Cab1/Shelf2/" +
        /// DrawerAbbrev + " 3". A drawer wins over a compartment, and with neither only the path is
        /// returned. Returns null when nothing is selected.
        /// </summary>
        private string FormatHomeLocationName(LocationTreeDb locTreeDb, int rootLocationId)
        {
            if (SelectedToolDisplay != null)
            {
                return $"{locTreeDb.GetLocationPath(SelectedToolDisplay.ToolInfo.HomeLocationID, rootLocationId)}" +
                    $"{(SelectedToolDisplay.Drawer != null ? $"/{GUIStrings.DrawerAbbrev} {SelectedToolDisplay.Drawer.Value}" : SelectedToolDisplay.CompartmentInfo != null ? "/" + SelectedToolDisplay.CompartmentInfo : string.Empty)}";
            }
            return null;
        }

        /// <summary>
        /// Also called with the current selection when the employee changes, so permissions and the
        /// default tool are recomputed. Any pending issued-state override is dropped first because
        /// it belonged to the previous tool.
        /// </summary>
        public void SelectedToolChanged(IScreenObject newSelection, WcfDefaultTool defaultTool = null)
        {
            mOverridedQuantity = null;
            OnPropertyChanged("IssuedStateIsOverride");
            SelectedToolDisplay = (ToolDisplay)newSelection;

            // For a null selection the comparison is false, so SelectedToolIsDevice becomes false.
            SelectedToolIsDevice = (SelectedToolDisplay?.MasterTool.IssueBehavior == IssueBehavior.Device);
            if (SelectedToolIsDevice)
            {
                // Device-type tools have no issued or pocket view, so the info tab is forced and
                // the locate image hidden.
                if (IssuedTabSelected
                    || PocketTabSelected
                    || ShowLocateImage)
                {
                    InfoTabSelected = true;
                    ShowLocateImage = false;
                }
            }

            // The pocket tab needs a pocket ID, and the locate image needs pocket info. A null
            // selection fails both checks.
            if (SelectedToolDisplay?.ToolInfo?.PocketID == null && PocketTabSelected)
            {
                InfoTabSelected = true;
            }
            if (SelectedToolDisplay?.PocketInfo == null && ShowLocateImage)
            {
                ShowLocateImage = false;
            }
            // IsKit != true also covers a null selection.
            if (SelectedToolDisplay?.IsKit != true && KitTabSelected)
            {
                InfoTabSelected = true;
            }   

            // Home location text for the ID card. When the current location is the tool's own
            // device, it is the same device-rooted path as HomeLocationName. Otherwise it is
            // rooted at the current location.
            string homeLocationString = string.Empty;
            if (SelectedToolDisplay != null)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    var locTreeDb = new LocationTreeDb(dbConnection);
                    HomeLocationName = FormatHomeLocationName(locTreeDb, SelectedToolDisplay.ToolInfo.DeviceLocationID);
                    if (mInfo.CurrentLocation.Id == SelectedToolDisplay.ToolInfo.DeviceLocationID)
                    {
                        homeLocationString = HomeLocationName;
                    }
                    else
                    {
                        homeLocationString = FormatHomeLocationName(locTreeDb, mInfo.CurrentLocation.Id);
                    }

                    // Permissions are resolved for the tool's home location and indexed by casting
                    // a Permissions value to int.
                    mPermissions = new ProfileDb(dbConnection).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, SelectedToolDisplay.ToolInfo.HomeLocationID);

                    // Each flag is the caller's allow switch ANDed with one permission.
                    // Maintenance reuses the ToolEditInfo permission, and a tool inside a kit
                    // never gets its home location changed here.
                    CanEditInfo = mAllowToolInfoEdit && mPermissions[(int)Permissions.ToolEditInfo];
                    CanOverrideIssuedState = mAllowToolInfoEdit && mPermissions[(int)Permissions.ToolAdminOverrideQuantity];
                    CanEditMaintenance = mAllowToolMaintEdit && mPermissions[(int)Permissions.ToolEditInfo];
                    CanEditTolerance = mAllowToolInfoEdit && mPermissions[(int)Permissions.ToolEditTolerance];
                    CanChangeHomeLocation = mAllowToolInfoEdit && mPermissions[(int)Permissions.ToolEditHomeLocation] && !SelectedToolDisplay.IsInKit;

                    // A default tool supplied by the caller saves the database lookup. Otherwise
                    // it is fetched by the tool's DefaultToolID.
                    DefaultTool = defaultTool ?? new WcfDefaultToolGetter(dbConnection).GetByPrimaryKey(SelectedToolDisplay.ToolInfo.DefaultToolID);
                }
            }
            else
            {
                // With no selection every permission-based flag is cleared, so every command that
                // reads them disables.
                DefaultTool = null;
                HomeLocationName = null;
                mPermissions = null;
                CanEditInfo = false;
                CanOverrideIssuedState = false;
                CanEditMaintenance = false;
                CanEditTolerance = false;
                CanChangeHomeLocation = false;
            }

            // The helpers are updated only after the permissions have been computed.
            // CreateCollectionViews comes last so the kit rebuild sees the new selection.
            StatusChange.ChangeTool(SelectedToolDisplay, mPermissions);
            IdCard.ChangeSelection(SelectedToolDisplay?.MasterTool, homeLocationString);
            if (mAttachmentsVM.IsValueCreated)
            {
                // -1 stands for no selection.
                AttachmentsVM.ChangeSelection(SelectedToolDisplay?.Id ?? -1, mPermissions);
            }
            ToolTagEditor.Refresh();
            CreateCollectionViews();
        }

        /// <summary>
        /// Passes immediate true, so a selection change does not wait for the throttle interval.
        /// </summary>
        private void CreateCollectionViews()
        {
            if (!mStatusEditOnly)
            {
                CreateKitToolsCollectionView(true);
            }

            StatusChange.CreateViews();
        }

        /// <summary>
        /// Re-applies filters and sorts on the existing views without reloading kit rows from the
        /// database.
        /// </summary>
        public void Refresh()
        {
            if (!mStatusEditOnly)
            {
                KitToolsCollectionView?.RefreshOnUIThread(true);
            }

            StatusChange.Refresh();
            ToolTagEditor.Refresh();
        }

        private bool mCanEditInfo;

        /// <summary>
        /// The Can* setters notify only when the value changes, so repeated selections with the
        /// same rights do not trigger extra command re-evaluation.
        /// </summary>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged("CanEditInfo");
                }
            }
        }

        private bool mCanOverrideIssuedState;

        public bool CanOverrideIssuedState
        {
            get { return mCanOverrideIssuedState; }
            set
            {
                if (mCanOverrideIssuedState != value)
                {
                    mCanOverrideIssuedState = value;
                    OnPropertyChanged("CanOverrideIssuedState");
                }
            }
        }

        private bool mCanEditMaintenance;

        public bool CanEditMaintenance
        {
            get => mCanEditMaintenance;
            set
            {
                if (mCanEditMaintenance != value)
                {
                    mCanEditMaintenance = value;
                    OnPropertyChanged("CanEditMaintenance");
                }
            }
        }

        private bool mCanChangeHomeLocation;

        public bool CanChangeHomeLocation
        {
            get => mCanChangeHomeLocation;
            set
            {
                if (mCanChangeHomeLocation != value)
                {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged("CanChangeHomeLocation");
                }
            }
        }

        /// <summary>
        /// Null while nothing is selected, which is why the template and missing-tool checks read
        /// it with ?. Entries are indexed by (int)Permissions.
        /// </summary>
        protected bool[] mPermissions;

        private void OnCurrentEmployeeUpdated(WcfEmployee obj)
        {
            SelectedToolChanged(SelectedToolDisplay);
        }

        /// <summary>
        /// Acts only when the updated pocket is the selected tool's pocket. It reloads that pocket,
        /// then notifies EffectiveTolerance, since the tolerance can come from the pocket.
        /// </summary>
        private void OnPocketUpdated(int pocketId)
        {
            if (SelectedToolDisplay?.ToolInfo?.PocketID == pocketId)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    SelectedToolDisplay.PocketRefresh(new WcfPocketGetter(dbConnection).GetByPrimaryKey(pocketId));
                }
                OnPropertyChanged("EffectiveTolerance");
            }
        }

        /// <summary>
        /// Errors from the kit check are shown through the exception display handler, because this
        /// runs on a background thread.
        /// </summary>
        private void OnToolUpdated(List<int> toolIds)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ExceptionHandler_ToolChangeVM, mInfo, () => ChildToolUpdateCheck(toolIds));
        }

        private string mHomeLocationName;

        public string HomeLocationName
        {
            get => mHomeLocationName;
            private set
            {
                mHomeLocationName = value;
                OnPropertyChanged("HomeLocationName");
            }
        }

        /// <summary>
        /// Set to true when a home location outside the tool's device launches a responsibility
        /// transfer. Nothing here resets it.
        /// </summary>
        public bool ToolResponsibilityTransferRequested;
        public ICommand ChangeHomeLocationCommand { get; }

        private void ChangeHomeLocationExecute()
        {
            new ToolHomeLocationPickerOverlayVM(mInfo, SelectedToolDisplay.ToolInfo.HomeLocationID, OnHomeLocationPicked).Launch();
        }

        /// <summary>
        /// Two outcomes. If the tool's device location is a device and the picked location descends
        /// from it, the home location is changed locally on ToolInfo and saved later with the tool.
        /// Otherwise a responsibility transfer dialog is launched for this one tool, but only when
        /// it has no unsaved edits.
        /// </summary>
        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection != null)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    var locationGetter = new WcfLocationGetter(dbConnection);
                    var root = locationGetter.GetByPrimaryKey(SelectedToolDisplay.ToolInfo.DeviceLocationID);
                    var locTree = new LocationTreeDb(dbConnection);
                    // Id1 is the tool's device location and Id2 the picked location, tested with
                    // IsDescendant.
                    if (root.LocationType.IsDevice() &&
                        locTree.IsDescendant(new WcfIdRelation
                        {
                            Id1 = SelectedToolDisplay.ToolInfo.DeviceLocationID,
                            Id2 = selection.Id
                        }))
                    {
                        SelectedToolDisplay.ToolInfo.HomeLocationID = selection.Id;
                        SelectedToolDisplay.HomeLocation = locationGetter.GetByPrimaryKey(SelectedToolDisplay.ToolInfo.HomeLocationID);
                        HomeLocationName = FormatHomeLocationName(locTree, SelectedToolDisplay.ToolInfo.DeviceLocationID);
                    }
                    else
                    {
                        // The transfer acts on the stored tool, so unsaved edits block it with a
                        // warning instead.
                        if (SelectedToolDisplay.IsChanged)
                        {
                            new MessageOverlayVM(GUIStrings.UnsavedChangesWarning, mInfo).Launch();
                            return;
                        }
                        ToolResponsibilityTransferRequested = true;
                        new ToolResponsibilityTransferVM(mInfo, new List<int> { SelectedToolDisplay.Id },
                            SelectedToolDisplay.ToolInfo.DeviceLocationID, selection.Id, mInfo.CurrentEmployee.Id,
                            mInfo.UserDefinedFieldCache, null, null, true).Launch();
                    }
                }
            }
            else
                Log.Write("Selection was null");
        }

        /// <summary>
        /// Returns false for a null tag or one that fails WcfToolValidator.ValidateTag, logging the
        /// result and showing the validation error in an overlay. Returns true otherwise.
        /// </summary>
        private bool ValidateTagScanResult(string tag)
        {
            if (tag == null)
            {
                Log.Write("Null tag");
                return false;
            }

            Log.Write("Tag scanned: " + tag);
            ValidationError result;
            var valid = false;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                valid = WcfToolValidator.ValidateTag(tag, SelectedToolDisplay.ToolInfo.ID, SelectedToolDisplay.ToolInfo.DeviceLocationID, dbConnection, false, out result);
            }

            if (!valid)
            {
                Log.Write(Log.Type.Error, result.LogInfo());
                var ex = new ToolControlValidationException(ConditionLocations.TagScanValidationToolChange, new List<ValidationError>() { result });
                new ErrorMessageOverlayVM(ex, mInfo).Launch();
                return false;
            }

            Log.Write("Tag scan is valid");
            return true;
        }

        #region ITagEditSupport

        public TagEditor ToolTagEditor { get; }

        /// <summary>
        /// Changes only the in-memory ToolInfo, and does nothing when no tool is selected.
        /// </summary>
        public void SetTag(string newTag)
        {
            var tool = SelectedToolDisplay?.ToolInfo;

            if (tool != null)
                tool.Tag = newTag;
        }

        public string GetTag() => SelectedToolDisplay?.ToolInfo?.Tag;

        /// <summary>
        /// Uses the caller's open connection. A tool must be selected, because its ID and device
        /// location are read.
        /// </summary>
        public bool TagIsValid(string newTag, DbConnection dbConnection, out ValidationError error) =>
            WcfToolValidator.ValidateTag(newTag, SelectedToolDisplay.ToolInfo.ID, SelectedToolDisplay.ToolInfo.DeviceLocationID,
                dbConnection, false, out error);

        public bool CanEditTag => CanEditInfo;

        public string TagGeneratePrefix => "T";

        /// <summary>
        /// Prints only when the tag is not blank. Exactly one tool is passed to HandleUserPrompts,
        /// so the callback expects exactly one label back and throws otherwise. The throw is caught
        /// and shown by the exception display handler.
        /// </summary>
        public void PrintTag()
        {
            if (!string.IsNullOrWhiteSpace(SelectedToolDisplay?.ToolInfo.Tag))
            {
                HandleUserPrompts(mInfo, new List<(WcfTool tool, WcfMasterTool masterTool)> { (SelectedToolDisplay.ToolInfo, SelectedToolDisplay.MasterTool) },
                    new[] { SelectedToolDisplay.UserDefinedFieldTitle01, SelectedToolDisplay.UserDefinedFieldTitle02 }, (fieldType, labelData) =>
                    {
                        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolChangePrintLabel, mInfo, () =>
                        {
                            if (labelData.Count != 1)
                            {
                                throw new Exception("Unexpected number of returned labels");
                            }

                            var (tool, _, adhoc) = labelData[0];
                            Print(mInfo, tool.Tag, fieldType, adhoc);
                        });
                    });
            }
        }

        /// <summary>
        /// Returns -1 when no tool is selected.
        /// </summary>
        public int GetCurrentId()
        {
            return SelectedToolDisplay?.ToolInfo?.ID ?? -1;
        }

        #endregion

        public ICommand ChangeColorTagCommand { get; }

        /// <summary>
        /// The overlay receives -1 as the tool id when nothing is selected.
        /// </summary>
        private void ChangeColorTagExecute()
        {
            new ColorTagEditOverlayVM(mInfo, SelectedToolDisplay?.ToolInfo.ID ?? -1, OnChangeColorTagResult).Launch();
        }

        /// <summary>
        /// A null result is ignored. A value is written to ToolInfo only after it passes
        /// ValidateColorTagResult and while a tool is still selected.
        /// </summary>
        private void OnChangeColorTagResult(int? newTag)
        {
            Log.Write($"User input: {newTag:X}");
            if (newTag.HasValue && ValidateColorTagResult(newTag) && SelectedToolDisplay != null)
            {
                SelectedToolDisplay.ToolInfo.ColorTag = newTag;
            }
        }

        /// <summary>
        /// Same pattern as ValidateTagScanResult, but for the colour tag, with its own condition
        /// location in the error shown.
        /// </summary>
        private bool ValidateColorTagResult(int? colorTag)
        {
            if (colorTag == null)
            {
                Log.Write("Null color tag");
                return false;
            }

            ValidationError result;
            var valid = false;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                valid = WcfToolValidator.ValidateColorTag(colorTag, SelectedToolDisplay.ToolInfo.ID, SelectedToolDisplay.ToolInfo.DeviceLocationID, dbConnection, false, out result);
            }

            if (!valid)
            {
                Log.Write(Log.Type.Error, result.LogInfo());
                var ex = new ToolControlValidationException(ConditionLocations.ColorTagValidationToolChange, new List<ValidationError>() { result });
                new ErrorMessageOverlayVM(ex, mInfo).Launch();
                return false;
            }

            Log.Write("Color Tag is valid");
            return true;
        }

        public ICommand ClearColorTagCommand { get; }

        /// <summary>
        /// Enabled only when a colour tag is set and info editing is allowed.
        /// </summary>
        private bool ClearColorTagCanExecute()
        {
            return SelectedToolDisplay?.ToolInfo?.ColorTag != null && CanEditInfo;
        }

        /// <summary>
        /// Clearing only changes ToolInfo in memory and is saved with the rest of the tool's edits.
        /// </summary>
        private void ClearColorTagExecute()
        {
            if (SelectedToolDisplay.ToolInfo != null)
                SelectedToolDisplay.ToolInfo.ColorTag = null;
        }
        public ICommand OverrideIssuedStateCommand { get; }
        public ICommand EditIssuedToolCommand { get; }
        public ICommand DeliverIssuedToolCommand { get; }

        private void EditIssuedToolCommandExecute(ToolDisplay tool)
        {
            new IssuedToolEditVM(mInfo, tool, true).Launch();
        }

        /// <summary>
        /// Non-null while an issued-state override is pending, holding the adjusted issued quantity
        /// from before the toggle. Cleared by a selection change or by the second toggle.
        /// </summary>
        private decimal? mOverridedQuantity;

        public bool IssuedStateIsOverride => mOverridedQuantity.HasValue;

        /// <summary>
        /// Also requires the home location type to support an admin override of the issued state.
        /// </summary>
        private bool OverrideIssuedStateCommandCanExecute()
        {
            return mAllowToolInfoEdit && CanOverrideIssuedState && SelectedToolDisplay != null
                && SelectedToolDisplay.HomeLocation.LocationType.SupportsToolIssuedStateAdminOverride();
        }

        /// <summary>
        /// Rejects tools that are not durable, AutoDrawer hub tools that are issued but neither in
        /// a compartment nor in a kit, and tools in process. Otherwise it toggles. Issued with
        /// nothing pending: the adjusted quantity is remembered and the tool returned. Issued with
        /// a pending value: a value of 0 cancels the issue, any other value is restored as the
        /// adjusted quantity, and the pending value clears. Not issued: the quantity is remembered,
        /// one is issued to the current employee, and the issued-tool editor opens.
        /// </summary>
        private void OverrideIssuedStateCommandExecute()
        {
            var tool = SelectedToolDisplay;

            if (!tool.MasterTool.IssueBehavior.IsDurable())
            {
                new MessageOverlayVM(string.Format("{0}:\n{1} {2}", GUIStrings.IssuedStateOverrideNotSupported, GUIStrings.IssueBehavior, tool.MasterTool.IssueBehavior), mInfo).Launch();
                return;
            }

            if (tool.HomeLocation.LocationType == LocationTypes.AutoDrawer && tool.CompartmentInfo == null && !tool.IsInKit && tool.IssuedTool != null)
            {
                new MessageOverlayVM(GUIStrings.IssuedStateOverrideNotSupported + ":\n" + GUIStrings.HubToolMustBeInCompartmentOrKit, mInfo).Launch();
                return;
            }

            if (tool.IsInProcess)
            {
                new MessageOverlayVM(GUIStrings.IssuedStateOverrideNotSupported + ":\n" + GUIStrings.InProcess, mInfo).Launch();
                return;
            }

            if (tool.IssuedTool != null)
            {
                if (mOverridedQuantity.HasValue)
                {
                    if (mOverridedQuantity == default(decimal))
                    {
                        tool.IssueCancel();
                    }
                    else
                    {
                        tool.AdjustedIssuedQuantity = mOverridedQuantity.Value;
                    }

                    mOverridedQuantity = null;
                }
                else
                {
                    mOverridedQuantity = tool.AdjustedIssuedQuantity;
                    tool.Return(false);
                }
            }
            else
            {
                mOverridedQuantity = tool.AdjustedIssuedQuantity;
                tool.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, false);
                new IssuedToolEditVM(mInfo, tool, false).Launch();
            }

            OnPropertyChanged("IssuedStateIsOverride");
        }

        /// <summary>
        /// Builds a Deliver hot-link mass edit with a single target (the tool and its home
        /// location), then launches and executes it.
        /// </summary>
        private void DeliverIssuedToolCommandExecute(ToolDisplay tool)
        {
            var massToolEdit = MassToolEditFactory.GetHotLinkMassToolEditUpdater(new HotLinkEditInfo(
                HotLinkMenuGroupTypes.Deliver, tool.Id, new List<MassEditTarget>() { new MassEditTarget(tool.Id, tool.HomeLocation.Id) }), mInfo);
            massToolEdit.Launch();
            massToolEdit.Execute();
        }

        public ICommand ChangeQuantityCommand { get; }

        /// <summary>
        /// Public so it can be called outside the command. The reloading flag is passed straight to
        /// the quantity overlay.
        /// </summary>
        public void ChangeQuantityCommandExecute(bool reloading)
        {
            new ToolQuantityUpdateOverlayVM(mInfo, SelectedToolDisplay, OnChangeQuantityResult, reloading).Launch();
        }

        /// <summary>
        /// An equal value is skipped, so ToolInfo.Quantity is only assigned when it actually
        /// changes.
        /// </summary>
        private void OnChangeQuantityResult(decimal newQuantity)
        {
            Log.Write($"User input: {newQuantity}");
            if (SelectedToolDisplay != null && newQuantity != SelectedToolDisplay.ToolInfo.Quantity)
            {
                SelectedToolDisplay.ToolInfo.Quantity = newQuantity;
            }
        }

        public ICommand LocateToolCommand { get; }

        /// <summary>
        /// Does work only while the locate image is shown. It runs synchronously from the
        /// SelectedToolDisplay setter and on a background task from ShowLocateImage. The ROI is
        /// read from the local database only when the tool's device is this device; otherwise it is
        /// requested from the service when one is available. Any exception is logged and swallowed,
        /// leaving DrawerImageSource as it was if the failure comes before it is set.
        /// </summary>
        private void UpdateLocateToolInfo()
        {
            if (ShowLocateImage)
            {
                try
                {
                    if (RoiCollection.Count > 0)
                    {
                        RoiCollection.Clear();
                    }
                    if (mSelectedToolDisplay.PocketInfo != null)
                    {
                        int pocketId = mSelectedToolDisplay.PocketInfo.ID;
                        int roiId;

                        WcfRoi roi = null;
                        string deviceSn;
                        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            dbConnection.Open();

                            var devGet = new WcfDeviceGetter(dbConnection);
                            // The serial number of the tool's device identifies which trained
                            // drawer image to load.
                            deviceSn = devGet.GetByInventoryLocationId(mSelectedToolDisplay.ToolInfo.DeviceLocationID).SerialNumber;
                            var localDeviceInfo = devGet.GetForCurrentDevice();

                            var pocket = new WcfPocketGetter(dbConnection).GetByPrimaryKey(pocketId);
                            roiId = pocket.ROIID;
                            if (localDeviceInfo?.InventoryLocationId == mSelectedToolDisplay.ToolInfo.DeviceLocationID)
                            {
                                roi = new WcfRoiGetter(dbConnection).GetByPrimaryKey(roiId);
                            }
                        }

                        if (roi == null && mInfo.ServiceInterface != null)
                        {
                            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.ToolChangeLocateToolTryGetRoi, () =>
                            {
                               roi = mInfo.ServiceInterface.GetRoiInfo(roiId);
                            }, false, true);
                        }

                        if (roi != null)
                        {
                            RoiCollection.Add(roi);
                        }

                        // The image comes from the pocket's drawer on the tool's device.
                        DrawerImageSource = new TrainedDrawerImageGetter(mSelectedToolDisplay.PocketInfo.Drawer, deviceSn, mInfo).ImageSource;
                    }
                    else
                    {
                        DrawerImageSource = null;
                    }
                    OnPropertyChanged("DrawerImageSource");
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// The private setter does not notify, so UpdateLocateToolInfo raises the change itself.
        /// </summary>
        public System.Windows.Media.ImageSource DrawerImageSource { get; private set; }

        private bool mShowLocateImage = false;
        /// <summary>
        /// Turning the image on starts a background load. Turning it off leaves the ROI and image
        /// as they are.
        /// </summary>
        public bool ShowLocateImage
        {
            get => mShowLocateImage;
            set
            {
                if (mShowLocateImage != value)
                {
                    mShowLocateImage = value;
                    if (value)
                    {
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => UpdateLocateToolInfo());
                    }

                    OnPropertyChanged("ShowLocateImage");
                }
            }
        }

        private bool LocateToolComandCanExecute()
        {
            return (SelectedToolDisplay?.PocketInfo != null);
        }

        private void LocateToolCommandExecute()
        {
            ShowLocateImage = !ShowLocateImage;
        }

        public ICommand EditToolMaintenanceCommand { get; }

        private void EditToolMaintenanceCommandExecute(ToolMaintenanceDisplay toolMaintenance)
        {
            new ToolMaintenanceOverlayVM(mInfo, toolMaintenance).Launch();
        }

        /// <summary>
        /// Sends a copy of ToolInfo with Deactivated set to false through ExecuteChangeUpdater. The
        /// other parts of the update are null.
        /// </summary>
        public ICommand ReactivateCommand { get; }
        private void ReactivateCommandExecute()
        {
            var changedTool = new WcfTool(SelectedToolDisplay.ToolInfo)
            {
                Deactivated = false,
            };
            ExecuteChangeUpdater(new WcfToolChangeUpdate(SelectedToolDisplay.Id, changedTool, null, null, null));
        }

        /// <summary>
        /// Enabled only for a deactivated tool with no unsaved changes, so the copy sent carries no
        /// pending edits.
        /// </summary>
        private bool ReactivateCommandCanExecute()
        {
            if (CanEditInfo)
            {
                if (SelectedToolDisplay?.ToolInfo.Deactivated == true)
                {
                    return SelectedToolDisplay.IsChanged == false;
                }
            }
            return false;
        }

        /// <summary>
        /// Precedence is the tool's own tolerance, then the detection tolerance of its device, then
        /// an empty string. For example, Tolerance null with a device tolerance of 4 gives "4".
        /// </summary>
        public string EffectiveTolerance => SelectedToolDisplay?.Tolerance != null ?
            SelectedToolDisplay.Tolerance.ToString() : GetSelectedToolDevice()?.DetectionTolerance.ToString() ?? string.Empty;

        /// <summary>
        /// Caches one device keyed by inventory location and refetches only when the selected
        /// tool's device location differs. With no selection it looks up -1.
        /// </summary>
        private WcfDevice GetSelectedToolDevice()
        {
            if (mSelectedToolDeviceCache == null || mSelectedToolDeviceCache.InventoryLocationId != SelectedToolDisplay?.ToolInfo.DeviceLocationID)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    mSelectedToolDeviceCache = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(SelectedToolDisplay?.ToolInfo.DeviceLocationID ?? -1);
                }
            }
            return mSelectedToolDeviceCache;
        }

        private WcfDevice mSelectedToolDeviceCache;

        private bool mCanEditTolerance;

        public bool CanEditTolerance
        {
            get => mCanEditTolerance;
            set
            {
                mCanEditTolerance = value;
                OnPropertyChanged("CanEditTolerance");
            }
        }

        public ICommand SetCustomToleranceCommand { get; }

        /// <summary>
        /// Needs a pocket, because the custom tolerance is stored on the pocket row.
        /// </summary>
        private bool SetCustomToleranceCommandCanExecute()
        {
            return SelectedToolDisplay?.ToolInfo.PocketID != null && CanEditTolerance;
        }

        /// <summary>
        /// The dialog shows the pocket's current tolerance. Its default is the master tool's
        /// default tolerance, or failing that the device's detection tolerance.
        /// </summary>
        private void SetCustomToleranceCommandExecute()
        {
            if (SelectedToolDisplay?.ToolInfo.PocketID is { } pocketId)
            {
                new ToleranceEditVM(GUIStrings.Editing + " " + EnumStrings.ReportHeadersEnum_PocketTolerance + ": " + SelectedToolDisplay.MasterTool.PartNumber
                    , mInfo, SelectedToolDisplay.PocketInfo.Tolerance
                    , SelectedToolDisplay.MasterTool.DefaultTolerance?.ToString() ?? GetSelectedToolDevice()?.DetectionTolerance.ToString() ?? string.Empty
                    , OnCustomToleranceResult).Launch();
            }
        }

        /// <summary>
        /// Only a changed result is saved. A fresh pocket row is read, its tolerance set to the new
        /// value (which may be null), and the pocket updater returned by the factory is run at
        /// once. The whole step is wrapped by ErrorHandlerFactory.Get and invoked immediately.
        /// </summary>
        private void OnCustomToleranceResult(bool isChanged, int? newValue)
        {
            Log.Write($"User input: ischanged {isChanged}, newValue {newValue}");
            if (isChanged)
            {
                mInfo.ErrorHandlerFactory.Get(() =>
                {
                    WcfPocket pocket;
                    int? inventoryLocationId;
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        inventoryLocationId = new WcfDeviceGetter(dbConnection).GetForCurrentDevice()?.InventoryLocationId;
                        var pocketGetter = new WcfPocketGetter(dbConnection);
                        pocket = pocketGetter.GetByPrimaryKey(SelectedToolDisplay.ToolInfo.PocketID.Value);
                    }
                    pocket.Tolerance = newValue;

                    Pockets.PocketChangeUpdaterFactory.GetUpdater(mInfo, pocket, SelectedToolDisplay.ToolInfo.DeviceLocationID, inventoryLocationId)();
                }, ConditionLocations.SetCustomToleranceCommandCommit)();
            }
        }

        public ICommand CompleteProcessCommand { get; }

        private bool CanCompleteProcessCommandExecute()
        {
            return CanEditInfo;
        }

        /// <summary>
        /// Refuses to run with no selection or unsaved edits. After confirmation it asks the
        /// service to complete the selected tool's processes, then shows a success message.
        /// </summary>
        private void CompleteProcessCommandExecute()
        {
            if (SelectedToolDisplay?.IsChanged == true || SelectedToolDisplay == null)
            {
                new MessageOverlayVM(GUIStrings.UnsavedChangesWarning, mInfo).Launch();
                return;
            }

            new DialogOverlayVM(GUIStrings.AreYouSure, mInfo,
                mInfo.ErrorHandlerFactory.Get<bool>((answer) =>
                {
                    if (answer)
                    {
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.CompleteProcessCommandExecute, () =>
                            mInfo.ServiceInterface.CompleteToolProcesses(new List<int> { SelectedToolDisplay.Id }, null, mInfo.GuiType.IsInDevicesTable()));
                        new MessageOverlayVM(GUIStrings.Success, mInfo).Launch();
                    }
                }, ConditionLocations.CompleteProcessCommandExecute)).Launch();
        }

        /// <summary>
        /// The kit view is null until its first build, so there is nothing to refresh before that.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            var view = KitToolsCollectionView;
            if (view == null)
            {
                return;
            }
            view.RefreshOnUIThread(true);
        }

        /// <summary>
        /// The first read builds the lazy AttachmentsVM.
        /// </summary>
        public AttachmentsVM AttachmentsVM => mAttachmentsVM.Value;
        private Lazy<AttachmentsVM> mAttachmentsVM;

        #region Kit

        /// <summary>
        /// The collection is created on the UI thread. Its callback stores a List copy of the items
        /// it is given in mKitToolList, which ShowTemplateMismatch, ChildToolUpdateCheck and
        /// CreateMissingToolsCommandCanExecute read. All kit commands are created here.
        /// </summary>
        private void InitKit()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () => mKitToolCollection = new ObservableCollectionRange<ChildDisplay>(items =>
                {
                    mKitToolList = items.ToList();
                }));
            AddKitToolCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolChange_AddKitToolCmd, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => CanEditInfo,
                ExecuteDelegate = (x) => AddKitToolExecute()
            };

            DeleteKitToolCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolChange_DeleteKitToolCmd, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => CanEditInfo,
                ExecuteDelegate = (x) => DeleteKitToolExecute()
            };

            // Requires no unsaved changes on the selected tool and checks the allow switch, not
            // CanEditInfo.
            EditKitToolCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolChange_EditKitToolCmd, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => mAllowToolInfoEdit && SelectedToolDisplay?.IsChanged == false,
                ExecuteDelegate = (x) => EditKitToolCommandExecute()
            };

            UpdateTemplateCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.UpdateKitTemplateCmd, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => UpdateTemplateCommandCanExecute(),
                ExecuteDelegate = (x) => UpdateTemplateCommandExecute()
            };

            CreateMissingToolsCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolChangeKitCreateMissTools, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => CreateMissingToolsCommandCanExecute(),
                ExecuteDelegate = (x) => CreateMissingToolsCommandExecute()
            };

            ImportToolsCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ImportToolsCmdInVSM, HandlerType.Generic, true)
            {
                CanExecuteDelegate = (x) => ImportToolsCommandCanExecute(),
                ExecuteDelegate = (x) => ImportToolsCommandExecute()
            };

        }
        private ChildDisplay mSelectedKitTool;

        public ChildDisplay SelectedKitTool
        {
            get => mSelectedKitTool;
            set
            {
                mSelectedKitTool = value;
                OnPropertyChanged("SelectedKitTool");
            }
        }
        public ICommand AddKitToolCommand { get; private set; }
        public ICommand DeleteKitToolCommand { get; private set; }
        public ICommand EditKitToolCommand { get; private set; }

        /// <summary>
        /// Replaced with a new view on every rebuild. Existing sort descriptions are carried over
        /// to the new one.
        /// </summary>
        public ICollectionView KitToolsCollectionView { get; private set; }

        private CollectionViewSource mKitToolsCollectionViewSource;
        private ObservableCollectionRange<ChildDisplay> mKitToolCollection;
        private Throttler mKitViewRefreshThrottler;
        /// <summary>
        /// True when the master tool has no template and does not flag template mismatches. In that
        /// case every child row is marked OK.
        /// </summary>
        private bool mTemplateIndifference;

        public string PrimaryHeader => mInfoCache.PrimaryHeaderGetter();
        public bool EmphasizeLocationDisplay => false;

        /// <summary>
        /// The throttler is created once, with 5000 passed as its interval. Selection changes
        /// request it immediately, while tool-update events do not. Durable children count one
        /// template slot each. For example, with a template of 2 of durable part M at location L
        /// and one actual M at L, the actual row is OK with minimum 1, and one NeedsInstance
        /// placeholder is added. A non-durable template entry with minimum 5 and an actual quantity
        /// of 3 gives BelowMinQuantity. A child with no matching entry is an Orphan with minimum 0.
        /// </summary>
        private void CreateKitToolsCollectionView(bool immediate = false)
        {
            if (mKitViewRefreshThrottler == null)
            {
                mKitViewRefreshThrottler = new Throttler(() =>
                {
                    if (SelectedToolDisplay == null)
                    {
                        return;
                    }
                    mKitToolCollection.Clear();
                    mTemplateIndifference = false;
                    // Only KitCount tools have kits. Other tools end with an empty list and no
                    // active conditions.
                    if (SelectedToolDisplay.MasterTool.IssueBehavior != IssueBehavior.KitCount)
                    {
                        ActiveKitChildConditions = new List<ChildConditions>(0);
                        OnPropertyChanged("KitToolsCollectionView");
                        return;
                    }

                    var newList = new List<ChildDisplay>();
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        var toolDisplayGetter = new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache);
                        var masterToolCache = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetPrimaryKeyCache();
                        var locationGenericCache = new LocationGenericDb(dbConnection).GetCache();

                        var kitTools = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(SelectedToolDisplay.Id);
                        var templateTools = new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(SelectedToolDisplay.MasterTool.Id);

                        mTemplateIndifference = (!SelectedToolDisplay.MasterTool.StatusOnTemplateMismatch && templateTools.Count == 0);

                        foreach (var ktt in kitTools)
                        {
                            var tool = toolDisplayGetter.GetByPrimaryKey(ktt.ChildId.Value);
                            var genericLoc = locationGenericCache.Get(ktt.LocationGenericsId);
                            var masterTool = masterToolCache.Get(tool.ToolInfo.MasterToolID);
                            // The matching entry is the first template row for which IsUnique
                            // returns false, given the parent master, the child's master and the
                            // generic location.
                            var kt = templateTools.FirstOrDefault(kt2 => !kt2.IsUnique(SelectedToolDisplay.MasterTool.Id, tool.ToolInfo.MasterToolID, ktt.LocationGenericsId));
                            ChildConditions condition;
                            if (mTemplateIndifference)
                            {
                                condition = ChildConditions.OK;
                            }
                            else if (kt is null)
                            {
                                condition = ChildConditions.Orphan;
                            }
                            else if (!masterTool.IssueBehavior.IsDurable() && tool.ToolInfo.Quantity < kt.MinQuantity)
                            {
                                condition = ChildConditions.BelowMinQuantity;
                            }
                            else
                            {
                                condition = ChildConditions.OK;
                            }

                            decimal minQuantity = 0;
                            if (kt != null)
                            {
                                if (masterTool.IssueBehavior.IsDurable())
                                {
                                    minQuantity = 1;
                                    // Only the in-memory template list is changed. Each durable
                                    // instance uses up one unit, and the entry is dropped when
                                    // none remain, so leftover units become placeholders below.
                                    kt.MinQuantity--;
                                    if (kt.MinQuantity == 0)
                                    {
                                        templateTools.Remove(kt);
                                    }
                                }
                                else
                                {
                                    minQuantity = kt.MinQuantity;
                                    // A non-durable child uses up its whole template entry at
                                    // once.
                                    templateTools.Remove(kt);
                                }
                            }
                            
                            newList.Add(new ChildDisplay(dbConnection, masterTool, tool, genericLoc, minQuantity, kt?.ReloadQuantity, condition, mInfoCache));
                        }

                        // Template entries still left have no actual tool. A durable entry expands
                        // into one placeholder per unit of MinQuantity, each with minimum 1, while
                        // a non-durable entry gives a single placeholder.
                        foreach (var kt in templateTools)
                        {
                            var genericLoc = locationGenericCache.Get(kt.LocationGenericsId);
                            var masterTool = masterToolCache.Get(kt.ChildId);
                            int copyCount = 1;
                            decimal minQuantity = kt.MinQuantity;
                            if (masterTool.IssueBehavior.IsDurable())
                            {
                                copyCount = (int)kt.MinQuantity;
                                minQuantity = 1;
                            }
                            for (int i = 0; i < copyCount; i++)
                            {
                                newList.Add(new ChildDisplay(dbConnection, masterTool, null, genericLoc, minQuantity, kt.ReloadQuantity, ChildConditions.NeedsInstance, mInfoCache));
                            }
                        }
                    }

                    mKitToolCollection.AddRange(newList, false);
                    // The view must be created on the UI thread. Without earlier sorts, it sorts
                    // by part number and then by generic location name.
                    ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                    {
                        var oldSorters = KitToolsCollectionView?.SortDescriptions.ToList();

                        mKitToolsCollectionViewSource = new CollectionViewSource() { Source = mKitToolCollection };

                        KitToolsCollectionView = mKitToolsCollectionViewSource.View;
                        KitToolsCollectionView.Filter = FilterPredicate;
                        OnPropertyChanged("KitToolsCollectionView");
                        if (oldSorters != null)
                        {
                            oldSorters.ForEach(ts => KitToolsCollectionView.SortDescriptions.Add(ts));
                        }
                        else
                        {
                            KitToolsCollectionView.SortDescriptions.Add(new SortDescription(@"MasterTool.PartNumber", ListSortDirection.Ascending));
                            KitToolsCollectionView.SortDescriptions.Add(new SortDescription(@"LocationGeneric.DisplayName", ListSortDirection.Ascending));
                        }
                    });
                    KitToolsCollectionView.RefreshOnUIThread(true);

                    UpdateShowTemplateMismatch();

                    // Distinct non-OK conditions in descending enum order. For example, rows
                    // Orphan, NeedsInstance, Orphan give two entries.
                    ActiveKitChildConditions = mKitToolCollection.Select(kt => kt.Condition).Where(c => c != ChildConditions.OK).Distinct().OrderByDescending(c => c).ToList();
                }, 5000);
            }
            mKitViewRefreshThrottler.RequestAction(immediate);
        }

        private List<ChildConditions> mActiveKitChildConditions;

        public List<ChildConditions> ActiveKitChildConditions
        {
            get => mActiveKitChildConditions;
            set
            {
                mActiveKitChildConditions = value;
                OnPropertyChanged("ActiveKitChildConditions");
            }
        }

        /// <summary>
        /// Skipped while the selected tool has unsaved edits, so a rebuild does not wipe unsaved
        /// kit changes. A rebuild is requested only when one of the updated ids belongs to a
        /// current kit child.
        /// </summary>
        private void ChildToolUpdateCheck(List<int> toolIds)
        {
            if (SelectedToolDisplay == null || SelectedToolDisplay.IsChanged)
            {
                return;
            }
            if (mKitToolList?.Any(kt => kt.ToolInfo != null && toolIds.Contains(kt.ToolInfo.ID)) == true)
            {
                CreateKitToolsCollectionView();
            }
        }

        /// <summary>
        /// A kit row must be selected. The selected tool is cast to ToolParentDisplay for the
        /// selection overlay.
        /// </summary>
        private void AddKitToolExecute()
        {
            if (SelectedKitTool == null)
            {
                return;
            }
            new ChildSelectOverlayVM(mInfo, (ToolParentDisplay)SelectedToolDisplay, SelectedKitTool, mKitToolCollection, OnInstanceSelected).Launch();
        }

        /// <summary>
        /// Assigns the chosen tool to the selected kit row and sets its home path relative to that
        /// tool's device location. It then sets the condition from quantity against minimum, so
        /// quantity 3 with minimum 5 gives BelowMinQuantity. KitChanged then pushes the new child
        /// list to the parent.
        /// </summary>
        private void OnInstanceSelected(ChildDisplay kitTool)
        {
            SelectedKitTool.SetAssignedTool(kitTool.AssignedToolDisplay);

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                SelectedKitTool.HomeLocationPath = new LocationTreeDb(dbConnection).GetLocationPath(kitTool.ToolInfo.HomeLocationID, kitTool.ToolInfo.DeviceLocationID);
            }
            
            if (SelectedKitTool.ToolInfo.Quantity >= SelectedKitTool.MinQuantity)
            {
                SelectedKitTool.Condition = ChildConditions.OK;
            }
            else
            {
                SelectedKitTool.Condition = ChildConditions.BelowMinQuantity;
            }

            OnPropertyChanged("KitToolsCollectionView");
            KitChanged();
        }

        private void DeleteKitToolExecute()
        {
            if (SelectedKitTool == null)
            {
                return;
            }
            new DialogOverlayVM(GUIStrings.AreYouSureRemoveSelectedItem, mInfo, (x) => DeleteIfTrue(x)).Launch();
        }

        /// <summary>
        /// Only acts on rows that hold a tool. An orphan row is removed. If another orphan of the
        /// same part number exists, this row is removed and that orphan becomes OK in its place.
        /// Otherwise the row stays as an empty NeedsInstance slot.
        /// </summary>
        private void DeleteIfTrue(bool answer)
        {
            Log.Write($"Input: answer {answer}");
            if (answer && SelectedKitTool.ToolInfo != null)
            {
                var kitChild = mKitToolCollection.First(x => x.ToolInfo != null && x.ToolInfo.ID == SelectedKitTool.ToolInfo.ID);
                var kitChild2 = mKitToolCollection.FirstOrDefault(x => x.ToolInfo != null && x.MasterTool.PartNumber == SelectedKitTool.MasterTool.PartNumber && x.Condition == ChildConditions.Orphan);
                if (kitChild.Condition == ChildConditions.Orphan)
                {
                    mKitToolCollection.Remove(kitChild);
                }
                else if (kitChild2 is object)
                {
                    mKitToolCollection.Remove(kitChild);
                    kitChild2.Condition = ChildConditions.OK;
                }
                else
                {
                    kitChild.SetAssignedTool(null);
                    kitChild.HomeLocationPath = null;
                    kitChild.Condition = ChildConditions.NeedsInstance;
                }
                KitChanged();
            }
        }

        /// <summary>
        /// Opens the commit overlay for the selected tool's ParentToolID.
        /// </summary>
        private void EditKitToolCommandExecute()
        {
            new CommitToolOverlayVM(mInfo, SessionEmployee,
                SelectedToolDisplay.ToolInfo.ParentToolID, false, false).Launch();
        }

        /// <summary>
        /// The selected tool must be a ToolParentDisplay. Anything else raises an
        /// unexpected-runtime ToolControlException.
        /// </summary>
        private void KitChanged()
        {
            UpdateShowTemplateMismatch();
            var parent = SelectedToolDisplay as ToolParentDisplay;
            if (parent != null)
            {
                var kitTools = GetKitTools();
                parent.KitToolChange(kitTools);
            }
            else
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedRunTime, ConditionLocations.KitChanged));
            }
        }

        /// <summary>
        /// Only rows with an assigned tool become parent-child links. The fourth argument stays
        /// null.
        /// </summary>
        private WcfToolsParentChild[] GetKitTools()
        {
            return mKitToolCollection.Where(x => x.ToolInfo != null)
                .Select(x => new WcfToolsParentChild(SelectedToolDisplay.Id, x.ToolInfo.ID, x.LocationGeneric?.Id, null)).ToArray();
        }

        /// <summary>
        /// Shown only to users who can update the template or create missing tools, and only when
        /// some row has a mismatch condition, or when the template is being ignored while the kit
        /// has children.
        /// </summary>
        public bool ShowTemplateMismatch
        {
            get
            {
                if (UpdateTemplateCommandCanExecute() || CreateMissingToolsCommandCanExecute())
                {
                   if (mKitToolList != null)
                    {
                        return mKitToolList.Any(kt => kt.Condition.IsTemplateMismatch()) || (mTemplateIndifference && mKitToolList.Count != 0);
                    }
                }
                return false;
            }
        }

        private List<ChildDisplay> mKitToolList = new List<ChildDisplay>();

        private void UpdateShowTemplateMismatch()
        {
            OnPropertyChanged("ShowTemplateMismatch");
        }

        /// <summary>
        /// A null selection also blocks, because IsChanged != false is true for null.
        /// </summary>
        private void CheckForChanges(Action callback)
        {
            if (SelectedToolDisplay?.IsChanged != false)
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst, mInfo).Launch();
                return;
            }
            callback?.Invoke();
        }
        public ICommand UpdateTemplateCommand { get; private set; }

        private void UpdateTemplateCommandExecute()
        {
            CheckForChanges(() => new DialogOverlayVM(GUIStrings.MasterTemplate + ": " + GUIStrings.AreYouSureSystemWide, mInfo,
                mInfo.ErrorHandlerFactory.Get<bool>(UpdateTemplateAreYouSureResponse, ConditionLocations.UpdateKitResponse))
                .Launch());
        }

        /// <summary>
        /// Builds a template from rows that hold tools, grouped by child master and generic
        /// location. Three durable rows of part M at L become one entry with minimum 3. When every
        /// row is an orphan (All is also true for an empty collection), StatusOnTemplateMismatch is
        /// switched on so later builds compare against the new template.
        /// </summary>
        private void UpdateTemplateAreYouSureResponse(bool ans)
        {
            if (!ans)
            {
                Log.Write("User cancelled");
            }
            else
            {
                var masterId = SelectedToolDisplay.ToolInfo.MasterToolID;
                var masterUpdate = new WcfMasterToolUpdate(masterId)
                {
                    KitTemplate = mKitToolCollection.Where(kt => kt.ToolInfo != null)
                        .GroupBy(kt => new { ChildMasterId = kt.MasterTool.Id, LocGenId = kt.LocationGeneric?.Id }).Select(kt =>
                        new WcfMasterToolParentChild(masterId, kt.Key.ChildMasterId, kt.Key.LocGenId, DetermineUpdatedTemplateMinQuantity(kt), kt.First().ReloadQuantity)).ToArray()
                };

                if (mKitToolCollection.All(x => x.Condition == ChildConditions.Orphan))
                {
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        var masterTool = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(masterId);
                        if (!masterTool.StatusOnTemplateMismatch)
                        {
                            masterTool.StatusOnTemplateMismatch = true;
                            masterUpdate.MasterTool = masterTool;
                        }
                    }
                }

                // A device location id is sent only when this GUI has a device database.
                new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { masterUpdate }, mInfo.GuiType.HasDeviceDb() ? (int?)mInfo.EventInfo.DeviceLocationId : null,
                    mInfo.UserDefinedFieldCache).Execute(mInfo);
            }
        }

        /// <summary>
        /// For durable children the minimum is the number of rows. For non-durable children only
        /// the first row counts: an orphan gives the larger of 1 and its quantity (0.5 gives 1, 4
        /// gives 4), and any other row keeps its existing minimum.
        /// </summary>
        private decimal DetermineUpdatedTemplateMinQuantity(IEnumerable<ChildDisplay> tools)
        {
            if (tools.First().MasterTool.IssueBehavior.IsDurable())
            {
                return tools.Count();
            }
            var firstKt = tools.First();
            if (firstKt.Condition == ChildConditions.Orphan)
            {
                return Math.Max(1, firstKt.ToolInfo.Quantity);
            }
            return firstKt.MinQuantity;
        }

        /// <summary>
        /// Requires the allow switch and the MasterToolEditTemplate permission. It is false while
        /// no permissions are loaded.
        /// </summary>
        private bool UpdateTemplateCommandCanExecute()
        {
            if (mAllowToolInfoEdit)
            {
                return mPermissions?[(int)Permissions.MasterToolEditTemplate] ?? false;
            }
            return false;
        }

        public ICommand CreateMissingToolsCommand { get; private set; }

        /// <summary>
        /// Enabled only when some kit row has no tool, with the allow switch and the ToolEditInfo
        /// permission.
        /// </summary>
        private bool CreateMissingToolsCommandCanExecute()
        {
            if (mAllowToolInfoEdit)
            {
                if (mPermissions?[(int)Permissions.ToolEditInfo] == true)
                {
                    return mKitToolList?.Any(kt => kt.ToolInfo == null) == true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only with no unsaved edits. Every row is sent, and rows without a tool carry a null
        /// tool id together with their master tool id.
        /// </summary>
        private void CreateMissingToolsCommandExecute()
        {
            CheckForChanges(mInfo.ErrorHandlerFactory.Get(() =>
            {
                this.ExecuteChangeUpdater(new WcfToolChangeUpdate(SelectedToolDisplay.Id, null, null, null, null, null, null,
                    mKitToolCollection.Select(kt => new WcfToolsParentChild(SelectedToolDisplay.Id, kt.ToolInfo?.ID, kt.LocationGeneric?.Id, kt.MasterTool.Id)).ToArray()));
            }, ConditionLocations.ToolChangeKitCreateMissTools));
        }

        #endregion

        public ICommand ImportToolsCommand { get; private set; }
        public string ImportToolsToolTip => $"{GUIStrings.Import}: {GUIStrings.Tools}";

        /// <summary>
        /// Without existing children, the import starts as a replacement with no prompt. Otherwise
        /// the answer decides: true passes null to replace the children, false passes the current
        /// kit links to keep them.
        /// </summary>
        private void ImportToolsCommandExecute()
        {
            if (mKitToolCollection.Any(kt => kt.ToolInfo != null))
            {
                new DialogOverlayVM(GUIStrings.ReplaceChildrenOnImport, mInfo, OnReplaceChildren).Launch();
            }
            else
            {
                OnReplaceChildren(true);
            }

            void OnReplaceChildren(bool answer)
            {
                new ToolImporter(SelectedToolDisplay.ToolInfo.DeviceLocationID, mInfo,
                    SelectedToolDisplay.Id, answer ? null : GetKitTools(),
                    SelectedToolDisplay.ToolInfo.HomeLocationID).StartImportProcessWithPermissionsCheck(mPermissions);
            }
        }

        /// <summary>
        /// The selected tool must have no unsaved changes.
        /// </summary>
        private bool ImportToolsCommandCanExecute()
        {
            return !SelectedToolDisplay.IsChanged;
        }
    }
}
