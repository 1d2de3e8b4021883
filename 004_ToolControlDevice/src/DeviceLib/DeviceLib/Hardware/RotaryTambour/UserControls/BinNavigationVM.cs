/*
 * Lets the user step through the columns of a rotary tambour and pick a bin, driving the hardware
 * as the selection changes. Columns come from the caller or are built from the tool inventory.
 * Choosing a column can rotate the device to it, but only while the door monitor reports the door
 * closed. Choosing a bin can light its LEDs. Door monitor events are subscribed in the constructor
 * and removed in OnFinished. When a bin-selected callback is supplied, edit and add finish the
 * overlay and hand back the current bin and column instead of opening editors. Virtual members let
 * subclasses add a custom action, a user option and the extra-large view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlGUI.Tools.Compartments;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
	public class BinNavigationVM : ToolControlGUI.Shared.AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
	{
		private readonly AbstractLegendManager mLegendManager;
		private ToolDisplayCache mToolDisplayCache;
		protected readonly IDeviceInfo mDeviceInfo;
		protected readonly IRotaryTambourHAL mHardware;
		private readonly Action<BinDisplay, ColumnDisplay> mSelectedBinCallback;
		private bool mEnableFetchForSelectedColumn;
		private bool mEnableLedOnForSelectedBin;
		private ColumnDisplay mSelectedColumnDisplay;
		protected int mSelectedColumnDisplayIndex;
		private bool mShowAvailableExtraLargeBins;
		private bool mShowExtraLargeAsOption;
		private ColumnDisplay mExtraLargeColumnDisplay;
		private BinDisplay mSelectedBin;
		protected OpenAndCloseDoorMonitor mDoorMonitor;
		private bool mDoorIsClosed;
		private bool mUserOption1IsEnabled;

		/// <summary>
		/// FindIndex returns -1 when no column matches the target (or targetBin is null), and
		/// Math.Max turns that into 0, so the first column is used. SelectedBin must be assigned
		/// after SelectedColumnDisplay, because the column setter clears the bin selection.
		/// </summary>
		public BinNavigationVM(IDeviceInfo deviceInfo, Action<object> callback, List<ColumnDisplay> columnDisplays = null, Action<BinDisplay, ColumnDisplay> binSelectedCallback = null,
			BinDisplay targetBin = null, string title = null)
			: base(title, deviceInfo, closedCallback: finishType => callback?.Invoke(finishType))
		{
			mDeviceInfo = deviceInfo;
			mSelectedBinCallback = binSelectedCallback;
			var hardware = deviceInfo.HardwareLayer?.HardwareInterface as RotaryTambourHardware;
			mHardware = hardware?.HardwareLayer;
			mDoorMonitor = hardware?.DoorController;
			if (mDoorMonitor != null)
			{
				mDoorMonitor.DoorStateChangedEvent += OnDoorStateChanged;
				mDoorMonitor.HardwareErrorEvent += OnDoorMonitorHardwareError;
				// DoorIsOpen is nullable. An unknown state gives GetValueOrDefault() == false, so
				// the door starts out treated as closed here.
				mDoorIsClosed = !mDoorMonitor.DoorIsOpen.GetValueOrDefault();
			}
			mLegendManager = new BinAddLegendManager();
			Legend = mLegendManager.Legend;

			// Edit applies to occupied or reserved bins. Add applies only to free space, so the
			// two are never enabled for the same bin.
			EditBinCommand = Command(EditBinCommandExecute, () => SupportsCommands && SelectedBin != null && SelectedBin.BinType != RotaryTambourBinTypes.FreeSpace);
			AddBinCommand = Command(AddBinCommandExecute, () => SupportsCommands && SelectedBin?.BinType == RotaryTambourBinTypes.FreeSpace);
			CustomCommand = Command(CustomCommandExecute, CustomCommandCanExecute);
			NextColumnCommand = Command(NextColumnCommandExecute, () => true);
			PreviousColumnCommand = Command(PreviousColumnCommandExecute, () => true);

			if (columnDisplays == null)
			{
				LoadTambourBins();
				PaintColumnDisplayBackgrounds();
			}
			else
			{
				ColumnDisplays = columnDisplays;
			}
			mSelectedColumnDisplayIndex = Math.Max(0, ColumnDisplays.FindIndex(cd => cd.StackAddress == targetBin?.StackAddress && cd.ColumnAddress == targetBin?.ColumnAddress));
			SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
			SelectedBin = SelectedColumnDisplay.Bins.FirstOrDefault(b => b.ShelfHeight == targetBin?.ShelfHeight);
		}

		/// <summary>
		/// Wraps each action in an AdvancedCommand tied to this view model's condition location, so
		/// failures are shown as a display overlay.
		/// </summary>
		private ICommand Command(Action execute, Func<bool> canExecute)
		{
			return new ToolControlGUI.Shared.AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourBinNavigationVM, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => canExecute(),
				ExecuteDelegate = x => execute(),
			};
		}
		/// <summary>
		/// Re-applies the LED state for the current bin before the overlay becomes active.
		/// </summary>
		public override void Activate()
		{
			BinSelectedAction(SelectedBin);
			base.Activate();
		}

		/// <summary>
		/// Built lazily on first use and then reused. The connection stays open only while the
		/// cache is constructed and is disposed right after.
		/// </summary>
		private ToolDisplayCache DisplayCache
		{
			get
			{
				if (mToolDisplayCache == null)
				{
					using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
					{
						conn.Open();
						mToolDisplayCache = new ToolDisplayCache(conn, mDeviceInfo.UserDefinedFieldCache);
					}
				}
				return mToolDisplayCache;
			}
		}

		public string TestInfo { get; set; }
		private void UpdateTestInfo()
		{
			TestInfo = mDeviceInfo.IdAndTimeStamp(true);
			OnPropertyChanged(nameof(TestInfo));
		}

		private void UpdateLegend()
		{
			mLegendManager.UpdateLegendForColumn(SelectedColumnDisplay.Bins.ToList());
		}

		/// <summary>
		/// Unsubscribing first stops door events from reaching a finished overlay. The callback
		/// runs after base.OnFinished with whatever is selected then, which is null after a cancel.
		/// </summary>
		protected override void OnFinished()
		{
			if (mDoorMonitor != null)
			{
				mDoorMonitor.DoorStateChangedEvent -= OnDoorStateChanged;
				mDoorMonitor.HardwareErrorEvent -= OnDoorMonitorHardwareError;
				mDoorMonitor = null;
			}

			base.OnFinished();


			if(mSelectedBinCallback != null)
			{
				mSelectedBinCallback?.Invoke(SelectedBin, SelectedColumnDisplay);
			}
		}

		/// <summary>
		/// Clearing the bin before the base cancel makes the bin-selected callback report no
		/// selection.
		/// </summary>
		protected override void CancelCommandExecute()
		{
			SelectedBin = null;
			base.CancelCommandExecute();
		}

		public List<ColumnDisplay> ColumnDisplays { get; private set; }

		/// <summary>
		/// Turning this on moves the device to the current column at once. Turning it off sends
		/// nothing to the hardware.
		/// </summary>
		public bool EnableFetchForSelectedColumn
		{
			get { return mEnableFetchForSelectedColumn; }
			set
			{
				if (mEnableFetchForSelectedColumn != value)
				{
					mEnableFetchForSelectedColumn = value;
					if(mEnableFetchForSelectedColumn)
					{
						MoveToSelectedColumn();
					}
					OnPropertyChanged(nameof(EnableFetchForSelectedColumn));
				}
			}
		}

		/// <summary>
		/// Turning this off sends LedsOff. Turning it on lights the selected bin, or sends LedsOff
		/// when no bin is selected.
		/// </summary>
		public bool EnableLedOnForSelectedBin
		{
			get { return mEnableLedOnForSelectedBin; }
			set
			{
				if (mEnableLedOnForSelectedBin != value)
				{
					mEnableLedOnForSelectedBin = value;
					if(!mEnableLedOnForSelectedBin)
					{
						mHardware?.RotaryControlInterface?.SendCommandToDevice(new LedsOffCommand(null));
					}
					if(mEnableLedOnForSelectedBin)
					{
						LedLightSelectedBin();
					}
					OnPropertyChanged(nameof(EnableLedOnForSelectedBin));
				}
			}
		}

		/// <summary>
		/// Order matters. The field is set and the move is requested with the chosen column before
		/// any swap to the extra-large view, so the hardware targets the real column.
		/// </summary>
		public ColumnDisplay SelectedColumnDisplay
		{
			get { return mSelectedColumnDisplay; }
			set
			{
				if (mSelectedColumnDisplay != value)
				{
					UpdateTestInfo();
					mSelectedColumnDisplay = value;
					MoveToSelectedColumn();

					if(mSelectedColumnDisplay != null)
					{
						// The extra-large option needs subclass support, a stack that allows
						// extra-large bins, and column address 1.
						ShowExtraLargeAsOption = SupportsShowExtraLargeOption && WcfCompartmentValidator.RotaryTambourStackAddressSupportsExtraLargeBins(mSelectedColumnDisplay.StackAddress) && mSelectedColumnDisplay.ColumnAddress == 1;

						if (ShowExtraLargeAsOption)
						{
							// The combined view is built once, from this column and column 5 of
							// the same stack. It is cached until a column without the option is
							// selected.
							if(mExtraLargeColumnDisplay == null)
							{
								mExtraLargeColumnDisplay = ColumnDisplay.ConstructAvailableXlSpaceColumnDisplay(mSelectedColumnDisplay, ColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedColumnDisplay.StackAddress && cd.ColumnAddress == 5));
							}
							if(ShowAvailableExtraLargeBins)
							{
								// Only the field is replaced here, so mSelectedColumnDisplayIndex
								// still points at the real column for Next/Previous.
								mSelectedColumnDisplay = mExtraLargeColumnDisplay;
							}
						}
						else
						{
							mExtraLargeColumnDisplay = null;
						}
					}

					// Any column change clears the bin, which in turn updates the LEDs. The legend
					// is then rebuilt from the final column, which may be the extra-large one.
					SelectedBin = null;

					OnPropertyChanged(nameof(SelectedColumnDisplay));
					UpdateLegend();
				}
			}
		}

		/// <summary>
		/// There is no equality check, so every assignment reselects either the cached extra-large
		/// column or the column at the current index.
		/// </summary>
		public bool ShowAvailableExtraLargeBins
		{
			get { return mShowAvailableExtraLargeBins; }
			set
			{
				mShowAvailableExtraLargeBins = value;

				if (value)
				{
					SelectedColumnDisplay = mExtraLargeColumnDisplay;
				}
				else
				{
					SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
				}
				OnPropertyChanged(nameof(ShowAvailableExtraLargeBins));
			}
		}

		public bool ShowExtraLargeAsOption
		{
			get { return mShowExtraLargeAsOption; }
			set
			{
				mShowExtraLargeAsOption = value;
				OnPropertyChanged(nameof(ShowExtraLargeAsOption));
			}
		}

		/// <summary>
		/// A changed bin goes through BinSelectedAction, which in this class only refreshes the
		/// LEDs.
		/// </summary>
		public BinDisplay SelectedBin
		{
			get { return mSelectedBin; }
			set
			{
				if (mSelectedBin != value)
				{
					mSelectedBin = value;
					OnPropertyChanged(nameof(SelectedBin));
					BinSelectedAction(mSelectedBin);
				}
			}
		}

		/// <summary>
		/// LedsOn uses the bin's shelf height and bin height. It does nothing unless LEDs are
		/// enabled and hardware is present.
		/// </summary>
		private void LedLightSelectedBin()
		{
			if(mHardware != null && EnableLedOnForSelectedBin)
			{
				if(mSelectedBin != null)
				{
					mHardware.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, mSelectedBin.ShelfHeight, mSelectedBin.BinHeight));
				}
				else
				{
					mHardware.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(null));
				}
			}
		}

		/// <summary>
		/// The move needs hardware, a column, fetch enabled, and DoorIsOpen exactly false, so an
		/// unknown door state does not move the device. The result arrives asynchronously in
		/// OnMoveToSelectedColumnResult.
		/// </summary>
		private void MoveToSelectedColumn()
		{
			if (mHardware != null && mSelectedColumnDisplay != null && EnableFetchForSelectedColumn)
			{
				if (mDoorMonitor?.DoorIsOpen == false)
				{
					new BinFetcherWrapped(mDeviceInfo,
										  mHardware.RotaryControlInterface,
										  new BinFetcher.RotaryTambourBin(mSelectedColumnDisplay.StackAddress, mSelectedColumnDisplay.ColumnAddress, 0, 60),
										  OnMoveToSelectedColumnResult).Start();
				}
			}
		}

		/// <summary>
		/// A Normal result runs the ColumnFetchCompletedAction hook. Any other condition opens an
		/// error overlay, and exceptions are shown through the BinFetch location.
		/// </summary>
		protected virtual void OnMoveToSelectedColumnResult(ConditionInfo result)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetch, mDeviceInfo, () =>
			{
				if (result.Condition == ConditionCodes.Normal)
				{
					ColumnFetchCompletedAction();
				}
				else
				{
					new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
				}
			});
		}

		public ICommand EditBinCommand { get; }
		private void OnBinEditFinished(object x)
		{
			RefreshColumnDisplays();
		}

		/// <summary>
		/// In callback mode, edit just finishes the overlay. Otherwise the editor opens and the
		/// columns are reloaded when it closes.
		/// </summary>
		private void EditBinCommandExecute()
		{
			if (mSelectedBinCallback != null)
			{
				FinishCommandExecute();
			}
			else
			{
				new CompartmentEditRotaryTambourVM(mDeviceInfo, OnBinEditFinished, SelectedBin, mDeviceInfo.HardwareLayer?.HardwareInterface as RotaryTambourHardware, DisplayCache).Start();
			}
		}

		public ICommand CustomCommand { get; }

		private void OnDoorMonitorHardwareError(ConditionInfo info)
		{
			new ErrorMessageOverlayVM(info, mDeviceInfo).Launch();
		}

		private void OnDoorStateChanged(bool isOpen)
		{
			DoorIsClosed = !isOpen;
		}

		/// <summary>
		/// A change refreshes CanExecute across commands so door-dependent commands update.
		/// </summary>
		public bool DoorIsClosed
		{
			get
			{
				return mDoorIsClosed;
			}
			set
			{
				if (mDoorIsClosed != value)
				{
					mDoorIsClosed = value;
					mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
					OnPropertyChanged(nameof(DoorIsClosed));
				}
			}
		}

		public ICommand AddBinCommand { get; }
		private void OnBinAddFinished(object r)
		{
			RefreshColumnDisplays();
		}

		/// <summary>
		/// Same pattern as edit: callback mode finishes the overlay, otherwise BinAddVM opens and
		/// the columns are reloaded when it closes.
		/// </summary>
		private void AddBinCommandExecute()
		{
			if (mSelectedBinCallback != null)
			{
				FinishCommandExecute();
			}
			else
			{
				new BinAddVM(mDeviceInfo, SelectedBin, SelectedColumnDisplay, OnBinAddFinished).Start();
			}
		}

		public ICommand NextColumnCommand { get; }
		/// <summary>
		/// Wraps around. With 4 columns, index 3 goes to 0.
		/// </summary>
		private void NextColumnCommandExecute()
		{
			if (mSelectedColumnDisplayIndex == ColumnDisplays.Count - 1)
			{
				mSelectedColumnDisplayIndex = 0;
			}
			else
			{
				mSelectedColumnDisplayIndex++;
			}
			SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
		}

		public ICommand PreviousColumnCommand { get; }
		public List<LegendItem> Legend { get; }
		/// <summary>
		/// Wraps around. With 4 columns, index 0 goes to 3.
		/// </summary>
		private void PreviousColumnCommandExecute()
		{
			if (mSelectedColumnDisplayIndex == 0)
			{
				mSelectedColumnDisplayIndex = ColumnDisplays.Count - 1;
			}
			else
			{
				mSelectedColumnDisplayIndex--;
			}
			SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
		}


		/// <summary>
		/// Builds the columns from the inventory of the LockerHubToolListVM tool list manager.
		/// </summary>
		private void LoadTambourBins()
		{
			var toolListVM = mDeviceInfo.HardwareLayer?.ToolListManager as LockerHubToolListVM;
			ColumnDisplays = ColumnDisplay.RotaryTambourDisplayBuilder(Info, toolListVM.ToolInventory.ToList());
		}

		/// <summary>
		/// Rebuilds and repaints, then reselects the same index so the view stays on the same
		/// column after an edit or add.
		/// </summary>
		private void RefreshColumnDisplays()
		{
			LoadTambourBins();
			PaintColumnDisplayBackgrounds();
			SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
		}


		/// <summary>
		/// Reserved and free bins get their own brushes, and every other bin type is painted as
		/// inventory.
		/// </summary>
		private void PaintColumnDisplayBackgrounds()
		{
			foreach (var cd in ColumnDisplays)
			{
				foreach (var bd in cd.Bins)
				{
					if (bd.BinType == RotaryTambourBinTypes.ReservedSpace)
					{
						bd.BackgroundBrush = AbstractLegendManager.ReservedSpaceBrush;
					}
					else if (bd.BinType == RotaryTambourBinTypes.FreeSpace)
					{
						bd.BackgroundBrush = AbstractLegendManager.FreeSpaceBrush;
					}
					else
					{
						bd.BackgroundBrush = AbstractLegendManager.InventorySpaceBrush;
					}
				}
			}
		}

		/// <summary>
		/// Subclass hook called on each bin change and on Activate. The base only updates the LEDs.
		/// </summary>
		protected virtual void BinSelectedAction(BinDisplay selectedBin)
		{
			LedLightSelectedBin();
		}

		protected virtual void ColumnFetchCompletedAction()
		{

		}

		/// <summary>
		/// The defaults below disable the custom command, the extra-large option and the user
		/// option, and show the LED and move options.
		/// </summary>
		public virtual string CustomActionButtonText { get; }

		protected virtual bool CustomCommandCanExecute()
		{
			return false;
		}

		protected virtual void CustomCommandExecute()
		{

		}

		public virtual bool SupportsCommands => true;

		public virtual bool SupportsShowExtraLargeOption => false;

		public virtual bool ShowUserOption1 => false;

		/// <summary>
		/// There is no equality check, so OnUserOption1Changed runs on every assignment, even with
		/// an unchanged value.
		/// </summary>
		public bool UserOption1IsEnabled
		{
			get { return mUserOption1IsEnabled; }
			set
			{
				mUserOption1IsEnabled = value;
				OnUserOption1Changed();
				OnPropertyChanged(nameof(UserOption1IsEnabled));
			}
		}

		public virtual string UserOption1DisplayText => "";

		protected virtual void OnUserOption1Changed()
		{

		}

		public virtual bool ShowLedOption => true;

		public virtual bool ShowMoveToSelectedOption => true;
	}
}
