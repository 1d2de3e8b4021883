/*
 * Backs the editor panel for one existing status type. ChangeSelection loads the record by id from
 * the database into backing fields, the bindable properties let the view edit them, and
 * GetUpdateInfo packs the current values back into a WcfStatusType for saving. Edits go through
 * SetChanged, which raises Changed once per loaded item until the next ChangeSelection clears the
 * flag. The two CustomTextVM children are assigned through their property setters, which pass
 * SetChanged as their handler and detach the previous one on replacement or Dispose. Edit rights
 * are read once in the constructor and gate the colour command.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System.Windows.Media;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.AdminClient;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControl.Database.Getters;
using ToolControlSystem.EventLog;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
	{
		private readonly IDisplayManagerInfo mInfo;
		/// <summary>
		/// Id of the loaded status type, -1 until ChangeSelection runs; GetUpdateInfo copies it
		/// into the result so the save targets that record.
		/// </summary>
		private int mSelectedId = -1;
		/// <summary>
		/// True if this item is changed, ie if the name or type has been modified
		/// </summary>
		private bool mIsChanged = false;
		/// <summary>
		/// True if the user has the information to edit the StatusTypeItem
		/// </summary>
		private bool mCanEditInfo = false;
		/// <summary>
		/// Determined by the loaded status type's AllowsManagedOutOfBoxBehavior.
		/// </summary>
		private bool mAllowManagedOutOfBox = false;
		/// <summary>
		/// The Protected setter keeps this and mNotProtected inverse to each other, so the view can
		/// bind to either one.
		/// </summary>
		private bool mProtected = false;
		private bool mNotProtected = false;
		private CustomText.CustomTextVM mNameText;
		private CustomText.CustomTextVM mAbbrevText;
		/// <summary>
		/// Set as a "#RRGGBB" string when the colour picker is used; ChangeSelection copies
		/// whatever string the record holds.
		/// </summary>
		private string mBackgroundColorString;
		private StatusTypeBehaviors mSelectedBehavior;
		private StatusTypeAndonCustomBehaviors mSelectedAndonCustomBehavior;
		private bool mSuppressAndonCustomBehavior;
		private bool mToolboxEnabled = false;
		private bool mToolboxToolEnabled = false;
		private bool mLockerEnabled = false;
		private bool mLockerToolEnabled = false;
		private bool mToolcribEnabled = false;
		private bool mToolcribToolEnabled = false;
		private bool mLockerHubEnabled = false;
		private bool mLockerHubToolEnabled = false;
		private bool mLockerHubToolDropOffEnabled = false;
		/// <summary>
		/// Unlike the other device flags, this one maps to the LockerHubTool bit of the record's
		/// IssueLockOut mask, not to SupportedDevices.
		/// </summary>
		private bool mLockerHubToolIssueLockOutEnabled = false;
		private bool mPortalEnabled = false;
		private bool mPortalToolEnabled = false;
		private bool mCabEnabled = false;
		private bool mPromptForClearAtReturn = false;
		private bool mPreventSetWhenPresent = false;
		/// <summary>
		/// Opens the colour picker; its CanExecute follows CanEditInfo, so users without edit
		/// rights cannot run it.
		/// </summary>
		public ICommand ChangeColorCommand { get; }

		/// <summary>
		/// Raised on the first edit after a load, not on every edit; see SetChanged.
		/// </summary>
		public event Action Changed;
		public event Action ConflictingUpdate;

		public StatusTypeInfoEditorVM(IDisplayManagerInfo info)
		{
			this.mInfo = info;
			// The connection is opened only for the permission lookup and disposed straight after
			// it.
			using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				// Permissions are combined for the current employee at the root location, and the
				// array is indexed by the SystemConfigEdit value. They are read once here and not
				// reloaded when the selection changes.
				this.CanEditInfo = new ProfileDb(conn).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.SystemConfigEdit];
			}
			this.ChangeColorCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangeColor, HandlerType.ErrorCause, true)
			{
				CanExecuteDelegate = x => this.CanEditInfo,
				ExecuteDelegate = x => this.ChangeColorExecute()
			};
		}

		/// <summary>
		/// Detaches this editor from both text view models so they no longer call SetChanged;
		/// either may still be null if no item was ever loaded.
		/// </summary>
		public void Dispose()
		{
			if (mNameText != null)
				RemovePropertyChangeHandler(mNameText);
			if (mAbbrevText != null)
				RemovePropertyChangeHandler(mAbbrevText);
		}

		#region Command Handlers

		private void ChangeColorExecute()
		{
			new ToolControlGUI.Shared.ColorPickerOverlayVM(mInfo, OnColorPicked).Launch();
		}

		/// <summary>
		/// Callback from the colour picker; a null brush is logged and otherwise ignored.
		/// </summary>
		private void OnColorPicked(Brush newColor)
		{
			Log.Write(string.Format("User selected {0}", newColor));
			if (newColor != null)
			{
				// Remove the alpha byte, since it can't be udpated.
				string newColorString = "#" + newColor.ToString().Substring(3);
				// A solid colour brush prints as "#AARRGGBB", so Substring(3) drops "#" and the
				// alpha pair: "#FF336699" becomes "#336699". Picking the colour already shown
				// leaves the item unchanged.
				if (newColorString != this.BackgroundColorString)
				{
					this.BackgroundColorString = newColorString;
					SetChanged();
				}
			}
		}

		#endregion

		/// <summary>
		/// True if the user has the information to edit the StatusTypeItem
		/// </summary>
		public bool CanEditInfo
		{
			get { return mCanEditInfo; }
			set
			{
				mCanEditInfo = value;
				OnPropertyChanged("CanEditInfo");
			}
		}

		public bool AllowManagedOutOfBox
		{
			get { return mAllowManagedOutOfBox; }
			set
			{
				mAllowManagedOutOfBox = value;
				OnPropertyChanged("AllowManagedOutOfBox");
			}
		}

		public bool Protected
		{
			get { return mProtected; }
			private set
			{
				mProtected = value;
				// Every assignment raises both notifications, even when the value does not change.
				NotProtected = !value;
				OnPropertyChanged("Protected");
			}
		}

		public bool NotProtected
		{
			get { return mNotProtected; }
			private set
			{
				mNotProtected = value;
				OnPropertyChanged("NotProtected");
			}
		}


		public CustomText.CustomTextVM NameText
		{
			get { return mNameText; }
			private set
			{
				// Replacing the text view model detaches the old one first, so an item loaded
				// earlier can no longer mark this editor changed.
				if (mNameText != null)
					RemovePropertyChangeHandler(mNameText);
				mNameText = value;
				if (mNameText != null)
					AddPropertyChangeHandler(mNameText, SetChanged);
				OnPropertyChanged("NameText");
			}
		}

		public CustomText.CustomTextVM AbbrevText
		{
			get { return mAbbrevText; }
			private set
			{
				// Same swap rule as NameText: old handler off, new handler on.
				if (mAbbrevText != null)
					RemovePropertyChangeHandler(mAbbrevText);
				mAbbrevText = value;
				if (mAbbrevText != null)
					AddPropertyChangeHandler(mAbbrevText, SetChanged);
				OnPropertyChanged("AbbrevText");
			}
		}

		/// <summary>
		/// Latches mIsChanged so that Changed fires only on the step from unchanged to changed.
		/// Repeated edits raise nothing more until ChangeSelection resets the flag. Editing a value
		/// back to its loaded state does not clear it.
		/// </summary>
		private void SetChanged()
		{
			if (!this.mIsChanged)
			{
				this.mIsChanged = true;
				if (this.Changed != null)
				{
					this.Changed();
				}
			}
		}

		public string BackgroundColorString
		{
			get { return mBackgroundColorString; }
			set
			{
				mBackgroundColorString = value;
				OnPropertyChanged("BackgroundColorString");
			}
		}

		public StatusTypeBehaviors SelectedBehavior
		{
			get { return mSelectedBehavior; }
			set
			{
				// The three behaviour setters compare before marking the item changed, so
				// assigning the same value again does not flag it.
				if (mSelectedBehavior != value)
				{
					mSelectedBehavior = value;
					SetChanged();
					OnPropertyChanged("SelectedBehavior");
				}
			}
		}

		public StatusTypeAndonCustomBehaviors SelectedAndonCustomBehavior
		{
			get { return mSelectedAndonCustomBehavior; }
			set
			{
				if (mSelectedAndonCustomBehavior != value)
				{
					mSelectedAndonCustomBehavior = value;
					SetChanged();
					OnPropertyChanged("SelectedAndonCustomBehavior");
				}
			}
		}

		public bool SuppressAndonCustomBehavior
		{
			get { return mSuppressAndonCustomBehavior; }
			set
			{
				if (mSuppressAndonCustomBehavior != value)
				{
					mSuppressAndonCustomBehavior = value;
					SetChanged();
					OnPropertyChanged("SuppressAndonCustomBehavior");
				}
			}
		}

		public bool ToolboxEnabled
		{
			get { return mToolboxEnabled; }
			set
			{
				// The device flag setters have no equality check: any assignment, even of the
				// current value, calls SetChanged.
				mToolboxEnabled = value;
				SetChanged();
				OnPropertyChanged("ToolboxEnabled");
			}
		}

		public bool ToolboxToolEnabled
		{
			get { return mToolboxToolEnabled; }
			set
			{
				mToolboxToolEnabled = value;
				SetChanged();
				OnPropertyChanged("ToolboxToolEnabled");
			}
		}

		public bool LockerEnabled
		{
			get { return mLockerEnabled; }
			set
			{
				mLockerEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerEnabled");
			}
		}

		public bool LockerToolEnabled
		{
			get { return mLockerToolEnabled; }
			set
			{
				mLockerToolEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerToolEnabled");
			}
		}

		public bool ToolcribEnabled
		{
			get { return mToolcribEnabled; }
			set
			{
				mToolcribEnabled = value;
				SetChanged();
				OnPropertyChanged("ToolcribEnabled");
			}
		}

		public bool ToolcribToolEnabled
		{
			get { return mToolcribToolEnabled; }
			set
			{
				mToolcribToolEnabled = value;
				SetChanged();
				OnPropertyChanged("ToolcribToolEnabled");
			}
		}

		public bool LockerHubEnabled
		{
			get { return mLockerHubEnabled; }
			set
			{
				mLockerHubEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerHubEnabled");
			}
		}

		public bool LockerHubToolEnabled
		{
			get { return mLockerHubToolEnabled; }
			set
			{
				mLockerHubToolEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerHubToolEnabled");
			}
		}

		public bool LockerHubToolDropOffEnabled
		{
			get { return mLockerHubToolDropOffEnabled; }
			set
			{
				mLockerHubToolDropOffEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerHubToolDropOffEnabled");
			}
		}

		public bool LockerHubToolIssueLockOutEnabled
		{
			get { return mLockerHubToolIssueLockOutEnabled; }
			set
			{
				mLockerHubToolIssueLockOutEnabled = value;
				SetChanged();
				OnPropertyChanged("LockerHubToolIssueLockOutEnabled");
			}
		}

		public bool PortalEnabled
		{
			get { return mPortalEnabled; }
			set
			{
				mPortalEnabled = value;
				SetChanged();
				OnPropertyChanged("PortalEnabled");
			}
		}

		public bool PortalToolEnabled
		{
			get { return mPortalToolEnabled; }
			set
			{
				mPortalToolEnabled = value;
				SetChanged();
				OnPropertyChanged("PortalToolEnabled");
			}
		}

		public bool CabEnabled
		{
			get { return mCabEnabled; }
			set
			{
				mCabEnabled = value;
				SetChanged();
				OnPropertyChanged("CabEnabled");
			}
		}

		public bool PromptForClearAtReturn
		{
			get { return mPromptForClearAtReturn; }
			set
			{
				mPromptForClearAtReturn = value;
				SetChanged();
				OnPropertyChanged("PromptForClearAtReturn");
			}
		}

		public bool PreventSetWhenPresent
		{
			get { return mPreventSetWhenPresent; }
			set
			{
				mPreventSetWhenPresent = value;
				SetChanged();
				OnPropertyChanged("PreventSetWhenPresent");
			}
		}

		/// <summary>
		/// Precondition: ChangeSelection must have loaded an item first, because NameText and
		/// AbbrevText are dereferenced here and are null until then.
		/// </summary>
		public WcfStatusType GetUpdateInfo()
		{
			// Each enabled flag ORs its bit into the mask. For example, with Toolbox and Cab
			// enabled the result is Toolbox | Cab, and with none enabled it stays 0.
			StatusTypeSupportedDevices supportedDevices = 0;
			if (mToolboxEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.Toolbox;
			}
			if (mToolboxToolEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.ToolboxTool;
			}
			if (mLockerEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.Locker;
			}
			if (mLockerToolEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.LockerTool;
			}
			if (mToolcribEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.Toolcrib;
			}
			if (mToolcribToolEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.ToolcribTool;
			}
			if (mLockerHubEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.LockerHub;
			}
			if (mLockerHubToolEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.LockerHubTool;
			}
			if (mLockerHubToolDropOffEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.LockerHubToolDropOff;
			}
			if (mPortalEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.PickupPortal;
			}
			if (mPortalToolEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.PickupPortalTool;
			}
			if (mCabEnabled)
			{
				supportedDevices |= StatusTypeSupportedDevices.Cab;
			}

			// Only the LockerHubTool bit is ever set in IssueLockOut, which mirrors how
			// ChangeSelection reads it back.
			StatusTypeSupportedDevices issueLockOut = 0;
			if (mLockerHubToolIssueLockOutEnabled)
			{
				issueLockOut |= StatusTypeSupportedDevices.LockerHubTool;
			}

			return new WcfStatusType()
			{
				Id = mSelectedId,
				NameText = this.NameText.GetResult(),
				AbbrevText = this.AbbrevText.GetResult(),
				Behavior = this.SelectedBehavior,
				AndonLightBehavior = this.SelectedAndonCustomBehavior,
				SuppressCustomBehavior = this.SuppressAndonCustomBehavior,
				Protected = this.Protected,
				Background = this.BackgroundColorString,
				BlockSetPresent = this.PreventSetWhenPresent,
				ReturnClearPrompt = this.PromptForClearAtReturn,
				SupportedDevices = supportedDevices,
				IssueLockOut = issueLockOut
			};
		}

		/// <summary>
		/// Loads the record with this id on its own short-lived connection and replaces the
		/// editor's values with it.
		/// </summary>
		public void ChangeSelection(int id, bool[] permissions)
		{
			mSelectedId = id;

			WcfStatusType wcfItem = null;
			using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				wcfItem = new WcfStatusTypeGetter(conn).GetByPrimaryKey(id);
			}

			// If no record is found, the fields keep the previous item's values while mSelectedId
			// already holds the new id.
			if (wcfItem != null)
			{
				// Assigning through the properties attaches SetChanged to the new text view models
				// and detaches the old ones.
				this.NameText = new CustomText.CustomTextVM(wcfItem.NameText, GUIStrings.Name, mInfo, false, 255);
				this.AbbrevText = new CustomText.CustomTextVM(wcfItem.AbbrevText, GUIStrings.AbbrvName, mInfo, false, 255);
				this.BackgroundColorString = wcfItem.Background;
				this.Protected = wcfItem.Protected;
				this.AllowManagedOutOfBox = wcfItem.AllowsManagedOutOfBoxBehavior();
				// From here on the backing fields are written directly, bypassing the setters, so
				// loading does not call SetChanged or raise per-property notifications.
				this.mPreventSetWhenPresent = wcfItem.BlockSetPresent;
				this.mPromptForClearAtReturn = wcfItem.ReturnClearPrompt;
				this.mSelectedBehavior = wcfItem.Behavior;
				this.mSelectedAndonCustomBehavior = wcfItem.AndonLightBehavior;
				this.mSuppressAndonCustomBehavior = wcfItem.SuppressCustomBehavior;
				// Each flag is true when its bit is present in the SupportedDevices mask, the
				// reverse of the packing in GetUpdateInfo.
				this.mToolboxEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.Toolbox) != 0;
				this.mToolboxToolEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.ToolboxTool) != 0;
				this.mLockerEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.Locker) != 0;
				this.mLockerToolEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.LockerTool) != 0;
				this.mToolcribEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.Toolcrib) != 0;
				this.mToolcribToolEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.ToolcribTool) != 0;
				this.mLockerHubEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.LockerHub) != 0;
				this.mLockerHubToolEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.LockerHubTool) != 0;
				this.mLockerHubToolDropOffEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.LockerHubToolDropOff) != 0;
				this.mPortalEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.PickupPortal) != 0;
				this.mPortalToolEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.PickupPortalTool) != 0;
				this.mCabEnabled = (wcfItem.SupportedDevices & StatusTypeSupportedDevices.Cab) != 0;
				this.mLockerHubToolIssueLockOutEnabled = (wcfItem.IssueLockOut & StatusTypeSupportedDevices.LockerHubTool) != 0;
			}

			// An empty property name tells WPF bindings that every property changed, which
			// refreshes the view for the fields written directly above.
			this.OnPropertyChanged(string.Empty);
			// Cleared last, after all assignments, so whatever ran during loading, the item starts
			// unchanged and the next edit raises Changed again.
			this.mIsChanged = false;
		}

		/// <summary>
		/// Creating a status type is not supported by this editor; calling this always throws.
		/// </summary>
		public void CreateNew(int locationId, bool[] permissions)
		{
			throw new NotSupportedException();
		}
	}
}
