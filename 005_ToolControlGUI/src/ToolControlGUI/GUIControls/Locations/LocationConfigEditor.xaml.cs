/*
 * Backs a location editor's configuration section: it loads the configuration that applies to a
 * location from the database, exposes each setting as a bindable property, and turns the edits
 * back into a WcfConfig for saving. ChangeSelection or the typed CreateNew opens a connection and
 * hands off to RefreshDisplay. RefreshDisplay works out whether the location has its own
 * configuration or inherits one from an ancestor, then copies it into the fields through
 * RefreshProperties. Each editable setter records the edit through SetChanged, which raises
 * Changed only on the first edit after a load. ValidateProperty checks the numeric text fields,
 * and GetUpdateData returns null, a delete request for an inherited configuration, or a full
 * configuration built from the fields.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;

using ToolControlGUI.AdminClient;
using ToolControlGUI.AdminClientBase;
using ToolControlGUI.Shared;

using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using ToolControlGUI.Locations;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// LocationConfigEditor is an pseudo data control to get and update configuration setup for locations.
    /// </summary>
    public class LocationConfigEditorVM : AbstractDataErrorInfoProvider, IObjectEditorSubUI, IDisposable, ILocationChildEditor
    {
        /// <summary>
        /// Cleared by RefreshDisplay on every load and set by SetChanged on the first edit;
        /// GetUpdateData returns null while it is false.
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// Raised by SetChanged only when IsChanged goes from false to true, so listeners hear once
        /// per load however many fields are edited.
        /// </summary>
        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Supplies the connection string used for each load; every load opens and disposes its own
        /// connection.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Id of the location being edited, or -1 for a location being created; it becomes the
        /// LocationId of the saved configuration and is attached to every validation error.
        /// </summary>
        private int mSelectedLocationId = -1;
        /// <summary>
        /// Configuration owned by the selected location itself; null when the location only
        /// inherits, in which case unticking ConfigIsInherited keeps the inherited values on screen
        /// as the starting point of a new own configuration.
        /// </summary>
        private WcfConfig mInitialConfig;
        /// <summary>
        /// Configuration that would apply if the location's own one were removed; loaded into the
        /// fields when ConfigIsInherited becomes true, and may be null when nothing applies above
        /// the location.
        /// </summary>
        private WcfConfig mInheritedConfig;
        /// <summary>
        /// Written directly by RefreshDisplay so that loading does not count as an edit; the
        /// ConfigIsInherited setter is the path that marks a change.
        /// </summary>
        private bool mConfigIsInherited = false;
        private bool mHasEditPermissions = false;
        private bool mCanRemoveConfig = false;
        private ToolControlSystem.Enums.Languages mDefaultLanguage;
        private ToolControlSystem.Enums.AudioAlertLevel mSelectedAudioAlertLevel;
        /// <summary>
        /// Numeric settings are held as text so the view can bind free input; ValidateProperty
        /// checks that they parse and are in range before GetUpdateData converts them with
        /// Int32.Parse.
        /// </summary>
        private string mInactivityTimeoutText;
        private bool mInactivityTimeoutEnabled;
        /// <summary>
        /// Value restored when the inactivity timeout is re-enabled; it starts at the validator's
        /// minimum, so re-enabling after loading a zero timeout still gives a value that passes the
        /// range check.
        /// </summary>
        private string mPreviousInactivityTimeoutText = WcfConfigValidator.MIN_INACTIVITY_TIMEOUT_SECONDS.ToString();
        private string mDrawerOpenTimeoutText;
        private string mCribSessionTimeoutText;
        /// <summary>
        /// Whole minutes, while the stored configuration holds seconds; the conversion happens in
        /// RefreshProperties and GetUpdateData.
        /// </summary>
        private string mAdminSessionTimeoutText_Minutes;
        private string mPortalSessionTimeoutText;
        private string mArchiveImageQuality;
        private bool mReturnOthersToolPrompt;
        private bool mRequireEmployeeSignature;  // OBSOLETE - Used only for "LocationsToolsSubUI" & "ToolsSubUI" SaveData() and "ToolsSubUI" RefreshData()
        private bool mCompleteDrawerOpenForce;
        private bool mWorkOrderEntryEnabled;
        private bool mArchiveImageOpenSaved;
        private bool mArchiveImageCloseSaved;
        private bool mLogoutAlertWarning;
        private IssuedToolLockOutMode mSelectedIssuedToolLockOut;
        private bool mCompleteCribSessionOnBadgeScan;
        private bool mRequireKitLocationInspection;  // OBSOLETE - Used only for legacy "WcfConfig"
        private bool mSuppressWorkLocationsPrompt;
        /// <summary>
        /// Id of the extra Off entry in RebootDayOptions, outside the 0 to 6 day ids, and the
        /// fallback day id when the stored reboot schedule has no day.
        /// </summary>
        private const int mRebootOffDayId = -1;
        private NameId mRebootDay;
        private TimeSpan mRebootTime;
        private bool mToolCribNoAttendantSessions;
        private bool mLockerHubAllowMultiSelectReturn;
        private ToolScanActionOptions mToolScanActionOptions;
        private ToolConfirmOptions mToolConfirmOptions;
        private WorkOrderUiOptions mSelectedWorkOrderUiOption;
        private bool mZoomIdEnabled;
        /// <summary>
        /// Null until ChangeSelection first scans the devices, so the scan runs only once per
        /// instance.
        /// </summary>
        private bool? mShowRotaryTambourOptions;
        private bool mRotaryTambourBeforeSingle;
        private bool mRotaryTambourAfterSingle;

        /// <summary>
        /// LocationConfigEditor Constructor.
        /// </summary>
        /// <param name="info">IdisplayManagerInfo - Information regarding database connection, comm port and voice messages.</param>
        public LocationConfigEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // Builds RebootDayOptions before any load, because RefreshProperties looks up the
            // reboot day in that list.
            RebootDayTimeSetup();
        }

        /// <summary>
        /// Dispose - no special treatment for IDisposable.
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Builds the configuration to save. Returns null when nothing was edited, and throws
        /// ToolControlValidationException with the collected errors when any field is invalid, so
        /// the Int32.Parse calls below only see text that passed ValidateProperty. When the
        /// location inherits, only the location id and Delete set to true are sent, asking for the
        /// own configuration to be removed; otherwise every field is copied.
        /// </summary>
        public WcfConfig GetUpdateData()
        {
            // Switching a value and switching it back still counts as a change, since IsChanged is
            // only cleared by the next load.
            if (IsChanged == false)
            {
                return null;
            }
            if (HasValidationErrors() == true)
            {
                throw new ToolControlValidationException(ConditionLocations.GetUpdateData, GetValidationErrors());
            }
            if (mConfigIsInherited == true)
            {
                return new WcfConfig()
                {
                    LocationId = mSelectedLocationId,
                    Delete = true
                };
            }
            // Settings not edited here are written with fixed values: no local file server, no
            // lock at drawer open timeout and no second badge for verification.
            return new WcfConfig()
            {
                Delete = false,
                LocationId = mSelectedLocationId,
                Language = mDefaultLanguage,
                InactivityTimeoutSeconds = Int32.Parse(mInactivityTimeoutText),
                DrawerOpenTimeoutSeconds = Int32.Parse(mDrawerOpenTimeoutText),
                CribSessionTimeoutSeconds = Int32.Parse(mCribSessionTimeoutText),
                AdminSessionTimeoutSeconds = (Int32.Parse(mAdminSessionTimeoutText_Minutes) * 60),
                PortalSessionTimeoutSeconds = Int32.Parse(mPortalSessionTimeoutText),
                ReturnOthersToolPrompt = mReturnOthersToolPrompt,
                CompleteDrawerOpenForce = mCompleteDrawerOpenForce,
                WorkOrderEntryEnabled = mWorkOrderEntryEnabled,
                ArchiveImageQuality = Int32.Parse(mArchiveImageQuality),
                ArchiveImageOpenSaved = mArchiveImageOpenSaved,
                ArchiveImageCloseSaved = mArchiveImageCloseSaved,
                AudioAlertLevel = SelectedAudioAlertLevel,
                LocalFileServerId = null,
                LockAtDrawerOpenTimeout = false,
                LogOutAlertWarning = ((LogoutAlertWarning == true) ? 1 : 0),
                VerifyRequires2ndBadge = false,
                RequireEmployeeSignature = mRequireEmployeeSignature,     // OBSOLETE - Remove after 9.1.0 upgrade
                IssuedToolLockOut = mSelectedIssuedToolLockOut,
                CompleteCribSessionOnBadgeScan = mCompleteCribSessionOnBadgeScan,
                RequireKitLocationInspection = mRequireKitLocationInspection, // OBSOLETE - Remove after 8.8.3 upgrade
                SuppressWorkLocationsPrompt = mSuppressWorkLocationsPrompt,
                ToolCribNoAttendantSessions = mToolCribNoAttendantSessions,
                LockerHubAllowMultiSelectReturn = mLockerHubAllowMultiSelectReturn,
                ToolScanActions = mToolScanActionOptions,
                ToolConfirms = mToolConfirmOptions,
                RebootDayTimeMinutes = RebootDayTimeMinutes,
                WorkOrderUiOption = mSelectedWorkOrderUiOption,
                ZoomIdEnabled = mZoomIdEnabled,
                TambourImage = TambourImageModesHelpers.GenerateTambourImageMode(mRotaryTambourBeforeSingle, mRotaryTambourAfterSingle),
            };
        }

        /// <summary>
        /// Select a data item to display.
        /// </summary>
        /// <param name="id">DataItem Key</param>
        /// <param name="permissions">Set of permissions of the currently logged-in user</param>
        /// <exception cref="ArgumentException"></exception>
        public void ChangeSelection(int id, bool[] permissions)
        {
            // The connection opened here is passed to RefreshDisplay, so all queries of one load
            // share it, and the using block closes it afterwards.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Tambour options are shown only when at least one device's serial number
                // identifies it as a TC3; the result is kept in mShowRotaryTambourOptions and not
                // recomputed on later selections.
                if (mShowRotaryTambourOptions == null)
                {
                    WcfDeviceGetter deviceGetter = new WcfDeviceGetter(dbConnection);
                    IEnumerable<WcfDevice> devices = deviceGetter.GetAll();
                    // Each serial number is decoded into device info, and only the decoded type is
                    // used.
                    IEnumerable<DeviceInfo> devInfos = devices.Select((d) => SerialNumberValidator.GetDeviceInfoFromSerialNumber(d.SerialNumber));
                    bool hasTC3 = devInfos.Any((devInfo) => devInfo.Type == LocationTypes.TC3);
                    ShowRotaryTambourOptions = hasTC3;
                }
                WcfLocationGetter wcfLocationGetter = new WcfLocationGetter(dbConnection);
                WcfLocation selectedLocation = wcfLocationGetter.GetByPrimaryKey(id);
                // The -1 home location id never takes effect for an existing location, because
                // RefreshDisplay only falls back to it when the location id is -1.
                RefreshDisplay(selectedLocation, dbConnection, permissions, -1);
            }
        }

        /// <summary>
        /// Selects a new DataItem to display in a specified state.
        /// </summary>
        /// <param name="homeLocationId">Location where login is occuring.</param>
        /// <param name="permissions">Set of permissions of the currently logged-in user</param>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // Only the overload taking a location type is supported, since both the permissions
            // and the new WcfLocation depend on the type.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Marks the editor dirty and notifies Changed once; later calls do nothing until
        /// RefreshDisplay clears IsChanged.
        /// </summary>
        private void SetChanged()
        {
            if (IsChanged == false)
            {
                this.IsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Prepares the editor for a location that does not exist yet, whose configuration is
        /// looked up through the home location instead.
        /// </summary>
        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Id -1 marks the location as new; RefreshDisplay then reads the home location's
                // configuration, and GetUpdateData sends -1 as the LocationId.
                WcfLocation selectedLocation = new WcfLocation(type)
                {
                    Id = -1
                };
                RefreshDisplay(selectedLocation, dbConnection, permissions, homeLocationId);
            }
        }

        public bool ConfigIsInherited
        {
            get
            {
                return mConfigIsInherited;
            }
            set
            {
                // Toggling marks a change and reloads the fields from the matching snapshot:
                // inherited values when switching to inherited, the location's own values when
                // switching back. A missing snapshot leaves the current fields in place.
                if (mConfigIsInherited != value)
                {
                    mConfigIsInherited = value;
                    SetChanged();
                    if (value == true)
                    {
                        if (mInheritedConfig != null)
                        {
                            // RefreshProperties writes the fields directly, so only the SetChanged
                            // call above marks this switch as an edit.
                            RefreshProperties(mInheritedConfig);
                        }
                    }
                    else
                    {
                        if (mInitialConfig != null)
                        {
                            RefreshProperties(mInitialConfig);
                        }
                    }
                    OnPropertyChanged(nameof(ConfigIsInherited));
                    // CanEditInfo is derived from this flag, so its binding is refreshed too.
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        /// <summary>
        /// Set by RefreshDisplay to the display name of the location that owns the inherited
        /// configuration, falling back to the selected location's own name; it has no change
        /// notification of its own and relies on the all-properties notification from
        /// RefreshProperties.
        /// </summary>
        public string InheritedFromLocationName { get; set; }

        /// <summary>
        /// Gets if the user can edit information shown (CanRemoveConfig must be true as well).
        /// </summary>
        public bool CanEditInfo
        {
            get
            {
                // Fields of an inherited configuration are read-only, so the user must switch to
                // an own configuration before editing.
                return (mHasEditPermissions == true) && (mConfigIsInherited == false);
            }
        }

        /// <summary>
        /// Gets and Sets whether the user can removes configuration.
        /// </summary>
        public bool CanRemoveConfig
        {
            get
            {
                return mCanRemoveConfig;
            }
            set
            {
                // Notifies on every assignment; SetPermissions assigns it on each load.
                mCanRemoveConfig = value;
                OnPropertyChanged(nameof(CanRemoveConfig));
            }
        }

        /// <summary>
        /// Returns true if the user has permission to edit groups of attributes of the edit control.
        /// </summary>
        /// <param name="locType">Location type for which the permissions are being queried.</param>
        /// <returns></returns>
        public static Permissions GetHasEditPermissions(LocationTypes locType)
        {
            // Maps a location type to the combined permission value that gates editing it: rooms
            // need Facility with Locations, workstation devices and the tool crib need Facility
            // with Devices, cabinets need Facility with Cabinets. Any other type throws, which
            // also makes SetPermissions throw for such a location.
            switch (locType)
            {
                case LocationTypes.Room:
                    {
                        return Permissions.Facility | Permissions.Locations;
                    }
                case LocationTypes.LD8:
                case LocationTypes.Kiosk:
                case LocationTypes.LD8_ASA:
                case LocationTypes.Kiosk_ASA:
                case LocationTypes.LT3:
                case LocationTypes.LT3S:
                case LocationTypes.TC3:
                case LocationTypes.ToolCrib:
                    {
                        return Permissions.Facility | Permissions.Devices;
                    }
                case LocationTypes.Cabinet:
                    {
                        return Permissions.Facility | Permissions.Cabinets;
                    }
                default:
                    {
                        throw new NotImplementedException(String.Format("Location type {0} not implemented", locType));
                    }
            }
        }

        private void SetPermissions(WcfLocation location, bool[] permissions)
        {
            // The combined permission value is cast to int and used as an index into the
            // permissions array, so the array must hold an entry at each such combined value.
            mHasEditPermissions = permissions[(int)GetHasEditPermissions(location.LocationType)];
            // Removal is refused for the root location even when the user has edit permission.
            CanRemoveConfig = (location.Id != EventLog.ROOT_LOCATION_ID) && (mHasEditPermissions == true);
        }

        /// <summary>
        /// Loads everything for one location. The applied configuration is the nearest one found
        /// for the location, or for the home location when creating; if its LocationId differs from
        /// the location's id, the location inherits it. Otherwise the location owns it, and the
        /// parent's applied configuration is fetched as the one that would take over on removal.
        /// </summary>
        private void RefreshDisplay(WcfLocation location, DbConnection dbConnection, bool[] permissions, int homeLocationId)
        {
        // A null location leaves all fields, flags and permissions as they were.
        if (location != null)
            {
                SetPermissions(location, permissions);
                WcfLocationGetter locGetter = new WcfLocationGetter(dbConnection);
                WcfConfigGetter configGetter = new WcfConfigGetter(dbConnection);
                // A new location has no configuration yet, so the lookup uses the home location;
                // e.g. id -1 with home 5 reads the configuration applied to location 5.
                int selectedLocationId = (location.Id == -1) ? homeLocationId : location.Id;
                // Reset before loading because the fields are written directly, not through
                // setters that would mark a change.
                IsChanged = false;
                mSelectedLocationId = location.Id;
                WcfConfig selectedLocConfig = configGetter.GetAppliedConfigForLocationId(selectedLocationId);
                if (selectedLocConfig == null)
                {
                    // An empty configuration is used when nothing applies, so RefreshProperties
                    // still runs and the fields show its defaults.
                    selectedLocConfig = new WcfConfig();
                }

                // For a new location the id is -1, so the configuration is treated as inherited
                // unless its LocationId is also -1.
                mConfigIsInherited = (selectedLocConfig.LocationId != location.Id);

                if (mConfigIsInherited == true)
                {
                    // The owner of the inherited configuration supplies the name shown; a missing
                    // owner leaves the name null.
                    WcfLocation inheritedFrom = locGetter.GetByPrimaryKey(selectedLocConfig.LocationId);
                    this.InheritedFromLocationName = inheritedFrom?.DisplayName;
                    // No own snapshot exists, so switching off inheritance keeps the inherited
                    // values as the starting point of the new configuration.
                    mInitialConfig = null;
                    mInheritedConfig = selectedLocConfig;
                }
                else
                {
                    mInitialConfig = selectedLocConfig;
                    WcfLocation selectedLocationParent = locGetter.GetByChildLocationId(selectedLocConfig.LocationId);
                    // -1 stands for no parent; the configuration applied to that id may be null,
                    // which is handled below.
                    int parentLocationId = selectedLocationParent?.Id ?? -1;
                    // Kept so that ticking ConfigIsInherited can show what the location would fall
                    // back to.
                    mInheritedConfig = configGetter.GetAppliedConfigForLocationId(parentLocationId);

                    if (mInheritedConfig != null)
                    {
                        WcfLocation inheritedFrom = locGetter.GetByPrimaryKey(mInheritedConfig.LocationId);
                        // Falls back to the selected location's name when the owning location
                        // cannot be found.
                        this.InheritedFromLocationName = inheritedFrom?.DisplayName ?? location.DisplayName;
                    }
                    else
                    {
                        this.InheritedFromLocationName = location.DisplayName;
                    }
                }
                RefreshProperties(selectedLocConfig);
                // Errors from the previous selection are dropped once the fields hold loaded
                // values.
                ClearValidationErrors();
            }
        }

        /// <summary>
        /// Copies a configuration into the backing fields without going through the setters, so
        /// loading neither marks a change nor raises Changed; one notification at the end refreshes
        /// all bindings. A null argument changes nothing.
        /// </summary>
        private void RefreshProperties(WcfConfig newSelection)
        {
        if (newSelection != null)
            {
                mDefaultLanguage = newSelection.Language;
                mInactivityTimeoutText = newSelection.InactivityTimeoutSeconds.ToString();
                // A timeout of 0 means disabled, so the checkbox follows the loaded value.
                mInactivityTimeoutEnabled = newSelection.InactivityTimeoutSeconds != 0;
                mDrawerOpenTimeoutText = newSelection.DrawerOpenTimeoutSeconds.ToString();
                mCribSessionTimeoutText = newSelection.CribSessionTimeoutSeconds.ToString();
                // Seconds are shown as whole minutes rounded down; e.g. 905 seconds shows as "15"
                // and is saved back as 900.
                mAdminSessionTimeoutText_Minutes = Math.Floor(newSelection.AdminSessionTimeoutSeconds / (decimal)60).ToString();    // (60 sec / min)
                mPortalSessionTimeoutText = newSelection.PortalSessionTimeoutSeconds.ToString();
                mReturnOthersToolPrompt = newSelection.ReturnOthersToolPrompt;
                mCompleteDrawerOpenForce = newSelection.CompleteDrawerOpenForce;
                mWorkOrderEntryEnabled = newSelection.WorkOrderEntryEnabled;
                mArchiveImageQuality = newSelection.ArchiveImageQuality.ToString();
                mArchiveImageOpenSaved = newSelection.ArchiveImageOpenSaved;
                mArchiveImageCloseSaved = newSelection.ArchiveImageCloseSaved;
                mLogoutAlertWarning = (newSelection.LogOutAlertWarning != 0);
                mSelectedAudioAlertLevel = newSelection.AudioAlertLevel;
                mRequireEmployeeSignature = newSelection.RequireEmployeeSignature;   // OBSOLETE - Remove after 9.1.0 upgrade
                mSelectedIssuedToolLockOut = newSelection.IssuedToolLockOut;
                mCompleteCribSessionOnBadgeScan = newSelection.CompleteCribSessionOnBadgeScan;
                mRequireKitLocationInspection = newSelection.RequireKitLocationInspection; // OBSOLETE - Remove after 8.8.3 upgrade
                mSuppressWorkLocationsPrompt = newSelection.SuppressWorkLocationsPrompt;
                mToolCribNoAttendantSessions = newSelection.ToolCribNoAttendantSessions;
                mLockerHubAllowMultiSelectReturn = newSelection.LockerHubAllowMultiSelectReturn;
                mToolScanActionOptions = newSelection.ToolScanActions;
                mToolConfirmOptions = newSelection.ToolConfirms;
                mSelectedWorkOrderUiOption = newSelection.WorkOrderUiOption;
                mZoomIdEnabled = newSelection.ZoomIdEnabled;

                (int? dayOfWeek, TimeSpan defaultTime) = WcfConfig.RebootMinutesToDayTime(newSelection.RebootDayTimeMinutes);
                // The stored reboot value is split into an optional day and a time; no day selects
                // the Off entry, and First throws if the day matches no entry in RebootDayOptions.
                mRebootDay = RebootDayOptions.First(d => d.Id == dayOfWeek.GetValueOrDefault(mRebootOffDayId)); // OBSOLETE - Continue using this property for 9.1.0 database compatibility, until later release.
                mRebootTime = defaultTime;

                (bool beforeSingleBit, bool afterSingleBit) = newSelection.TambourImage.DeconstructTamboutImageMode();
                // The stored tambour mode is split back into the two checkbox values, the reverse
                // of GenerateTambourImageMode in GetUpdateData.
                mRotaryTambourBeforeSingle = beforeSingleBit;
                mRotaryTambourAfterSingle = afterSingleBit;
                // An empty property name asks every binding to refresh at once, instead of raising
                // one notification per field.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Gets and Sets default language.
        /// </summary>
        public Languages DefaultLanguage
        {
            get
            {
                return mDefaultLanguage;
            }
            set
            {
                // As in every comparing setter here, assigning an equal value is ignored, so a
                // binding that writes back the same value does not mark the editor changed.
                if (mDefaultLanguage != value)
                {
                    mDefaultLanguage = value;
                    SetChanged();
                    OnPropertyChanged(nameof(DefaultLanguage));
                }
            }
        }

        /// <summary>
        /// Gets and Sets device audio alert level for tool control components within the workstation.
        /// </summary>
        public AudioAlertLevel SelectedAudioAlertLevel
        {
            get
            {
                return mSelectedAudioAlertLevel;
            }
            set
            {
                if (mSelectedAudioAlertLevel != value)
                {
                    mSelectedAudioAlertLevel = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SelectedAudioAlertLevel));
                }
            }
        }

        /// <summary>
        /// Gets and Sets inactivity timeout, used to sign out a user of a workstation.
        /// </summary>
        public string InactivityTimeoutText
        {
            get
            {
                return mInactivityTimeoutText;
            }
            set
            {
                // Any text is accepted here; text that is not an integer or is out of range is
                // reported by ValidateProperty.
                if (mInactivityTimeoutText != value)
                {
                    mInactivityTimeoutText = value;
                    SetChanged();
                    OnPropertyChanged(nameof(InactivityTimeoutText));
                }
            }
        }

        /// <summary>
        /// Toggles the timeout between 0 and a remembered value rather than holding a separate
        /// setting; the saved configuration only carries the seconds.
        /// </summary>
        public bool InactivityTimeoutEnabled
        {
            get
            {
                return mInactivityTimeoutEnabled;
            }
            set
            {
                if (mInactivityTimeoutEnabled != value)
                {
                    mInactivityTimeoutEnabled = value;
                    if (value)
                    {
                        // Re-enabling restores the text seen when the timeout was last disabled,
                        // or the validator minimum if it has not been disabled since construction;
                        // e.g. "300", off, then on gives "300" again.
                        InactivityTimeoutText = mPreviousInactivityTimeoutText;
                    }
                    else
                    {
                        // The current text is remembered before being overwritten with "0"; the
                        // InactivityTimeoutText setter also marks the change and notifies its own
                        // binding.
                        mPreviousInactivityTimeoutText = mInactivityTimeoutText;
                        InactivityTimeoutText = 0.ToString();
                    }
                    // Ensures the toggle counts as an edit even when the restored text equals the
                    // current text and the nested setter therefore did nothing.
                    SetChanged();
                    OnPropertyChanged(nameof(InactivityTimeoutEnabled));
                }
            }
        }

        /// <summary>
        /// Gets and Sets drawer open timeout.
        /// </summary>
        public string DrawerOpenTimeoutText
        {
            get
            {
                return mDrawerOpenTimeoutText;
            }
            set
            {
                if (mDrawerOpenTimeoutText != value)
                {
                    mDrawerOpenTimeoutText = value;
                    SetChanged();
                    OnPropertyChanged(nameof(DrawerOpenTimeoutText));
                }
            }
        }

        /// <summary>
        /// Gets and sets the number of seconds before an active tool crib attendant session times out and withdrawn/returned tools are automatically closed. (use 0 for never)
        /// </summary>
        public string CribSessionTimeoutText
        {
            get
            {
                return mCribSessionTimeoutText;
            }
            set
            {
                if (mCribSessionTimeoutText != value)
                {
                    mCribSessionTimeoutText = value;
                    SetChanged();
                    OnPropertyChanged(nameof(CribSessionTimeoutText));
                }
            }
        }

        /// <summary>
        /// Gets and Sets length of an administrator/project manager session.
        /// Note, this is in minutes in the UI but stored in seconds in the database.
        /// </summary>
        public string AdminSessionTimeoutText_Minutes
        {
            get
            {
                return mAdminSessionTimeoutText_Minutes;
            }
            set
            {
                // Holds minutes; GetUpdateData multiplies by 60 when saving.
                if (mAdminSessionTimeoutText_Minutes != value)
                {
                    mAdminSessionTimeoutText_Minutes = value;
                    SetChanged();
                    OnPropertyChanged(nameof(AdminSessionTimeoutText_Minutes));
                }
            }
        }

        /// <summary>
        /// Gets and Sets length of web portal inactivity timeout.
        /// </summary>
        public string PortalSessionTimeoutText
        {
            get
            {
                return mPortalSessionTimeoutText;
            }
            set
            {
                if (mPortalSessionTimeoutText != value)
                {
                    mPortalSessionTimeoutText = value;
                    SetChanged();
                    OnPropertyChanged(nameof(PortalSessionTimeoutText));
                }
            }
        }

        /// <summary>
        /// Gets and Sets archived image quality.
        /// </summary>
        public string ArchiveImageQuality
        {
            get
            {
                return mArchiveImageQuality;
            }
            set
            {
                if (mArchiveImageQuality != value)
                {
                    mArchiveImageQuality = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ArchiveImageQuality));
                }
            }
        }

        /// <summary>
        /// Gets and Sets return other's tool prompt flag.
        /// </summary>
        public bool ReturnOthersToolPrompt
        {
            get
            {
                return mReturnOthersToolPrompt;
            }
            set
            {
                if (mReturnOthersToolPrompt != value)
                {
                    mReturnOthersToolPrompt = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ReturnOthersToolPrompt));
                }
            }
        }

        /// <summary>
        /// Gets and Sets whether or not employees must sign out by signature.
        /// NOTE: OBSOLETE - Used only for Materials kiosk on Lockset workstations. To be removed after 9.1.0 upgrade.
        /// </summary>
        public bool RequireEmployeeSignature
        {
            get
            {
                return mRequireEmployeeSignature;
            }
            set
            {
                if (mRequireEmployeeSignature != value)
                {
                    mRequireEmployeeSignature = value;
                    SetChanged();
                    OnPropertyChanged(nameof(RequireEmployeeSignature));
                }
            }
        }

        /// <summary>
        /// Gets and Sets complete drawer open force.
        /// </summary>
        public bool CompleteDrawerOpenForce
        {
            get
            {
                return mCompleteDrawerOpenForce;
            }
            set
            {
                if (mCompleteDrawerOpenForce != value)
                {
                    mCompleteDrawerOpenForce = value;
                    SetChanged();
                    OnPropertyChanged(nameof(CompleteDrawerOpenForce));
                }
            }
        }

        /// <summary>
        /// Update the status of the ability to cancel leading zeros on work orders.
        /// </summary>
        public bool WorkOrderEntryEnabled
        {
            get
            {
                return mWorkOrderEntryEnabled;
            }
            set
            {
                if (mWorkOrderEntryEnabled != value)
                {
                    mWorkOrderEntryEnabled = value;
                    SetChanged();
                    OnPropertyChanged(nameof(WorkOrderEntryEnabled));
                }
            }
        }

        /// <summary>
        /// Gets and Sets if the archive image should be opened after capturing the drawer image.
        /// </summary>
        public bool ArchiveImageOpenSaved
        {
            get
            {
                return mArchiveImageOpenSaved;
            }
            set
            {
                if (mArchiveImageOpenSaved != value)
                {
                    mArchiveImageOpenSaved = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ArchiveImageOpenSaved));
                }
            }
        }

        /// <summary>
        /// Gets and Sets if the archive image should be opened after capturing the "Done" picture.
        /// </summary>
        public bool ArchiveImageCloseSaved
        {
            get
            {
                return mArchiveImageCloseSaved;
            }
            set
            {
                if (mArchiveImageCloseSaved != value)
                {
                    mArchiveImageCloseSaved = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ArchiveImageCloseSaved));
                }
            }
        }

        /// <summary>
        /// Gets and sets if the UI should warn users if they are being logged out by inactivity.
        /// </summary>
        public bool LogoutAlertWarning
        {
            get
            {
                return mLogoutAlertWarning;
            }
            set
            {
                if (mLogoutAlertWarning != value)
                {
                    mLogoutAlertWarning = value;
                    SetChanged();
                    OnPropertyChanged(nameof(LogoutAlertWarning));
                }
            }
        }

        /// <summary>
        /// Gets and sets the lockout mode for holding an issued tool
        ///     Done - all issued tools must be Waiting in a Tool Crib
        ///     Ignore - do not prevent holding an issued tool
        ///     AllLocations - cannot hold issued tools in any other location
        /// </summary>
        public IssuedToolLockOutMode SelectedIssuedToolLockOut
        {
            get
            {
                return mSelectedIssuedToolLockOut;
            }
            set
            {
                if (mSelectedIssuedToolLockOut != value)
                {
                    mSelectedIssuedToolLockOut = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SelectedIssuedToolLockOut));
                }
            }
        }

        /// <summary>
        /// Gets and sets if the selected location should complete an open crib session when a badge is scanned
        /// </summary>
        public bool CompleteCribSessionOnBadgeScan
        {
            get
            {
                return mCompleteCribSessionOnBadgeScan;
            }
            set
            {
                if (mCompleteCribSessionOnBadgeScan != value)
                {
                    mCompleteCribSessionOnBadgeScan = value;
                    SetChanged();
                    OnPropertyChanged(nameof(CompleteCribSessionOnBadgeScan));
                }
            }
        }

        /// <summary>
        /// Gets and sets if kit bins in this location must be inspected prior to being discarded or checked in
        /// </summary>
        public bool RequireKitLocationInspection   // OBSOLETE - Remove after 8.8.3 upgrade
        {
            get
            {
                return mRequireKitLocationInspection;
            }
            set
            {
                if (mRequireKitLocationInspection != value)
                {
                    mRequireKitLocationInspection = value;
                    SetChanged();
                    OnPropertyChanged(nameof(RequireKitLocationInspection));
                }
            }
        }

        /// <summary>
        /// Gets and sets if the selected location should suppress Work Locations selection prompt after Tool Crib Attendant scans badge
        /// </summary>
        public bool SuppressWorkLocationsPrompt
        {
            get
            {
                return mSuppressWorkLocationsPrompt;
            }
            set
            {
                if (mSuppressWorkLocationsPrompt != value)
                {
                    mSuppressWorkLocationsPrompt = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SuppressWorkLocationsPrompt));
                }
            }
        }

        /// <summary>
        /// Lists the seven days starting at the current culture's first day of the week, each with
        /// its DayOfWeek number as id and its abbreviated name, then appends the Off entry; e.g.
        /// with Monday first the ids run 1, 2, 3, 4, 5, 6, 0, then -1.
        /// </summary>
        private void RebootDayTimeSetup()
        {
            // The modulo wraps past Saturday, so (6 + 1) % 7 gives 0 for Sunday;
            // AbbreviatedDayNames is indexed from Sunday, matching those ids.
            List<NameId> days = Enumerable.Range(0, 7)
                .Select(x => (x + (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek) % 7)
                .Select(d => new NameId(d, CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[d]))
                .ToList();

            days.Add(new NameId(mRebootOffDayId, "(" + GUIStrings.Off + ")"));
            RebootDayOptions = days;
        }

        /// <summary>
        /// Fixed after construction, using the culture in effect when the editor was built.
        /// </summary>
        public List<NameId> RebootDayOptions { get; private set; }

        public NameId RebootDay { // OBSOLETE - Continue using this property for 9.1.0 database compatibility, until later release.
            get { return mRebootDay; }
            // This setter does not compare with the current value, so any assignment marks the
            // editor changed; RebootDayTimeMinutes is notified because it is derived from this
            // value.
            set { mRebootDay = value; OnPropertyChanged(nameof(RebootDay)); OnPropertyChanged(nameof(RebootDayTimeMinutes)); SetChanged(); }
        }

        public TimeSpan RebootTime {
            get { return mRebootTime; }
            set { mRebootTime = value; OnPropertyChanged(nameof(RebootTime)); OnPropertyChanged(nameof(RebootDayTimeMinutes)); SetChanged(); }
        }

        /// <summary>
        /// Recomputed on every read from the selected day's id and the time; GetUpdateData saves
        /// this value.
        /// </summary>
        public int? RebootDayTimeMinutes => WcfConfig.RebootDayTimeToMinutes(RebootDay.Id, RebootTime);

        /// <summary>
        /// Gets and Sets whether new tool crib sessions should be defaulted to no attendant for this location
        /// </summary>
        public bool ToolCribNoAttendantSessions
        {
            get
            {
                return mToolCribNoAttendantSessions;
            }
            set
            {
                if (mToolCribNoAttendantSessions != value)
                {
                    mToolCribNoAttendantSessions = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ToolCribNoAttendantSessions));
                }
            }
        }

        /// <summary>
        /// Gets and Sets whether users can select multiple tools for return at once.
        /// </summary>
        public bool LockerHubAllowMultiSelectReturn
        {
            get
            {
                return mLockerHubAllowMultiSelectReturn;
            }
            set
            {
                if (mLockerHubAllowMultiSelectReturn != value)
                {
                    mLockerHubAllowMultiSelectReturn = value;
                    SetChanged();
                    OnPropertyChanged(nameof(LockerHubAllowMultiSelectReturn));
                }
            }
        }

        /// <summary>
        /// Each flag property sets or clears one bit of a shared mask and leaves the others alone;
        /// e.g. clearing LH_Issue from LH_Return | LH_Issue leaves LH_Return. These setters mark a
        /// change even when the bit already had the requested value.
        /// </summary>
        public bool ToolScanAction_ToolCrib_TransferTool
        {
            get { return mToolScanActionOptions.HasFlag(ToolScanActionOptions.TC_Transfer); }
            set {
                if (value) { mToolScanActionOptions |=  ToolScanActionOptions.TC_Transfer; }
                else       { mToolScanActionOptions &= ~ToolScanActionOptions.TC_Transfer; }
                SetChanged();
                OnPropertyChanged(nameof(ToolScanAction_ToolCrib_TransferTool));
            }
        }

        public bool ToolScanAction_LockerHub_TransferTool
        {
            get { return mToolScanActionOptions.HasFlag(ToolScanActionOptions.LH_Transfer); }
            set
            {
                if (value) { mToolScanActionOptions |=  ToolScanActionOptions.LH_Transfer; }
                else       { mToolScanActionOptions &= ~ToolScanActionOptions.LH_Transfer; }
                SetChanged();
                OnPropertyChanged(nameof(ToolScanAction_LockerHub_TransferTool));
            }
        }

        public bool ToolScanAction_LockerHub_ReturnTool
        {
            get { return mToolScanActionOptions.HasFlag(ToolScanActionOptions.LH_Return); }
            set
            {
                if (value) { mToolScanActionOptions |=  ToolScanActionOptions.LH_Return; }
                else       { mToolScanActionOptions &= ~ToolScanActionOptions.LH_Return; }
                SetChanged();
                OnPropertyChanged(nameof(ToolScanAction_LockerHub_ReturnTool));
            }
        }

        public bool ToolScanAction_LockerHub_IssueTool
        {
            get { return mToolScanActionOptions.HasFlag(ToolScanActionOptions.LH_Issue); }
            set
            {
                if (value) { mToolScanActionOptions |=  ToolScanActionOptions.LH_Issue; }
                else       { mToolScanActionOptions &= ~ToolScanActionOptions.LH_Issue; }
                SetChanged();
                OnPropertyChanged(nameof(ToolScanAction_LockerHub_IssueTool));
            }
        }

        /// <summary>
        /// Tag confirmations use a second mask, ToolConfirmOptions, which is saved separately as
        /// ToolConfirms.
        /// </summary>
        public bool ToolConfirmOptions_LockerHub_ReturnTagScan
        {
            get { return mToolConfirmOptions.HasFlag(ToolConfirmOptions.LH_ReturnTag); }
            set
            {
                if (value) { mToolConfirmOptions |=  ToolConfirmOptions.LH_ReturnTag; }
                else       { mToolConfirmOptions &= ~ToolConfirmOptions.LH_ReturnTag; }

                SetChanged();
                OnPropertyChanged(nameof(ToolConfirmOptions_LockerHub_ReturnTagScan));
            }
        }

        public bool ToolConfirmOptions_LockerHub_IssueTagScan
        {
            get { return mToolConfirmOptions.HasFlag(ToolConfirmOptions.LH_IssueTag); }
            set
            {
                if (value) { mToolConfirmOptions |=  ToolConfirmOptions.LH_IssueTag; }
                else       { mToolConfirmOptions &= ~ToolConfirmOptions.LH_IssueTag; }

                SetChanged();
                OnPropertyChanged(nameof(ToolConfirmOptions_LockerHub_IssueTagScan));
            }
        }

        /// <summary>
        /// Gets and Sets Work Order UI Option
        /// </summary>
        public WorkOrderUiOptions SelectedWorkOrderUiOption
        {
            get
            {
                return mSelectedWorkOrderUiOption;
            }
            set
            {
                if (mSelectedWorkOrderUiOption != value)
                {
                    mSelectedWorkOrderUiOption = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SelectedWorkOrderUiOption));
                }
            }
        }

        /// <summary>
        /// Gets and sets if Zoom ID should be enabled at the checkout screen of the workstation.
        /// </summary>
        public bool ZoomIdEnabled
        {
            get
            {
                return mZoomIdEnabled;
            }
            set
            {
                if (mZoomIdEnabled != value)
                {
                    mZoomIdEnabled = value;
                    SetChanged();
                    OnPropertyChanged(nameof(ZoomIdEnabled));
                }
            }
        }

        /// <summary>
        /// Returns True if we should show rotary tambour options (controls the visibility rotary tambour checkboxes)
        /// </summary>
        public bool ShowRotaryTambourOptions
        {
            // Reads false while the device scan has not run yet.
            get { return mShowRotaryTambourOptions.GetValueOrDefault(); }
            set
            {
                // Controls visibility only and is not part of the saved configuration, so changing
                // it does not mark the editor changed.
                if (mShowRotaryTambourOptions != value)
                {
                    mShowRotaryTambourOptions = value;
                    OnPropertyChanged(nameof(ShowRotaryTambourOptions));
                }
            }
        }

        /// <summary>
        /// Saved together with RotaryTambourAfterSingle as one tambour image mode.
        /// </summary>
        public bool RotaryTambourBeforeSingle
        {
            get { return mRotaryTambourBeforeSingle; }
            set
            {
                if (mRotaryTambourBeforeSingle != value)
                {
                    mRotaryTambourBeforeSingle = value;
                    SetChanged();
                    OnPropertyChanged(nameof(RotaryTambourBeforeSingle));
                }
            }
        }

        public bool RotaryTambourAfterSingle
        {
            get { return mRotaryTambourAfterSingle; }
            set
            {
                if (mRotaryTambourAfterSingle != value)
                {
                    mRotaryTambourAfterSingle = value;
                    SetChanged();
                    OnPropertyChanged(nameof(RotaryTambourAfterSingle));
                }
            }
        }

        /// <summary>
        /// Checks one numeric text property by name: text that does not parse as an Int32 gets a
        /// BadData error with that field's condition, and a parsed value is passed to the matching
        /// WcfConfigValidator range check, which may fill in the error. Names not listed return
        /// null, so boolean, enum and flag properties are never reported.
        /// </summary>
        protected override ValidationError ValidateProperty(string propertyName)
        {
            ValidationError error = null;
            switch (propertyName)
            {
                case nameof(InactivityTimeoutText):
                    {
                        int inactivityTimeout;
                        // TryParse also fails on empty text and on numbers beyond the Int32 range,
                        // e.g. "" or "99999999999", so those get the not-only-digits error too; a
                        // leading minus sign parses, leaving negative values to the range check.
                        if (Int32.TryParse(InactivityTimeoutText, out inactivityTimeout) == false)
                        {
                            // The user has tried to set the InactivityTimeOut to something that won't parse to an 
                            // integer. 
                            ConditionLocations cond = ConditionLocations.LocationConfig_InactivityTimeoutText_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.WorkstationLogoutInactivityTimeout, InactivityTimeoutText, cond);
                        }
                        else
                        {
                            // The range check reports through the ref parameter, so error stays as
                            // set there when the value is rejected.
                            WcfConfigValidator.ValidateInactivityTimeout(inactivityTimeout, mSelectedLocationId, ref error);
                        }
                        break;
                    }
                case nameof(DrawerOpenTimeoutText):
                    {
                        int drawerOpenTimeout;
                        if (Int32.TryParse(DrawerOpenTimeoutText, out drawerOpenTimeout) == false)
                        {
                            // The user has tried to set the DrawerOpenTimeout to something that won't parse to an 
                            // integer. 
                            ConditionLocations cond = ConditionLocations.LocationConfig_DrawerOpenTimeoutText_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.DrawerOpenTimeout, DrawerOpenTimeoutText, cond);
                        }
                        else
                        {
                            WcfConfigValidator.ValidateDrawerOpenTimeout(drawerOpenTimeout, mSelectedLocationId, ref error);
                        }
                        break;
                    }
                case nameof(CribSessionTimeoutText):
                    {
                        int cribSessionTimeout;
                        if (Int32.TryParse(CribSessionTimeoutText, out cribSessionTimeout) == false)
                        {
                            // The user has tried to set the CribSessionTimeout to something that won't parse to an
                            // integer.
                            ConditionLocations cond = ConditionLocations.LocationConfig_CribSessionTimeout_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.CribSessionTimeout, CribSessionTimeoutText, cond);
                        }
                        else
                        {
                            WcfConfigValidator.ValidateCribSessionTimeout(cribSessionTimeout, mSelectedLocationId, ref error);
                        }
                        break;
                    }
                case nameof(AdminSessionTimeoutText_Minutes):
                    {
                        int adminSessionTimeout_Minutes;
                        // The range check receives minutes, the unit the user types, not the
                        // seconds that are saved.
                        if (Int32.TryParse(AdminSessionTimeoutText_Minutes, out adminSessionTimeout_Minutes) == false)
                        {
                            // The user has tried to set the AdminSessionTimeout_Minutes to something that won't parse to an
                            // integer.
                            ConditionLocations cond = ConditionLocations.LocationConfig_AdminSessionTimeout_Minutes_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.AdminSessionTimeout, AdminSessionTimeoutText_Minutes, cond);
                        }
                        else
                        {
                            WcfConfigValidator.ValidateAdminSessionTimeout_Minutes(adminSessionTimeout_Minutes, mSelectedLocationId, ref error);
                        }
                        break;
                    }
                case nameof(PortalSessionTimeoutText):
                    {
                        int portalSessionTimeout;
                        if (Int32.TryParse(PortalSessionTimeoutText, out portalSessionTimeout) == false)
                        {
                            // The user has tried to set the PortalSessionTimeoutText to something that won't parse to an
                            // integer.
                            ConditionLocations cond = ConditionLocations.LocationConfig_PortalSessionTimeoutText_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.PortalSessionTimeout, PortalSessionTimeoutText, cond);
                        }
                        else
                        {
                            WcfConfigValidator.ValidatePortalSessionTimeout(portalSessionTimeout, mSelectedLocationId, ref error);
                        }
                        break;
                    }
                case nameof(ArchiveImageQuality):
                    {
                        int archiveImageQuality;
                        if (Int32.TryParse(ArchiveImageQuality, out archiveImageQuality) == false)
                        {
                            // The user has tried to set the ArchiveImageQuality to something that won't parse to an
                            // integer.
                            ConditionLocations cond = ConditionLocations.LocationConfig_ArchiveImageQuality_NotOnlyDigits;
                            error = new ValidationError(mSelectedLocationId, ValidationErrorTypes.BadData, FieldTypes.ArchiveImageQuality, ArchiveImageQuality, cond);
                        }
                        else
                        {
                            WcfConfigValidator.ValidateArchiveImageQuality(archiveImageQuality, mSelectedLocationId, ref error);
                        }
                        break;
                    }
            }
            // Null means the property is valid or is not one of the checked properties.
            return error;
        }
    }
}
