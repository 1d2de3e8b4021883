/*
 * Backs the overlay where one or more new bins are placed inside a chosen free-space gap of a
 * rotary column. The constructor copies the column's bins, puts the new bins where the gap was,
 * and sets up step commands for floor, height and count. Each command checks that the stack of new
 * bins still fits between the gap's floor and top, edits the shared BinDisplay objects in place,
 * and re-lights the LEDs at each bin's edges. A door monitor, when present, keeps DoorIsClosed
 * current. On finish the handlers are removed and the callback gets the new bins and column, or
 * nulls if cancelled.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
	public class NewBinDefineVM : AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
	{
		/// <summary>
		/// Caps the starting height of a fresh bin; a smaller gap gets the gap's full height
		/// instead.
		/// </summary>
		private const int DEFAULT_NEW_BIN_HEIGHT_INCHES = 10;

		private const int BIN_START_BIG_STEP = 5;

		private const int BIN_HEIGHT_BIG_STEP = 5;

		private const int NUM_BINS_BIG_STEP = 5;

		private readonly AbstractLegendManager mLegendManager;

		public ICommand BinFloorUpCommand { get; }

		public ICommand BinFloorDownCommand { get; }

		public ICommand BinFloorUpBigStepCommand { get; }

		public ICommand BinFloorDownBigStepCommand { get; }

		public ICommand BinHeightUpCommand { get; }

		public ICommand BinHeightDownCommand { get; }

		public ICommand BinHeightUpBigStepCommand { get; }

		public ICommand BinHeightDownBigStepCommand { get; }

		public bool SupportsMultipleBinCreate { get; }

		public ICommand BinMultipleUpCommand { get; }

		public ICommand BinMultipleDownCommand { get; }

		public ICommand BinMultipleUpBigStepCommand { get; }

		public ICommand BinMultipleDownBigStepCommand { get; }

		public ICommand OpenDoorCommand { get; }

		public ColumnDisplay SelectedColumnDisplay { get; }

		/// <summary>
		/// These are the same objects held in SelectedColumnDisplay.Bins, so shifting or resizing
		/// one here also changes what the column shows.
		/// </summary>
		private readonly List<BinDisplay> mCurrentAddingBins;

		private int mCurrentBinStart;

		/// <summary>
		/// The gap's top (floor plus height). No new bin may reach above it.
		/// </summary>
		private readonly int mMaximumBinRange;

		private readonly int mMinimumBinRange;

		private int mCurrentBinHeight;

		private int mCurrentNumBins = 1;

		/// <summary>
		/// Where the first new bin sits in SelectedColumnDisplay.Bins. Later new bins follow it in
		/// order, which is how count changes find the right slot to insert or remove.
		/// </summary>
		private readonly int mOriginalNewBinInsertIndex;

		private bool mDoorIsClosed = true;

		/// <summary>
		/// Stays null when the device is not a RotaryTambourHardware, and UpdateLedLights then does
		/// nothing.
		/// </summary>
		private readonly IRotaryTambourHAL mHardware;

		private OpenAndCloseDoorMonitor mDoorOpenAndCloseMonitor;

		private readonly IDeviceInfo mDeviceInfo;

		private readonly Action<List<BinDisplay>, ColumnDisplay> mCallback;

		public string TestInfo { get; }

		public NewBinDefineVM(IDeviceInfo deviceInfo, ColumnDisplay currentColumn, BinDisplay selectedFreeSpaceBinForAdd, bool supportMultipleBinCreate = true, Action<List<BinDisplay>, ColumnDisplay> callback = null, List<BinDisplay> startingNewBins = null)
			: base("*Select dimensions for new bin", deviceInfo)
		{
			// Only a free-space bin marks the gap the new bins must fit in.
			if (selectedFreeSpaceBinForAdd.BinType != RotaryTambourBinTypes.FreeSpace)
			{
				throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArguments, ConditionLocations.NewBinDefineVMConstructor, "selected bin should be type of free space"));
			}
			if (deviceInfo.HardwareLayer?.HardwareInterface is RotaryTambourHardware rotaryTambourHardware)
			{
				mHardware = rotaryTambourHardware.HardwareLayer;
				mDoorOpenAndCloseMonitor = rotaryTambourHardware.DoorController;
			}
			mDeviceInfo = deviceInfo;
			SupportsMultipleBinCreate = supportMultipleBinCreate;
			mCallback = callback;
			mMinimumBinRange = selectedFreeSpaceBinForAdd.ShelfHeight;
			mMaximumBinRange = selectedFreeSpaceBinForAdd.ShelfHeight + selectedFreeSpaceBinForAdd.BinHeight;
			mCurrentAddingBins = new List<BinDisplay>();
			// Example: a gap from 20 to 26 gives height 6, while a gap from 20 to 40 gives the cap
			// of 10.
			int newBinHeight = ((mMaximumBinRange - mMinimumBinRange >= DEFAULT_NEW_BIN_HEIGHT_INCHES) ? DEFAULT_NEW_BIN_HEIGHT_INCHES : (mMaximumBinRange - mMinimumBinRange));
			// Bins at the free-space bin's ShelfHeight are dropped, and the rest are copied so the
			// original column is left untouched. When the gap is the only bin at that height,
			// inserting at its old index puts the new bins exactly in its place.
			List<BinDisplay> bins = currentColumn.Bins.Where((BinDisplay b) => b.ShelfHeight != selectedFreeSpaceBinForAdd.ShelfHeight).Select((BinDisplay b) => new BinDisplay(b.StackAddress, b.ColumnAddress, b.ShelfHeight, b.BinHeight, b.BinType, b.BinSize)
			{
				BackgroundBrush = b.BackgroundBrush
			}).ToList();
			mOriginalNewBinInsertIndex = currentColumn.Bins.IndexOf(selectedFreeSpaceBinForAdd);
			if (startingNewBins == null || !startingNewBins.Any())
			{
				BinDisplay binDisplay = new BinDisplay(selectedFreeSpaceBinForAdd.StackAddress, selectedFreeSpaceBinForAdd.ColumnAddress, selectedFreeSpaceBinForAdd.ShelfHeight, newBinHeight, RotaryTambourBinTypes.NewOrSelected, selectedFreeSpaceBinForAdd.BinSize)
				{
					BackgroundBrush = AbstractLegendManager.NewOrSelectedBrush
				};
				bins.Insert(mOriginalNewBinInsertIndex, binDisplay);
				mCurrentAddingBins.Add(binDisplay);
				CurrentBinStart = binDisplay.ShelfHeight;
				CurrentBinHeight = binDisplay.BinHeight;
				// mCurrentNumBins already starts at 1, so the setter does nothing here. This
				// matters because the setter uses SelectedColumnDisplay, which has not been
				// created yet.
				CurrentNumBins = 1;
			}
			else
			{
				CurrentBinStart = startingNewBins[0].ShelfHeight;
				CurrentBinHeight = startingNewBins[0].BinHeight;
				// The field is set directly rather than through CurrentNumBins, because the setter
				// would add or remove bins. The loop counts the supplied bins back up while
				// inserting them one after another.
				mCurrentNumBins = 0;
				foreach (BinDisplay startingNewBin in startingNewBins)
				{
					mCurrentAddingBins.Add(startingNewBin);
					bins.Insert(mOriginalNewBinInsertIndex + mCurrentNumBins, startingNewBin);
					mCurrentNumBins++;
				}
			}
			mLegendManager = new BinAddLegendManager();
			mLegendManager.UpdateLegendForColumn(bins);
			Legend = mLegendManager.Legend;
			SelectedColumnDisplay = new ColumnDisplay(currentColumn.StackAddress, currentColumn.ColumnAddress, bins);
			if (mDoorOpenAndCloseMonitor != null)
			{
				mDoorOpenAndCloseMonitor.DoorStateChangedEvent += OnDoorStateChanged;
				mDoorOpenAndCloseMonitor.HardwareErrorEvent += OnDoorMonitorHardwareError;
				// An unknown door state (null) is treated as closed.
				DoorIsClosed = !mDoorOpenAndCloseMonitor.DoorIsOpen.GetValueOrDefault();
			}
			UpdateLedLights();
			BinFloorUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinFloorUpCommandExecute)
			{
				CanExecuteDelegate = (object x) => BinFloorAdjustCommandCanExecute(1),
				ExecuteDelegate = delegate
				{
					BinFloorAdjustCommandExecute(1);
				}
			};
			BinFloorUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinFloorUpBigStepExecute)
			{
				CanExecuteDelegate = (object x) => BinFloorAdjustCommandCanExecute(BIN_START_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinFloorAdjustCommandExecute(BIN_START_BIG_STEP);
				}
			};
			BinFloorDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinFloorDownCommand)
			{
				CanExecuteDelegate = (object x) => BinFloorAdjustCommandCanExecute(-1),
				ExecuteDelegate = delegate
				{
					BinFloorAdjustCommandExecute(-1);
				}
			};
			BinFloorDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinFloorDownBigStepCommand)
			{
				CanExecuteDelegate = (object x) => BinFloorAdjustCommandCanExecute(-BIN_START_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinFloorAdjustCommandExecute(-BIN_START_BIG_STEP);
				}
			};
			BinHeightUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinHeightAdjustUpCommand)
			{
				CanExecuteDelegate = (object x) => BinHeightAdjustCommandCanExecute(1),
				ExecuteDelegate = delegate
				{
					BinHeightAdjustCommandExecute(1);
				}
			};
			BinHeightUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinHeightAdjustUpBigStepCommand)
			{
				CanExecuteDelegate = (object x) => BinHeightAdjustCommandCanExecute(BIN_HEIGHT_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinHeightAdjustCommandExecute(BIN_HEIGHT_BIG_STEP);
				}
			};
			BinHeightDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinHeightAdjustDownCommand)
			{
				CanExecuteDelegate = (object x) => BinHeightAdjustCommandCanExecute(-1),
				ExecuteDelegate = delegate
				{
					BinHeightAdjustCommandExecute(-1);
				}
			};
			BinHeightDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinHeightAdjusDownBigStepCommand)
			{
				CanExecuteDelegate = (object x) => BinHeightAdjustCommandCanExecute(-BIN_HEIGHT_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinHeightAdjustCommandExecute(-BIN_HEIGHT_BIG_STEP);
				}
			};
			BinMultipleUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinMultipleAdjustUpCommand, HandlerType.Continuous)
			{
				CanExecuteDelegate = (object x) => BinMultipleAdjustCommandCanExecute(1),
				ExecuteDelegate = delegate
				{
					BinMultipleAdjustCommandExecute(1);
				}
			};
			BinMultipleUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinMultipleAdjustUpBigStepCommand, HandlerType.Continuous)
			{
				CanExecuteDelegate = (object x) => BinMultipleAdjustCommandCanExecute(NUM_BINS_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinMultipleAdjustCommandExecute(NUM_BINS_BIG_STEP);
				}
			};
			BinMultipleDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinMultipleAdjustDownCommand, HandlerType.Continuous)
			{
				CanExecuteDelegate = (object x) => BinMultipleAdjustCommandCanExecute(-1),
				ExecuteDelegate = delegate
				{
					BinMultipleAdjustCommandExecute(-1);
				}
			};
			BinMultipleDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.BinMultipleAdjustDownBigStepCommand, HandlerType.Continuous)
			{
				CanExecuteDelegate = (object x) => BinMultipleAdjustCommandCanExecute(-NUM_BINS_BIG_STEP),
				ExecuteDelegate = delegate
				{
					BinMultipleAdjustCommandExecute(-NUM_BINS_BIG_STEP);
				}
			};
			OpenDoorCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinDefineVMOpenDoorCommandExecute)
			{
				CanExecuteDelegate = (object x) => DoorIsClosed,
				ExecuteDelegate = delegate
				{
					OpenDoorCommandExecute();
				}
			};
			TestInfo = mDeviceInfo.IdAndTimeStamp(waitTillDeviceIsFound: true);
		}

		/// <summary>
		/// When the door is closed on rotary hardware, this starts a bin fetch for the selected
		/// column. Failures come back through OnBinFetcherResult.
		/// </summary>
		public override void Activate()
		{
			if (DoorIsClosed && mDeviceInfo.HardwareLayer?.HardwareInterface is RotaryTambourHardware rotaryTambourHardware)
			{
				new BinFetcherWrapped(mDeviceInfo, rotaryTambourHardware.HardwareLayer?.RotaryControlInterface, new BinFetcher.RotaryTambourBin(SelectedColumnDisplay.StackAddress, SelectedColumnDisplay.ColumnAddress, 0, 60), OnBinFetcherResult).Start();
			}
		}

		private void OnBinFetcherResult(ConditionInfo result)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.NewBinDefineVMOnBinFetcherResult, mDeviceInfo, delegate
			{
				if (result.Condition != ConditionCodes.Success)
				{
					new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
				}
			});
		}

		private void OnDoorMonitorHardwareError(ConditionInfo info)
		{
			new ErrorMessageOverlayVM(info, mDeviceInfo).Launch();
		}

		private void OnDoorStateChanged(bool isOpen)
		{
			DoorIsClosed = !isOpen;
		}

		protected override bool FinishCommandCanExecute()
		{
			return true;
		}

		protected override void OnFinished()
		{
			base.OnFinished();
			if (mDoorOpenAndCloseMonitor != null)
			{
				mDoorOpenAndCloseMonitor.DoorStateChangedEvent -= OnDoorStateChanged;
				mDoorOpenAndCloseMonitor.HardwareErrorEvent -= OnDoorMonitorHardwareError;
				mDoorOpenAndCloseMonitor = null;
			}
			// A cancelled overlay reports nulls, so the caller can tell it apart from a finished
			// one.
			if (base.FinishType.IsCancelled())
			{
				mCallback?.Invoke(null, null);
			}
			else
			{
				mCallback?.Invoke(mCurrentAddingBins, SelectedColumnDisplay);
			}
		}

		public int CurrentBinStart
		{
			get
			{
				return mCurrentBinStart;
			}
			set
			{
				mCurrentBinStart = value;
				OnPropertyChanged("CurrentBinStart");
			}
		}

		/// <summary>
		/// The whole run of new bins must fit: it starts at or above the gap's floor and binStart +
		/// height × count stays within the top. Example: for a gap 20–30 with 2 bins of height 5, a
		/// start of 20 passes (30), while 21 fails (31).
		/// </summary>
		private bool ProposedBinStartIsValid(int binStart)
		{
			if (binStart >= mMinimumBinRange)
			{
				return binStart + CurrentBinHeight * CurrentNumBins <= mMaximumBinRange;
			}
			return false;
		}

		private bool BinFloorAdjustCommandCanExecute(int stepSize)
		{
			return ProposedBinStartIsValid(CurrentBinStart + stepSize);
		}

		private void BinFloorAdjustCommandExecute(int stepSize)
		{
			// The check runs again because Execute can be reached without going through CanExecute
			// first.
			if (BinFloorAdjustCommandCanExecute(stepSize))
			{
				CurrentBinStart += stepSize;
				foreach (BinDisplay addingBin in mCurrentAddingBins)
				{
					addingBin.ShelfHeight += stepSize;
				}
				UpdateLedLights();
			}
		}

		public int CurrentBinHeight
		{
			get
			{
				return mCurrentBinHeight;
			}
			set
			{
				mCurrentBinHeight = value;
				OnPropertyChanged("CurrentBinHeight");
			}
		}

		private bool ProposedBinHeightIsValid(int binHeight)
		{
			// No bin may be shorter than 2, and all bins at the new height must still fit under
			// the gap's top.
			if (binHeight >= 2)
			{
				return CurrentBinStart + binHeight * CurrentNumBins <= mMaximumBinRange;
			}
			return false;
		}

		private bool BinHeightAdjustCommandCanExecute(int stepSize)
		{
			return ProposedBinHeightIsValid(CurrentBinHeight + stepSize);
		}

		private void BinHeightAdjustCommandExecute(int stepSize)
		{
			if (BinHeightAdjustCommandCanExecute(stepSize))
			{
				CurrentBinHeight += stepSize;
				int shelfOffset = 0;
				// Bin i moves up by i × step and every bin grows by step, so the bins stay stacked
				// with no gaps or overlap. Example: bins at 20 and 24, both height 4, with step
				// +1, become 20 and 25, both height 5.
				foreach (BinDisplay addingBin in mCurrentAddingBins)
				{
					addingBin.ShelfHeight += shelfOffset;
					shelfOffset += stepSize;
					addingBin.BinHeight += stepSize;
				}
				UpdateLedLights();
			}
		}

		public int CurrentNumBins
		{
			get
			{
				return mCurrentNumBins;
			}
			set
			{
				if (mCurrentNumBins != value)
				{
					// Each added bin sits directly on top of the last new bin, at the current
					// height, and is inserted into the column just after the other new bins.
					while (mCurrentNumBins < value)
					{
						BinDisplay lastBin = mCurrentAddingBins.Last();
						BinDisplay nextBin = new BinDisplay(lastBin.StackAddress, lastBin.ColumnAddress, lastBin.ShelfHeight + lastBin.BinHeight, CurrentBinHeight, useSlotInfo: false)
						{
							BackgroundBrush = AbstractLegendManager.NewOrSelectedBrush,
							BinType = RotaryTambourBinTypes.NewOrSelected
						};
						mCurrentAddingBins.Add(nextBin);
						SelectedColumnDisplay.Bins.Insert(mOriginalNewBinInsertIndex + mCurrentNumBins, nextBin);
						mCurrentNumBins++;
					}
					// Bins are removed from the end, so the first new bin is never taken away by
					// this loop.
					while (mCurrentNumBins > value)
					{
						mCurrentAddingBins.RemoveAt(mCurrentAddingBins.Count - 1);
						SelectedColumnDisplay.Bins.RemoveAt(mOriginalNewBinInsertIndex + mCurrentNumBins - 1);
						mCurrentNumBins--;
					}
					OnPropertyChanged("CurrentNumBins");
					UpdateLedLights();
				}
			}
		}

		private bool ProposedNumBinsIsValid(int numBins)
		{
			// At least one bin, and count × CurrentBinHeight measured from CurrentBinStart must
			// fit under the gap's top.
			if (numBins > 0)
			{
				return CurrentBinStart + CurrentBinHeight * numBins <= mMaximumBinRange;
			}
			return false;
		}

		private bool BinMultipleAdjustCommandCanExecute(int stepSize)
		{
			// When multiple-bin creation is off, all four count commands stay disabled.
			if (SupportsMultipleBinCreate)
			{
				return ProposedNumBinsIsValid(CurrentNumBins + stepSize);
			}
			return false;
		}

		private void BinMultipleAdjustCommandExecute(int stepSize)
		{
			if (BinMultipleAdjustCommandCanExecute(stepSize))
			{
				CurrentNumBins += stepSize;
			}
		}

		/// <summary>
		/// Lights two LEDs for each new bin, one at its bottom edge and one at its top edge, and
		/// sends them as one LedsOnCommand.
		/// </summary>
		private void UpdateLedLights()
		{
			if (mHardware != null)
			{
				List<int> slotsToLight = new List<int>();
				foreach (BinDisplay addingBin in mCurrentAddingBins)
				{
					// The bottom slot is ShelfHeight × 2 − 1, except at height 0, which maps to
					// slot 0. Example: shelf 10 gives slot 19.
					int binBottomSlot = addingBin.ShelfHeight * 2;
					if (binBottomSlot != 0)
					{
						binBottomSlot--;
					}
					slotsToLight.Add(binBottomSlot);
					// The top slot comes out as (ShelfHeight + BinHeight) × 2 − 1 on either
					// branch. Example: shelf 10, height 5 gives slot 29. It is only added when it
					// falls below TOTAL_LED_BITS.
					int binTopSlot = (addingBin.ShelfHeight + addingBin.BinHeight) * 2;
					if (binTopSlot == LedsOnCommand.TOTAL_LED_BITS)
					{
						binTopSlot--;
					}
					else
					{
						binTopSlot--;
					}
					if (binTopSlot < LedsOnCommand.TOTAL_LED_BITS)
					{
						slotsToLight.Add(binTopSlot);
					}
				}
				mHardware.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, slotsToLight));
			}
		}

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
					// Refreshing here lets commands such as OpenDoorCommand, which is enabled only
					// while closed, re-check themselves on every door change.
					mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
					OnPropertyChanged("DoorIsClosed");
				}
			}
		}

		public List<LegendItem> Legend { get; }

		public BinDisplay SelectedBin { get; set; }

		private void OpenDoorCommandExecute()
		{
			// Does nothing when there is no door monitor.
			mDoorOpenAndCloseMonitor?.OpenDoor();
		}
	}
}
