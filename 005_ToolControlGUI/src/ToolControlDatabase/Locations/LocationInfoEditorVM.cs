/*
 * Backs the information panel of a location editor. It either loads an existing location by id or
 * builds a new unsaved one, then reads the parent (home location), responsible employee, template
 * and device offline status from the database into bindable properties. Edits change the held
 * WcfLocation in place, except the home location, which is kept only in HomeLocation. Each edit
 * goes through SetIsChanged, which raises Changed once per loaded location. A permissions array
 * from the caller sets CanEditInfo, CanChangeHomeLocation and tag editing, and the command
 * CanExecute checks read those flags. A background tool-update subscription reloads the display
 * when the location's device tool is updated, and Dispose ends that subscription.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Acts as a sub-editor in a larger location editor and supplies tag editing callbacks through
    /// ITagEditSupport. Callers must use ChangeSelection or CreateNew before any command can act on
    /// a location.
    /// </summary>
    public class LocationInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable, ILocationChildEditor, ITagEditSupport
    {
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Dirty flag. SetIsChanged sets it, and every assignment to Location resets it to false
        /// without raising Changed.
        /// </summary>
        private bool mIsChanged;

        private bool mIsNew;

        private WcfLocation mLocation;

        private LocationTreeDisplay mHomeLocation;

        private IScreenObject mResponsibleEmployee;

        private IScreenObject mTemplate;

        private WcfDevice mDevice;

        /// <summary>
        /// Date the DeviceOffline status was applied to the device's tool. It is null for
        /// non-device locations, for devices without a tool, and when the tool has no such status.
        /// </summary>
        private DateTime? mDeviceOfflineSince;

        private bool mCanEditInfo;

        private bool mCanChangeHomeLocation;

        /// <summary>
        /// Plain field with no change notification, exposed read-only through CanEditTag.
        /// </summary>
        private bool mCanEditTag;

        public event Action Changed;

        /// <summary>
        /// Raises Changed only on the false-to-true transition, so a run of edits fires it once.
        /// Reloading Location clears the flag, so the next edit fires it again.
        /// </summary>
        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                this.Changed?.Invoke();
            }
        }

        public event Action ConflictingUpdate;

        public LocationInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // The tag editor gets this instance as its tag-support object plus the condition keys
            // for its actions. RefreshDisplay calls its Refresh after every reload.
            LocationTagEditor = new TagEditor(this, info, ConditionLocations.InfoChangeTag, ConditionLocations.InfoClearTag, ConditionLocations.InfoCustomTag, ConditionLocations.InfoAssignSelfNice, ConditionLocations.InfoAssignSelf);
            // Each command pairs a condition key with the private CanExecute/Execute methods
            // further down. Those methods read the permission flags set in
            // SetupPropertiesForNewSelection.
            ChangeResponsibleEmployeeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InfoLocationChangeResponsibleEmployee, HandlerType.Unprotected)
            {
                CanExecuteDelegate = delegate
                {
                    return ChangeResponsibleEmployeeCanExecute();
                }
                ,
                ExecuteDelegate = delegate
                {
                    ChangeResponsibleEmployeeExecute();
                }
            };
            ClearResponsibleEmployeeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InfoLocationClearResponsibleEmployee, HandlerType.Unprotected)
            {
                CanExecuteDelegate = delegate
                {
                    return ClearResponsibleEmployeeCanExecute();
                }
                ,
                ExecuteDelegate = delegate
                {
                    ClearResponsibleEmployeeExecute();
                }
            };
            ChangeHomeLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InfoLocationChangeHomeLocation, HandlerType.Unprotected)
            {
                CanExecuteDelegate = delegate
                {
                    return ChangeHomeLocationCanExecute();
                }
                ,
                ExecuteDelegate = delegate
                {
                    ChangeHomeLocationExecute();
                }
            };
            ChangeTemplateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InfoLocationChangeTemplate, HandlerType.Unprotected)
            {
                CanExecuteDelegate = delegate
                {
                    return ChangeTemplateCanExecute();
                }
                ,
                ExecuteDelegate = delegate
                {
                    ChangeTemplateExecute();
                }
            };
            ClearTemplateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.InfoLocationClearTemplate, HandlerType.Unprotected)
            {
                CanExecuteDelegate = delegate
                {
                    return ClearTemplateCanExecute();
                }
                ,
                ExecuteDelegate = delegate
                {
                    ClearTemplateExecute();
                }
            };
            // The handler runs on a background thread, so the database reload in OnToolUpdateEvent
            // happens off the caller's thread. The subscription stays in place until Dispose
            // removes it.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);
        }

        public void Dispose()
        {
            // Unsubscribes first so no reload can start on a disposed editor. Clearing Location
            // then detaches the property-change handler from the last location.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            Location = null;
        }

        public ICommand ChangeResponsibleEmployeeCommand { get; }

        public ICommand ClearResponsibleEmployeeCommand { get; }

        public ICommand ChangeHomeLocationCommand { get; }

        public ICommand ChangeTemplateCommand { get; }

        public ICommand ClearTemplateCommand { get; }

        public bool IsNew
        {
            get
            {
                return mIsNew;
            }
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged("IsNew");
                }
            }
        }

        /// <summary>
        /// Swaps the change tracking from the old location to the new one, so any property change
        /// on the held WcfLocation marks the editor dirty. Assigning resets mIsChanged without
        /// raising Changed.
        /// </summary>
        public WcfLocation Location
        {
            get
            {
                return mLocation;
            }
            private set
            {
                if (mLocation != null)
                {
                    RemovePropertyChangeHandler(mLocation);
                }
                mLocation = value;
                mIsChanged = false;
                if (mLocation != null)
                {
                    AddPropertyChangeHandler(mLocation, SetIsChanged);
                }
                OnPropertyChanged("Location");
            }
        }

        public LocationTreeDisplay HomeLocation
        {
            get
            {
                return mHomeLocation;
            }
            set
            {
                mHomeLocation = value;
                OnPropertyChanged("HomeLocation");
            }
        }

        public IScreenObject ResponsibleEmployee
        {
            get
            {
                return mResponsibleEmployee;
            }
            set
            {
                mResponsibleEmployee = value;
                OnPropertyChanged("ResponsibleEmployee");
            }
        }

        public IScreenObject Template
        {
            get
            {
                return mTemplate;
            }
            set
            {
                mTemplate = value;
                OnPropertyChanged("Template");
            }
        }

        public WcfDevice Device
        {
            get
            {
                return mDevice;
            }
            set
            {
                mDevice = value;
                OnPropertyChanged("Device");
            }
        }

        /// <summary>
        /// Offline information is shown only in the Picker GUI type.
        /// </summary>
        public bool ShowDisplayOffline
        {
            get
            {
                return mInfo.GuiType == GuiTypes.Picker;
            }
        }

        public DateTime? DeviceOfflineSince
        {
            get
            {
                return mDeviceOfflineSince;
            }
            set
            {
                mDeviceOfflineSince = value;
                OnPropertyChanged("DeviceOfflineSince");
            }
        }

        public bool CanEditInfo
        {
            get
            {
                return mCanEditInfo;
            }
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged("CanEditInfo");
                }
            }
        }

        public bool CanChangeHomeLocation
        {
            get
            {
                return mCanChangeHomeLocation;
            }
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
        /// Permissions are indexed by casting permission enum values to int, so Location must
        /// already be set. Example: a location whose type grants home-location change but that
        /// IsProtectedLocation reports as protected gets CanChangeHomeLocation false. A null
        /// Location or a null array clears all three flags.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            if (Location != null && permissions != null)
            {
                CanEditInfo = permissions[(int)Location.LocationType.GetCanEditInfoPermission()];
                CanChangeHomeLocation = permissions[(int)Location.LocationType.GetChangeHomeLocationExecutePermission()] && !Location.IsProtectedLocation();
                // Written to the field directly, so no notification fires. The tag editor picks it
                // up when RefreshDisplay calls Refresh.
                mCanEditTag = GetCanEditTag(Location.LocationType, permissions);
            }
            else
            {
                CanChangeHomeLocation = false;
                CanEditInfo = false;
                mCanEditTag = false;
            }
        }

        /// <summary>
        /// Static so other editors can share it. Device and sub-location types never allow tag
        /// editing, and a plain Location needs LocationOrgEdit. Any other type throws
        /// NotImplementedException.
        /// </summary>
        public static bool GetCanEditTag(LocationTypes locType, bool[] permissions)
        {
            switch (locType)
            {
                case (LocationTypes.ToolCribSub):
                case (LocationTypes.Tool):
                case (LocationTypes.BarcodeReader):
                case (LocationTypes.Terminal):
                case (LocationTypes.RFIDReader):
                case (LocationTypes.BluetoothKeyboard):
                case (LocationTypes.BluetoothBarcodeReader):
                case (LocationTypes.WagoManager):
                case (LocationTypes.WagoManagerIOPort):
                    return false;

                case (LocationTypes.Location):
                    return permissions[(int)Permissions.LocationOrgEdit];

                default:
                    throw new NotImplementedException(String.Format("Location type {0} not implemented", locType));
            }
        }

        /// <summary>
        /// Reloads every derived display property for the given location. Permission flags are
        /// recomputed only when permissions is passed, so OnToolUpdateEvent, which passes none,
        /// keeps the current flags.
        /// </summary>
        private void RefreshDisplay(WcfLocation location, DbConnection dbConnection, bool[] permissions = null)
        {
            if (permissions != null)
            {
                SetupPropertiesForNewSelection(permissions);
            }
            if (location != null)
            {
                // The home location is the parent found by looking up which location has this one
                // as a child. When no parent is found, HomeLocation is null.
                WcfLocation wclParent = new WcfLocationGetter(dbConnection).GetByChildLocationId(location.Id);
                if (wclParent != null)
                {
                    HomeLocation = new LocationTreeDisplay(wclParent, -1);
                }
                else
                {
                    HomeLocation = null;
                }
                if (location.ContactId.HasValue)
                {
                    ResponsibleEmployee = new EmployeeDb(dbConnection, false).GetById(location.ContactId.Value);
                }
                else
                {
                    ResponsibleEmployee = null;
                }
                if (location.TemplateId.HasValue)
                {
                    Template = new LocationTemplateDb(dbConnection, false).GetTemplateNameDisplay(location.TemplateId.Value);
                }
                else
                {
                    Template = null;
                }
                // For device types, the device is looked up by its inventory location id.
                // DeviceOfflineSince is taken from the first DeviceOffline status of the device's
                // tool, and is null when there is no tool or no such status.
                if (Location.LocationType.IsDevice())
                {
                    Device = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(Location.Id);
                    if (Device?.ToolId != null)
                    {
                        List<WcfToolStatus> statuses = new WcfToolStatusGetter(dbConnection).FilterByToolId(Device.ToolId.Value);
                        DeviceOfflineSince = statuses.FirstOrDefault(s => s.StatusID == (int)ToolStatuses.DeviceOffline)?.DateApplied;
                    }
                    else
                    {
                        DeviceOfflineSince = null;
                    }
                }
                else
                {
                    Device = null;
                    DeviceOfflineSince = null;
                }
            }
            else
            {
                HomeLocation = null;
                ResponsibleEmployee = null;
                Template = null;
                Device = null;
                DeviceOfflineSince = null;
            }
            // Runs last so the tag editor sees the reloaded location and the updated mCanEditTag.
            LocationTagEditor.Refresh();
        }

        /// <summary>
        /// Location is assigned before RefreshDisplay because the permission setup and the device
        /// branch read the Location property. If no row matches id, location is null and every
        /// display property and permission flag is cleared.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                WcfLocation location = new WcfLocationGetter(dbConnection).GetByPrimaryKey(id);
                Location = location;
                RefreshDisplay(location, dbConnection, permissions);
            }
            IsNew = false;
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            throw new Exception("Not supported, manager has manual work around");
        }

        /// <summary>
        /// Builds an unsaved location with Id -1. GetCurrentId, TagIsValid and
        /// ChangeResponsibleEmployeeExecute treat -1 as the not-yet-saved marker. The parent lookup
        /// in RefreshDisplay finds nothing for it, so HomeLocation is then set explicitly from
        /// homeLocationId.
        /// </summary>
        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            WcfLocation location = new WcfLocation(type)
            {
                Id = -1
            };
            Location = location;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                RefreshDisplay(location, dbConnection, permissions);
                // Overwrites the null HomeLocation left by RefreshDisplay with the requested
                // parent, or leaves it null if that id does not exist.
                WcfLocation wclParent = new WcfLocationGetter(dbConnection).GetByPrimaryKey(homeLocationId);
                if (wclParent != null)
                {
                    HomeLocation = new LocationTreeDisplay(wclParent, -1);
                }
                else
                {
                    HomeLocation = null;
                }
            }
            IsNew = true;
        }

        /// <summary>
        /// Runs on a background thread. It reloads only when the current device's tool id is in the
        /// updated list, and a location with no device or no tool ignores every event.
        /// </summary>
        private void OnToolUpdateEvent(List<int> toolIds)
        {
            if (Device?.ToolId != null && toolIds.Contains(Device.ToolId.Value))
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    RefreshDisplay(Location, dbConnection);
                }
            }
        }

        private bool ChangeHomeLocationCanExecute()
        {
            return CanChangeHomeLocation;
        }

        /// <summary>
        /// Picks the picker overlay by location type. ToolCribSub gets its own picker, and for a
        /// new location (locationId -1) it receives the current home location id in place of the
        /// location id plus a true flag. The listed types share the generic tree picker, and any
        /// other type throws NotImplementedException.
        /// </summary>
        public static LocationTreePickerOverlayVM GetNewHomeLocationPickerVM(LocationTypes locationType, int currentHomeLocationId, int locationId, IDisplayManagerInfo info, Permissions requiredPermission, Action<LocationTreeDisplay> selectedCallback)
        {
            switch (locationType)
            {
                case LocationTypes.ToolCribSub:
                    return new ToolCribSubHomeLocationChangePickerOverlayVM(info, requiredPermission, GUIStrings.SelectHomeLocation, currentHomeLocationId, (locationId == -1) ? currentHomeLocationId : locationId, locationId == -1, selectedCallback);

                case LocationTypes.Tool:
                case (LocationTypes.Terminal):
                case (LocationTypes.RFIDReader):
                case (LocationTypes.BarcodeReader):
                case (LocationTypes.BluetoothKeyboard):
                case (LocationTypes.BluetoothBarcodeReader):
                case (LocationTypes.WagoManager):
                case (LocationTypes.WagoManagerIOPort):
                case (LocationTypes.Location):
                    return new LocationTreePickerOverlayVM(info, requiredPermission, GUIStrings.SelectHomeLocation, currentHomeLocationId, locationId, selectedCallback);

                default:
                    throw new NotImplementedException(String.Format("location type {0} not implemented", locationType));
            }
        }

        private void ChangeHomeLocationExecute()
        {
            // Opens the picker with the current home location id as the starting point and the
            // type's change-home-location permission as the required permission.
            GetNewHomeLocationPickerVM(Location.LocationType, HomeLocation.Id, Location.Id, mInfo, Location.LocationType.GetChangeHomeLocationExecutePermission(), OnHomeLocationPicked).Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection != null)
            {
                // Choosing the same parent again leaves the editor clean. The new parent is stored
                // only in HomeLocation, not on Location.
                if (selection.Id != HomeLocation.Id)
                {
                    HomeLocation = selection;
                    SetIsChanged();
                }
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        public TagEditor LocationTagEditor { get; }

        /// <summary>
        /// Does nothing when no location is loaded.
        /// </summary>
        public void SetTag(string newTag)
        {
            if (mLocation != null)
            {
                mLocation.Tag = newTag;
            }
        }

        public string GetTag()
        {
            return mLocation?.Tag;
        }

        /// <summary>
        /// Passes the location id, or -1 when no location is loaded, together with the tag to
        /// WcfLocationValidator.
        /// </summary>
        public bool TagIsValid(string newTag, DbConnection dbConnection, out ValidationError error)
        {
            return WcfLocationValidator.ValidateTag(newTag, Location?.Id ?? -1, dbConnection, out error);
        }

        public bool CanEditTag => mCanEditTag;

        public string TagGeneratePrefix { get; } = "L";
        /// <summary>
        /// Prints only a non-blank tag, and labels it with the location's display name.
        /// </summary>
        public void PrintTag()
        {
            if (!string.IsNullOrWhiteSpace(mLocation?.Tag))
            {
                BarcodeLabelMaker.Print(mInfo, mLocation.Tag, null, mLocation.DisplayName);
            }
        }

        /// <summary>
        /// Returns -1 both when nothing is loaded and for an unsaved new location.
        /// </summary>
        public int GetCurrentId()
        {
            return Location?.Id ?? -1;
        }

        /// <summary>
        /// Clearing is offered only when a contact is set and info editing is allowed. It works on
        /// a local copy of mLocation, so a concurrent swap cannot change the object between the two
        /// checks.
        /// </summary>
        private bool ClearResponsibleEmployeeCanExecute()
        {
            WcfLocation location = mLocation;
            if (location != null && location.ContactId.HasValue)
            {
                return mCanEditInfo;
            }
            return false;
        }

        /// <summary>
        /// Clears both the stored ContactId and the displayed employee, then marks the editor
        /// changed explicitly.
        /// </summary>
        private void ClearResponsibleEmployeeExecute()
        {
            if (Location != null)
            {
                Location.ContactId = null;
            }
            ResponsibleEmployee = null;
            SetIsChanged();
        }

        private bool ChangeResponsibleEmployeeCanExecute()
        {
            return CanEditInfo;
        }

        /// <summary>
        /// Employees are listed for the location itself, or for its home location when Id is -1.
        /// The current ContactId is passed as the preselected value, and the connection is disposed
        /// once the overlay has been launched.
        /// </summary>
        private void ChangeResponsibleEmployeeExecute()
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                int locationId = ((Location.Id != -1) ? Location.Id : HomeLocation.Id);
                List<NameId> items = new EmployeeDb(connection, false).GetEmployeesNameIdWithProfileForLocation(locationId);
                new ListPickerOverlayVM(mInfo, GUIStrings.SelectNewValue + ": " + GUIStrings.ResponsibleEmployee, items, Location.ContactId, OnResponsibleEmployeePicked).Launch();
            }
        }

        /// <summary>
        /// A null selection is only logged and leaves the contact unchanged.
        /// </summary>
        private void OnResponsibleEmployeePicked(IScreenObject selection)
        {
            if (selection != null)
            {
                ResponsibleEmployee = selection;
                Location.ContactId = selection.Id;
                SetIsChanged();
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        /// <summary>
        /// Same rule as clearing the employee: a template must be set and info editing must be
        /// allowed.
        /// </summary>
        private bool ClearTemplateCanExecute()
        {
            WcfLocation location = mLocation;
            if (location != null && location.TemplateId.HasValue)
            {
                return mCanEditInfo;
            }
            return false;
        }

        private void ClearTemplateExecute()
        {
            if (Location != null)
            {
                Location.TemplateId = null;
            }
            Template = null;
            SetIsChanged();
        }

        private bool ChangeTemplateCanExecute()
        {
            return CanEditInfo;
        }

        /// <summary>
        /// Hosts the templates manager screen in an overlay, with the current TemplateId
        /// preselected. OnTemplatePicked receives the choice.
        /// </summary>
        private void ChangeTemplateExecute()
        {
            new ToolControlGUI.AdminClient.ScreenManagerOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.SelectNewValue + ": " + GUIStrings.Template, new ToolControlGUI.Locations.Templates.TemplatesManager(this.mInfo), Location.TemplateId, OnTemplatePicked, mInfo).Launch();
        }

        /// <summary>
        /// Updates both the displayed template and Location.TemplateId. A null selection is only
        /// logged.
        /// </summary>
        private void OnTemplatePicked(IScreenObject selection)
        {
            if (selection != null)
            {
                Template = selection;
                Location.TemplateId = selection.Id;
                SetIsChanged();
            }
            else
            {
                Log.Write("Selection was null");
            }
        }
    }
}
