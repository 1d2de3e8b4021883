/*
 * Backs an employee editing panel. ChangeSelection loads one employee, its PIN record and its home
 * location from the database, and CreateNew builds a blank employee; either way the loaded
 * WcfEmployee is edited in place through bindable properties and commands. Commands open overlays
 * for badge scans, file picking, location picking and passwords, and their callbacks validate
 * input against the database before writing results onto the employee or into pending fields.
 * Edits raise Changed once per loaded employee, and the owner collects pending PIN and login
 * changes through GetEmployeePinUpdate and GetEmployeeAccessUpdate. Permission flags passed with
 * each selection gate the commands, and Dispose detaches both the service parameters subscription
 * and the employee's change handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Security;
using System.Windows.Input;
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
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using MethodPermissions = ToolControlSystem.Enums.Permissions;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// One instance is reused across selections: ChangeSelection or CreateNew swap the employee and
    /// reset the pending edits each time.
    /// </summary>
    public class EmployeeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Supplies the connection string, event manager, error handler factory and current
        /// employee used by every database call and overlay here.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;

        public event Action Changed;
        private bool mIsChanged;
        /// <summary>
        /// Raises Changed only on the first edit after an employee is loaded; the Employee setter
        /// resets mIsChanged, so each newly loaded employee can raise it once again.
        /// </summary>
        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        public event Action ConflictingUpdate;

        /// <summary>
        /// True only after CreateNew finishes; ChangeSelection sets it back to false before
        /// loading.
        /// </summary>
        private bool mIsNew;
        public bool IsNew
        {
            get { return mIsNew; }
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        private bool mShowPasswordChange;
        /// <summary>
        /// Unlike IsNew, this setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool ShowPasswordChange
        {
            get { return mShowPasswordChange; }
            set
            {
                mShowPasswordChange = value;
                OnPropertyChanged(nameof(ShowPasswordChange));
            }
        }

        /// <summary>
        /// Holds the path picked in the file picker, or null when no new photo is pending; clearing
        /// the photo or changing selection resets it.
        /// </summary>
        public string NewImageFilePath { get; set; }

        /// <summary>
        /// The first entry has Id -1 for the device default; each further entry is one Languages
        /// value keyed by its integer value.
        /// </summary>
        public List<NameId> LanguageChoices { get; }

        private NameId mSelectedLanguageChoice;
        /// <summary>
        /// Maps the choice back onto the employee: Id -1 stores null in Employee.Language, and any
        /// other Id is cast to Languages. ChangeSelection writes the backing field instead, so
        /// loading never writes Language back onto the employee.
        /// </summary>
        public NameId SelectedLanguageChoice
        {
            get { return mSelectedLanguageChoice; }
            set
            {
                if (mSelectedLanguageChoice != value)
                {
                    mSelectedLanguageChoice = value;
                    if (mSelectedLanguageChoice.Id == -1)
                    {
                        Employee.Language = null;
                    }
                    else
                    {
                        Employee.Language = (Languages)mSelectedLanguageChoice.Id;
                    }
                    OnPropertyChanged(nameof(SelectedLanguageChoice));
                }
            }
        }
        /// <summary>
        /// Reads the authentication mode once up front, then subscribes on a background thread for
        /// later changes; Dispose removes the handler.
        /// </summary>
        public EmployeeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            UpdateShowPassword();

            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersChanged, ThreadOption.BackgroundThread, true);

            // Device default is added first so LanguageChoices.First() can serve as the fallback
            // choice when a language is unset or unknown.
            LanguageChoices = new List<NameId>()
            {
                new NameId(-1, GUIStrings.DeviceDefault)
            };
            // Display names come from the enum's TypeConverter in the current UI culture rather
            // than from the raw enum names.
            var converter = TypeDescriptor.GetConverter(typeof(Languages));
            foreach (Languages lang in Enum.GetValues(typeof(Languages)).Cast<Languages>())
            {
                LanguageChoices.Add(new NameId((int)lang, converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, lang)));
            }

            // Every command sends exceptions to the exception display and runs on the main thread;
            // its CanExecute reads the current employee and the permission flags set at the last
            // selection.
            ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangePhotoCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangePhotoCanExecute(),
                ExecuteDelegate = x => ChangePhotoExecute()
            };

            ClearPhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ClearPhotoCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ClearPhotoCanExecute(),
                ExecuteDelegate = x => ClearPhotoExecute()
            };

            ChangeBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangeBadgeCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangeBadgeCanExecute(),
                ExecuteDelegate = x => ChangeBadgeExecute()
            };

            ClearBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ClearBadgeCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ClearBadgeCanExecute(),
                ExecuteDelegate = x => ClearBadgeExecute()
            };

            ChangeTempBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangeTempBadgeCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangeTempBadgeCanExecute(),
                ExecuteDelegate = x => ChangeTempBadgeExecute()
            };

            ClearTempBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ClearTempBadgeCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ClearTempBadgeCanExecute(),
                ExecuteDelegate = x => ClearTempBadgeExecute()
            };

            ChangePinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangePinCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangePinCanExecute(),
                ExecuteDelegate = x => ChangePinExecute()
            };

            ClearPinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ClearPinCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ClearPinCanExecute(),
                ExecuteDelegate = x => ClearPinExecute()
            };

            // Always enabled, since it only shows an explanatory message.
            PinMoreInfoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PinMoreInfoCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => PinMoreInfoCommandExecute()
            };

            ChangeHomeLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangeHomeLocationCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangeHomeLocationCanExecute(),
                ExecuteDelegate = x => ChangeHomeLocationExecute()
            };

            // ChangePassword and CreateLogin share one execute method; the dialog asks for a user
            // name only when the employee has none yet.
            ChangePasswordCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangePasswordCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ChangePasswordCanExecute(),
                ExecuteDelegate = x => ChangePasswordOrCreateLoginExecute()
            };


            CreateLoginCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorCreateLoginCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => CreateLoginCanExecute(),
                ExecuteDelegate = x => ChangePasswordOrCreateLoginExecute()
            };

            ClearLoginCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ClearLoginCommand, exceptionHandler: HandlerType.ExceptionDisplay, mainThreadOnly: true)
            {
                CanExecuteDelegate = x => ClearLoginCanExecute(),
                ExecuteDelegate = x => ClearLoginExecute()
            };
        }

        /// <summary>
        /// Can run on a background thread, as subscribed in the constructor.
        /// </summary>
        private void OnServiceParametersChanged(WcfServiceParameters obj)
        {
            UpdateShowPassword();
        }

        /// <summary>
        /// Opens a short-lived connection and shows the password change only when the service's
        /// authentication mode is Password.
        /// </summary>
        private void UpdateShowPassword()
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                ShowPasswordChange = new ServiceParametersDb(connection).GetAuthenticationParams().Mode == AuthenticationMode.Password;
            }
        }


        /// <summary>
        /// Setting Employee to null through its setter detaches the property change handler from
        /// the last loaded employee.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersChanged);
            Employee = null;
        }

        /// <summary>
        /// Builds the login change to send: a delete request if the login was cleared, otherwise a
        /// password hash when a non-empty password is pending, otherwise null for no change. Delete
        /// wins when both are pending, because ClearLogin does not clear NewPassword.
        /// </summary>
        public WcfEmployeeAccess GetEmployeeAccessUpdate()
        {
            if (DeletedLogin)
            {
                return new WcfEmployeeAccess()
                {
                    EmployeeId = Employee.Id,
                    Delete = true
                };
            }
            else if (NewPassword != null && NewPassword.Length > 0)
            {
                // The SecureString is turned into a plain string only to be hashed; the result
                // carries just the hash.
                string pwHash = SaltedHasher.GetHash(NewPassword.SecureStringToString(), "SALT_PLACEHOLDER");
                // ForcePwChange is true when the signed-in employee sets someone else's password
                // and false when they change their own.
                return new WcfEmployeeAccess()
                {
                    PwHash = pwHash,
                    EmployeeId = Employee.Id,
                    ForcePwChange = mInfo.CurrentEmployee.Id != Employee.Id
                };
            }
            return null;
        }

        private WcfEmployee mEmployee;
        public WcfEmployee Employee
        {
            get { return mEmployee; }
            // Moves the change handler from the old object to the new one and resets mIsChanged,
            // so edits to the new employee raise Changed again. Null is accepted and leaves no
            // handler attached.
            private set { 
                if (mEmployee != null)
                {
                    RemovePropertyChangeHandler(mEmployee);
                }

                mEmployee = value;
                mIsChanged = false;

                if (mEmployee != null)
                {
                    AddPropertyChangeHandler(mEmployee, SetIsChanged);
                }

                OnPropertyChanged(nameof(Employee));
            }
        }


        private LocationTreeDisplay mHomeLocation;
        /// <summary>
        /// Display value only: this setter does not touch Employee.HomeLocationId, while
        /// OnHomeLocationPicked updates both.
        /// </summary>
        public LocationTreeDisplay HomeLocation
        {
            get { return mHomeLocation; }
            set
            {
                mHomeLocation = value;
                OnPropertyChanged(nameof(HomeLocation));
            }
        }


        private System.Windows.Media.ImageSource mEmployeeImageSource;
        /// <summary>
        /// Null after each selection until a photo is picked or cleared.
        /// </summary>
        public System.Windows.Media.ImageSource EmployeeImageSource
        {
            get { return mEmployeeImageSource; }
            set
            {
                mEmployeeImageSource = value;
                OnPropertyChanged(nameof(EmployeeImageSource));
            }
        }

        /// <summary>
        /// PIN record loaded from the database or created by the PIN prompt for the current
        /// employee; null means there is no PIN.
        /// </summary>
        private WcfEmployeePin mEmployeePin;

        /// <summary>
        /// Local midnight at the start of tomorrow; any moment on day N gives 00:00 of day N+1.
        /// </summary>
        private static DateTime TempBadgeInitialExpiration
        {
            get
            {
                DateTime now = DateTime.Now.Date;
                return now.AddDays(1);
            }
        }

        /// <summary>
        /// Field initializers use the same default as CreateNew, with the date part kept here and
        /// the time part (midnight) kept below.
        /// </summary>
        private DateTime mTempBadgeEndDate = TempBadgeInitialExpiration.Date;
        public DateTime TempBadgeEndDate
        {
            get { return mTempBadgeEndDate; }
            set
            {
                // Changing the date or the time rewrites the temporary badge's end time if the
                // employee has a temporary badge.
                if (value != mTempBadgeEndDate)
                {
                    mTempBadgeEndDate = value;
                    OnPropertyChanged(nameof(TempBadgeEndDate));
                    UpdateTempBadgeData();
                }
            }
        }

        private TimeSpan mTempBadgeEndTime = TempBadgeInitialExpiration.TimeOfDay;

        /// <summary>
        /// Adds the local time to the local date and stores the sum as UTC; a date at midnight plus
        /// 17:30 becomes 17:30 local that day, then converts to UTC. Without a temporary badge the
        /// values are only kept for the next scan.
        /// </summary>
        private void UpdateTempBadgeData()
        {
            if (mEmployee?.TemporaryBadge != null)
            {
                mEmployee.TemporaryBadge.EndTime = (TempBadgeEndDate.Add(TempBadgeEndTime)).ToUniversalTime();
                SetIsChanged();
            }
        }

        public TimeSpan TempBadgeEndTime
        {
            get => mTempBadgeEndTime;
            set
            {
                if (value != mTempBadgeEndTime)
                {
                    mTempBadgeEndTime = value;
                    OnPropertyChanged(nameof(TempBadgeEndTime));
                    UpdateTempBadgeData();
                }
            }
        }

        /// <summary>
        /// Returns the pending PIN record only when its NeedsServiceUpdate is set, and null
        /// otherwise, including when there is no PIN record.
        /// </summary>
        public WcfEmployeePin GetEmployeePinUpdate()
        {
            if (mEmployeePin?.NeedsServiceUpdate ?? false)
            {
                return mEmployeePin;
            }
            return null;
        }

        /// <summary>
        /// Resets permissions and pending edits before loading, so photo, password and login-delete
        /// state never carries over from the previous employee. Employee, PIN and home location are
        /// read over one connection. When no employee is found, Employee becomes null and the
        /// language and temporary badge fields keep their previous values.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            IsNew = false;

            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                WcfEmployee employee = new EmployeeDb(connection, false).GetById(id);
                Employee = employee;
                mEmployeePin = new WcfEmployeePinGetter(connection).GetByPrimaryKey(id);

                HomeLocation = null;
                if (employee != null)
                {
                    // An unset language maps to the device default, and a stored value with no
                    // matching entry falls back to it as well.
                    if (!employee.Language.HasValue)
                    {
                        mSelectedLanguageChoice = LanguageChoices.First();
                    }
                    else
                    {
                        mSelectedLanguageChoice = LanguageChoices.FirstOrDefault(lc => lc.Id == (int)employee.Language.Value);
                        if (mSelectedLanguageChoice == null)
                        {
                            mSelectedLanguageChoice = LanguageChoices.First();
                        }
                    }
                    OnPropertyChanged(nameof(SelectedLanguageChoice));

                    // HomeLocation stays null when the employee's location id is not found.
                    WcfLocation location = new WcfLocationGetter(connection).GetByPrimaryKey(employee.HomeLocationId);
                    if (location != null)
                    {
                        HomeLocation = new LocationTreeDisplay(location, -1);
                    }

                    // The stored end time is UTC and is shown in local time; without a temporary
                    // badge the tomorrow-midnight default is shown. Backing fields are written
                    // directly so UpdateTempBadgeData does not run and mark the just-loaded
                    // employee as changed.
                    DateTime expiration = this.Employee.TemporaryBadge?.EndTime.ToLocalTime() ?? TempBadgeInitialExpiration;
                    mTempBadgeEndDate = expiration.Date;
                    mTempBadgeEndTime = expiration.TimeOfDay;

                    OnPropertyChanged(nameof(TempBadgeEndDate));
                    OnPropertyChanged(nameof(TempBadgeEndTime));
                }
            }
        }

        /// <summary>
        /// Shared reset step for ChangeSelection and CreateNew, run before the new employee is
        /// assigned.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            AssignPermissionsToProperties(permissions);
            NewImageFilePath = null;
            EmployeeImageSource = null;
            NewPassword = null;
            DeletedLogin = false;
        }

        /// <summary>
        /// Each flag reads the slot of the permissions array indexed by its MethodPermissions
        /// value, so the array must reach every index used; a null array denies everything. PIN
        /// editing is allowed by either badge permission.
        /// </summary>
        private void AssignPermissionsToProperties(bool[] permissions)
        {
            CanEditInfo = permissions != null && permissions[(int)MethodPermissions.UpdateInfo];
            CanEditAdminAccess = permissions != null && permissions[(int)MethodPermissions.UpdateAccess];
            CanEditContactInfo = permissions != null && permissions[(int)MethodPermissions.UpdateContact];
            CanViewContactInfo = permissions != null && permissions[(int)MethodPermissions.ViewContact];
            CanChangeHomeLocation = permissions != null && permissions[(int)MethodPermissions.ChangeLocation];
            mCanEditBadge = permissions != null && permissions[(int)MethodPermissions.UpdateBadge];
            mCanEditTempBadge = permissions != null && permissions[(int)MethodPermissions.UpdateTempBadge];
            mCanEditPin = mCanEditBadge || mCanEditTempBadge;
            mCanEditPhoto = permissions != null && permissions[(int)MethodPermissions.UpdatePhoto];
        }

        /// <summary>
        /// Builds an unsaved employee with Id -1 at the given home location. Unlike
        /// ChangeSelection, it goes through the SelectedLanguageChoice setter, which writes null
        /// into the new employee's Language. IsNew is set last, after the employee and its location
        /// are in place.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);

            WcfEmployee employee = new WcfEmployee()
            {
                Id = -1,
                HomeLocationId = homeLocationId
            };
            Employee = employee;
            // With no PIN record, ChangePin is enabled and ClearPin disabled.
            mEmployeePin = null;
            SelectedLanguageChoice = LanguageChoices.First();

            DateTime endTime = TempBadgeInitialExpiration;
            mTempBadgeEndDate = endTime.Date;
            mTempBadgeEndTime = endTime.TimeOfDay;

            OnPropertyChanged(nameof(TempBadgeEndDate));
            OnPropertyChanged(nameof(TempBadgeEndTime));


            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                WcfLocation location = new WcfLocationGetter(connection).GetByPrimaryKey(employee.HomeLocationId);
                if (location != null)
                {
                    HomeLocation = new LocationTreeDisplay(location, -1);
                }
            }

            IsNew = true;
        }

        /// <summary>
        /// Pending password from the password dialog, kept as a SecureString until
        /// GetEmployeeAccessUpdate hashes it.
        /// </summary>
        public SecureString NewPassword { get; private set; }
        /// <summary>
        /// Set by ClearLogin and cleared by a new password or a new selection;
        /// GetEmployeeAccessUpdate turns it into a delete request.
        /// </summary>
        public bool DeletedLogin { get; private set; }

        public ICommand ChangePhotoCommand { get; }
        public ICommand ClearPhotoCommand { get; }

        public ICommand ChangeBadgeCommand { get; }
        public ICommand ClearBadgeCommand { get; }

        public ICommand ChangeTempBadgeCommand { get; }
        public ICommand ClearTempBadgeCommand { get; }

        public ICommand ChangePinCommand { get; }
        public ICommand ClearPinCommand { get; }
        public ICommand PinMoreInfoCommand { get; }

        public ICommand ChangeHomeLocationCommand { get; }

        public ICommand ChangePasswordCommand { get; }
        public ICommand CreateLoginCommand { get; }
        public ICommand ClearLoginCommand { get; }

        private bool mCanEditInfo;
        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        private bool mCanEditAdminAccess;
        public bool CanEditAdminAccess
        {
            get { return mCanEditAdminAccess; }
            set
            {
                if (mCanEditAdminAccess != value)
                {
                    mCanEditAdminAccess = value;
                    OnPropertyChanged(nameof(CanEditAdminAccess));
                }
            }
        }

        private bool mCanEditContactInfo;
        public bool CanEditContactInfo
        {
            get { return mCanEditContactInfo; }
            set
            {
                if (mCanEditContactInfo != value)
                {
                    mCanEditContactInfo = value;
                    OnPropertyChanged(nameof(CanEditContactInfo));
                }
            }
        }

        private bool mCanViewContactInfo;
        public bool CanViewContactInfo
        {
            get { return mCanViewContactInfo; }
            set
            {
                if (mCanViewContactInfo != value)
                {
                    mCanViewContactInfo = value;
                    OnPropertyChanged(nameof(CanViewContactInfo));
                }
            }
        }

        private bool mCanChangeHomeLocation;
        public bool CanChangeHomeLocation
        {
            get { return mCanChangeHomeLocation; }
            set
            {
                if (mCanChangeHomeLocation != value)
                {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged(nameof(CanChangeHomeLocation));
                }
            }
        }

        /// <summary>
        /// Badge, temporary badge, PIN and photo rights have no public properties; only the
        /// CanExecute checks read them.
        /// </summary>
        private bool mCanEditBadge;
        private bool mCanEditTempBadge;
        private bool mCanEditPin;
        private bool mCanEditPhoto;

        /// <summary>
        /// A primary badge can only be scanned when none is set, so it must be cleared before it
        /// can be replaced.
        /// </summary>
        private bool ChangeBadgeCanExecute()
        {
            return mEmployee != null && mCanEditBadge && mEmployee.Badge == null;
        }

        /// <summary>
        /// A temporary badge can only be scanned while none is set; clearing it enables the command
        /// again.
        /// </summary>
        private bool ChangeTempBadgeCanExecute()
        {
            return mEmployee != null && mCanEditTempBadge && mEmployee.TemporaryBadge == null;
        }

        /// <summary>
        /// Enabled when there is no PIN record or the record is flagged for deletion, so a PIN
        /// cleared in this session can be replaced.
        /// </summary>
        private bool ChangePinCanExecute()
        {
            return mEmployee != null && mCanEditPin && (mEmployeePin?.Delete ?? true);
        }

        /// <summary>
        /// Opens a scan prompt; the scanned value arrives in OnBadgeScanReceived.
        /// </summary>
        private void ChangeBadgeExecute()
        {
            UserScanRequestVM userScanRequestVM = new UserScanRequestVM(
                GUIStrings.ScanNewBadge,
                OnBadgeScanReceived,
                mInfo,
                10000);
            userScanRequestVM.Launch();
        }

        private void ChangeTempBadgeExecute()
        {
            UserScanRequestVM userScanRequestVM = new UserScanRequestVM(
                GUIStrings.ScanTempBadge,
                OnTempBadgeScanReceived,
                mInfo,
                10000);
            userScanRequestVM.Launch();
        }

        private void ChangePinExecute()
        {
            // The helper hands back a new PIN record through the callback, which replaces any
            // pending record and marks the editor changed.
            WcfEmployeePinHelper.PromptForNewPinCode(mInfo, mEmployee, ConditionLocations.EmployeeInfoEditorPinCommand, empPin =>
            {
                mEmployeePin = empPin;
                SetIsChanged();
            });
        }

        private bool ClearBadgeCanExecute()
        {
            return mEmployee?.Badge != null && mCanEditBadge;
        }

        private bool ClearTempBadgeCanExecute()
        {
            return mEmployee?.TemporaryBadge != null && mCanEditTempBadge;
        }

        /// <summary>
        /// Enabled only for a PIN record not yet flagged for deletion; with no record, the null
        /// comparison with false is false.
        /// </summary>
        private bool ClearPinCanExecute()
        {
            return mCanEditPin && mEmployeePin?.Delete == false;
        }

        /// <summary>
        /// Does nothing when no employee is loaded.
        /// </summary>
        private void ClearBadgeExecute()
        {
            if (Employee != null)
            {
                Employee.Badge = null;
            }
        }

        private void ClearTempBadgeExecute()
        {
            if (Employee != null)
            {
                Employee.TemporaryBadge = null;
            }
        }

        /// <summary>
        /// A record that has a Salt is kept and flagged Delete; one without a Salt is discarded, so
        /// GetEmployeePinUpdate returns null for it.
        /// </summary>
        private void ClearPinExecute()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.EmployeeInfoEditorClearPinCommand, mInfo, () =>
            {
                if (mEmployeePin?.Salt != null)
                {
                    mEmployeePin.Delete = true;
                }
                else
                {
                    mEmployeePin = null;
                }
                SetIsChanged();
            });
        }

        private void PinMoreInfoCommandExecute()
        {
            MessageOverlayVM messageOverlayVM = new MessageOverlayVM(
                GUIStrings.PinCodeMoreInfo,
                mInfo);
            messageOverlayVM.Launch();
        }

        /// <summary>
        /// Validates before assigning, then refreshes command states so ChangeBadge disables and
        /// ClearBadge enables.
        /// </summary>
        private void OnBadgeScanReceived(string badge)
        {
            Log.Write("User input: " + badge);
            if (ValidateBadgeScanResult(badge, true))
            {
                if (Employee != null)
                {
                    Employee.Badge = badge;
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        /// <summary>
        /// The new temporary badge takes its end time from the date and time currently shown,
        /// converted to UTC.
        /// </summary>
        private void OnTempBadgeScanReceived(string badge)
        {
            Log.Write("User input: " + badge);
            if (ValidateBadgeScanResult(badge, false))
            {
                if (Employee != null)
                {

                    Employee.TemporaryBadge = new WcfTemporaryBadge()
                    {
                        Badge = badge,
                        EmployeeId = Employee.Id,
                        EndTime = (TempBadgeEndDate.Add(TempBadgeEndTime)).ToUniversalTime()
                    };
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        /// <summary>
        /// Rejects null, a value equal to the employee's other badge (primary against temporary and
        /// the reverse), and anything WcfEmployeeValidator refuses for this employee id. Each
        /// rejection except null shows an overlay; null is only logged.
        /// </summary>
        private bool ValidateBadgeScanResult(string badge, bool isPrimaryBadge)
        {
            if (badge == null)
            {
                Log.Write("Null badge");
                return false;
            }

            if (isPrimaryBadge)
            {
                if (Employee.TemporaryBadge != null && badge == Employee.TemporaryBadge.Badge)
                {
                    MessageOverlayVM messageOverlayVM = new MessageOverlayVM(
                            GUIStrings.BadgesCannotMatch,
                            mInfo);
                    messageOverlayVM.Launch();

                    return false;
                }
            }
            else
            {
                if (badge == Employee.Badge)
                {
                    MessageOverlayVM messageOverlayVM = new MessageOverlayVM(
                            GUIStrings.BadgesCannotMatch,
                            mInfo);
                    messageOverlayVM.Launch();

                    return false;
                }
            }

            bool result;
            ValidationError error;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                // The database check runs only after the in-memory comparison with the other badge
                // has passed.
                result = WcfEmployeeValidator.ValidateBadge(badge, Employee.Id, connection, false, out error);
            }
            if (!result)
            {
                Log.Write(Log.Type.Error, error.LogInfo());
                ToolControlValidationException ex = new ToolControlValidationException(ConditionLocations.EmployeeInfoEditorBadgeScan, new List<ValidationError>() { error });
                ErrorMessageOverlayVM errorMessageOverlayVM = new ErrorMessageOverlayVM(ex, mInfo);
                errorMessageOverlayVM.Launch();
                return false;
            }

            Log.Write("Badge scan is valid");
            return true;
        }

        /// <summary>
        /// A photo can be chosen whenever an employee is loaded and photo editing is allowed.
        /// </summary>
        public bool ChangePhotoCanExecute()
        {
            return mEmployee != null && mCanEditPhoto;
        }

        /// <summary>
        /// Clearing needs an ImageUpdated stamp on the employee as well as photo rights.
        /// </summary>
        public bool ClearPhotoCanExecute()
        {
            return mEmployee?.ImageUpdated != null && mCanEditPhoto;
        }

        /// <summary>
        /// Resets the stamp and the pending path, then asks EmployeeImageGetter again, with no file
        /// path, for the image to display.
        /// </summary>
        private void ClearPhotoExecute()
        {
            Employee.ImageUpdated = null;
            NewImageFilePath = null;
            EmployeeImageSource = new EmployeeImageGetter(Employee, mInfo, null).ImageSource;
        }

        private void ChangePhotoExecute()
        {
            string name = GUIStrings.SelectNewValue + ": " + GUIStrings.EmployeeImage;
            FilePickerTypes picker = FilePickerTypes.OpenFile;
            bool inHomeDirectory = true;
            FilePickerOverlayVM vm = new FilePickerOverlayVM(name, picker, inHomeDirectory, OnNewPhotoSelected, mInfo);
            vm.Launch();
        }

        /// <summary>
        /// An invalid image file shows an error and leaves the current image, stamp and path
        /// untouched. On success ImageUpdated is set to UTC now trimmed to whole seconds, and the
        /// path is kept in NewImageFilePath.
        /// </summary>
        private void OnNewPhotoSelected(string path)
        {
            if (path != null)
            {
                Log.Write("User selected path " + path);
                var getter = new EmployeeImageGetter(Employee, mInfo, path);
                var image = getter.ImageSource;
                if (getter.InvalidImageFile)
                {
                    ErrorMessageOverlayVM errorVM = new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ImageFileFormatInvalid, ConditionLocations.ChangePhotoCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo);
                    errorVM.Launch();
                    return;
                }
                EmployeeImageSource = image;
                Employee.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                NewImageFilePath = path;
            }
            else
            {
                Log.Write("Null path");
            }
        }

        private bool ChangeHomeLocationCanExecute()
        {
            return CanChangeHomeLocation;
        }

        /// <summary>
        /// The picker starts at the employee's current home location; the callback updates both the
        /// displayed location and HomeLocationId.
        /// </summary>
        private void ChangeHomeLocationExecute()
        {
            LocationTreePickerOverlayVM vm = new LocationTreePickerOverlayVM(
                mInfo,
                Permissions.CreateEmployee,
                GUIStrings.SelectHomeLocation,
                Employee.HomeLocationId,
                OnHomeLocationPicked);
            vm.Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection != null)
            {
                HomeLocation = selection;
                Employee.HomeLocationId = selection.Id;
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        /// <summary>
        /// Changing a password needs admin-access rights and password authentication; creating or
        /// clearing a login needs only the rights.
        /// </summary>
        private bool ChangePasswordCanExecute()
        {
            return CanEditAdminAccess && ShowPasswordChange;
        }

        private bool CreateLoginCanExecute()
        {
            return CanEditAdminAccess;
        }

        /// <summary>
        /// Passes true when UserName is null or whitespace, so the dialog also asks for a user
        /// name.
        /// </summary>
        private void ChangePasswordOrCreateLoginExecute()
        {
            PasswordChangeOverlayVM passwordVM = new PasswordChangeOverlayVM(
                mInfo, GUIStrings.NewPassword,
                string.IsNullOrWhiteSpace(Employee.UserName), OnPasswordChanged);

            passwordVM.Launch();
        }

        /// <summary>
        /// A non-null user name is validated against the database for this employee id; on failure
        /// an error overlay shows and neither the name nor the password is stored. An accepted
        /// password cancels any pending login deletion.
        /// </summary>
        private void OnPasswordChanged(SecureString password, string userName)
        {
            if (password != null)
            {
                if (userName != null)
                {
                    ValidationError error;
                    bool userNameIsValid;
                    using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        userNameIsValid = WcfEmployeeValidator.ValidateUserName(userName, Employee.Id, connection, false, out error);
                    }
                    if (!userNameIsValid)
                    {
                        Log.Write(Log.Type.Error, error.LogInfo());
                        ToolControlValidationException ex = new ToolControlValidationException(ConditionLocations.EmployeeInfoEditorUserNameScan, new List<ValidationError>() { error });
                        ErrorMessageOverlayVM errorMessageOverlayVM = new ErrorMessageOverlayVM(ex, mInfo);
                        errorMessageOverlayVM.Launch();
                        return;
                    }

                    Log.Write("User name is valid");
                    Employee.UserName = userName;
                }

                NewPassword = password;
                DeletedLogin = false;
                SetIsChanged();
            }
            else
            {
                Log.Write("Null password");
            }
        }

        private bool ClearLoginCanExecute()
        {
            return CanEditAdminAccess;
        }

        /// <summary>
        /// Drops the user name and marks the login for deletion, so GetEmployeeAccessUpdate sends a
        /// delete even if a new password was set earlier.
        /// </summary>
        private void ClearLoginExecute()
        {
            Employee.UserName = null;
            DeletedLogin = true;
        }
    }
}
