/*
 * Builds the view model for the summary overlay of a locker session. The constructor counts the
 * tools issued and returned in the update list and loads display rows from the database into
 * issued, returned and still-outstanding lists. It then picks a background brush and a starting
 * filter and wires two commands. A countdown, started on activation and reloaded on user input,
 * ends the screen with a Timeout response when it reaches zero. Any response stops the timer,
 * closes the overlay and passes the response to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Common.Timers;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
	public enum LockerSummaryScreenResponses
	{
		Close,
		ConfirmIssued,
		OpenDoorConfirmIssued,
		OpenDoorConfirmReturn,
		ContinueToIssuePane,
		OpenDoorConfirmAuditPass,
		OpenDoorConfirmAuditFail,
		Timeout,
		Rescan,
		Back
	}

	public enum LockerSummaryScreenFilterSelect
	{
		CurrentSessionIssued,
		CurrentSessionReturned,
		RemainingIssuedTools
	}

	public class LockerSummaryDisplayVM : AbstractOverlayVM, IToolGridDevice, IFilteredDataGridColumns
	{
		/// <summary>
		/// The timer tick decrements this count under mTimerLockObject, and the same lock guards
		/// the creation and disposal of mTimeoutTimer.
		/// </summary>
		private int mTimeoutSecsLeft;
		private readonly object mTimerLockObject = new object();
		private Func<string> mPrimaryHeaderGetter;
		private LockerSummaryScreenFilterSelect mSelectedFilterMode;
		private Action<LockerSummaryScreenResponses> mCallback;
		private ICollectionView mIssuedView;
		private ICollectionView mReturnedView;
		private ICollectionView mStillOutView;

		public ICommand UserResponseCommand { get; }
		public ICommand UserFilterSelectCommand { get; }
		public int IssuedCount { get; }
		public int ReturnCount { get; }
		public int TotalOutstandingForUserCount { get; }
		public Brush TotalOutstandingBackgroundBrush { get; }

		public int TimeoutSecsLeft 
		{
			get { return mTimeoutSecsLeft; }
			set
			{
				mTimeoutSecsLeft = value;
				OnPropertyChanged(nameof(TimeoutSecsLeft));
			}
		}

		public string PrimaryHeader => mPrimaryHeaderGetter();

		public bool EmphasizeLocationDisplay => false;

		private const int TIMEOUT_VALUE_RELOAD_SECS = 10;
		private PeriodicTimer mTimeoutTimer;
		public bool IsFilterVisible => false;
		public ICollectionView ActiveView { get; protected set; }

		public LockerSummaryScreenFilterSelect SelectedFilterMode
		{
			get { return mSelectedFilterMode; }
			set
			{
				mSelectedFilterMode = value;
				// Each mode maps to one of the three views built in the constructor. A value
				// outside the enum, such as one cast from a command parameter, throws
				// NotImplementedException.
				switch (value)
				{
					case LockerSummaryScreenFilterSelect.CurrentSessionIssued:
						ActiveView = mIssuedView;
						break;
					case LockerSummaryScreenFilterSelect.CurrentSessionReturned:
						ActiveView = mReturnedView;
						break;
					case LockerSummaryScreenFilterSelect.RemainingIssuedTools:
						ActiveView = mStillOutView;
						break;
					default:
						throw new NotImplementedException();
				}
				OnPropertyChanged(nameof(SelectedFilterMode));
				OnPropertyChanged(nameof(ActiveView));
			}
		}

		private void TimerStart(int seconds)
		{
			lock (mTimerLockObject)
			{
				// Any running countdown is stopped first. In audit mode no timer is started, so an
				// audit summary never ends by timeout.
				mTimeoutTimer?.Stop();
				if (!IsAuditMode)
				{
					TimeoutSecsLeft = seconds;
					if (mTimeoutTimer == null)
					{
						// The tick runs every 1000 ms. After Activate sets 5 seconds, the fifth
						// tick brings the count to 0 and sends a Timeout response. Later calls
						// reuse the same timer and restart its period with Reset.
						mTimeoutTimer = new PeriodicTimer(() =>
						{
							lock (mTimerLockObject)
							{
								--TimeoutSecsLeft;
							}
							if (TimeoutSecsLeft == 0)
							{
								UserResponseCommandExecute(LockerSummaryScreenResponses.Timeout);
							}
						}, 1000);
						mTimeoutTimer.Start();
					}
					else
					{
						mTimeoutTimer.Reset(1000);
					}
				}
			}
		}

		public bool IsAuditMode { get; }

		public string AuditModeInstructions { get; }

		public bool EnableRescan { get; }

		public LockerSummaryDisplayVM(IDeviceInfo info, List<WcfToolChangeUpdate> theUpdate, Action<LockerSummaryScreenResponses> callback, bool isAuditMode = false, bool isAuditPrematureClose = false)
			: base(info)
		{
			// A premature close during an audit disables rescan and shows the closed-too-early
			// text. Every other case allows rescan.
			IsAuditMode = isAuditMode;
			if (isAuditMode && isAuditPrematureClose)
			{
				EnableRescan = false;
				AuditModeInstructions = GUIStrings.AuditDoorClosedTooEarly + "\n" + GUIStrings.AuditDoorClosedEarlyUserOptions;
			}
			else
			{
				EnableRescan = true;
				AuditModeInstructions = GUIStrings.AuditToolsIssuedOrReturned + "\n" + GUIStrings.InvalidatesAuditConfirmations + "\n"
										+ GUIStrings.AuditToolsIssuedOrReturnedUserOptions;
			}
			// Entries with no IssuedToolChange count as neither issued nor returned. An entry with
			// both quantities positive counts in both totals.
			IssuedCount = theUpdate.Count(t =>
			{
				var x = t.IssuedToolChange;
				return x != null && x.QuantityToIssue > 0;
			});
			ReturnCount = theUpdate.Count(t =>
			{
				var x = t.IssuedToolChange;
				return x != null && x.QuantityToReturn > 0;
			});

			var issuedToolsList = new List<ToolDisplay>();
			var returnedToolsList = new List<ToolDisplay>();
			var stillOutstandingToolsList = new List<ToolDisplay>();

			using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				var toolDisplayCache = new ToolDisplayCache(conn, Info.UserDefinedFieldCache);
				mPrimaryHeaderGetter = toolDisplayCache.PrimaryHeaderGetter;
				var toolDisplayGetter = new ToolDisplayGetter(conn, toolDisplayCache, Info.UserDefinedFieldCache);

				foreach (var update in theUpdate.Where(t =>
				{
					var x = t.IssuedToolChange;
					return x != null && x.QuantityToIssue > 0;
				}))
				{
					ToolDisplay td = toolDisplayGetter.GetByPrimaryKey(update.Id);
					// Each issued display row is updated with the current employee and the event
					// info before it is listed.
					td.IssueOne(info.CurrentEmployee, info.EventInfo);
					issuedToolsList.Add(td);
				}
				foreach (var update in theUpdate.Where(t =>
				{
					var x = t.IssuedToolChange;
					return x != null && x.QuantityToReturn > 0;
				}))
				{
					returnedToolsList.Add(toolDisplayGetter.GetByPrimaryKey(update.Id));
				}

				IssuedToolDb db = new IssuedToolDb(conn);
				var listOfIssuedTools = db.GetListOfAllIssuedToEmployee(Info.CurrentEmployee.Id);
				// Still-outstanding tools are those the database lists as issued to the employee,
				// minus any returned this session, plus this session's issues. For example, with A
				// and B on record, B returned and C issued, the list is A, C.
				foreach (var prevIssued in listOfIssuedTools)
				{
					if (!returnedToolsList.Any(t => t.Id == prevIssued.ToolId))
					{
						stillOutstandingToolsList.Add(toolDisplayGetter.GetByPrimaryKey(prevIssued.ToolId));
					}
				}

				stillOutstandingToolsList.AddRange(issuedToolsList);
			}

			string brushResource;
			// The first matching rule sets the brush. Any alerted tool that is not managed out of
			// the box gives the alert brush, and any other unmanaged tool gives the warning brush.
			// A list of only managed tools gives the managed-out brush, and an empty list gives
			// the okay brush. FindResource throws if the key is missing.
			if (stillOutstandingToolsList.Any(t => t.IsStatusAlerted && !t.IsManagedOutOfBox))
			{
				brushResource = "StdAlertBrush";
			}
			else if (stillOutstandingToolsList.Any(t => !t.IsManagedOutOfBox))
			{
				brushResource = "StdWarningBrush";
			}
			else if (stillOutstandingToolsList.Count > 0)
			{
				brushResource = "StdMgdOutBrush";
			}
			else
			{
				brushResource = "StdOkayBrush";
			}
			TotalOutstandingBackgroundBrush = (Brush)Application.Current.FindResource(brushResource);

			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				// The filter selection below reads these views, so they are created before it.
				mReturnedView = CollectionViewSource.GetDefaultView(returnedToolsList);
				mIssuedView = CollectionViewSource.GetDefaultView(issuedToolsList);
				mStillOutView = CollectionViewSource.GetDefaultView(stillOutstandingToolsList);
			});

			TotalOutstandingForUserCount = stillOutstandingToolsList.Count;

			// The starting filter prefers this session's issues, then its returns, then
			// outstanding tools outside audit mode. With nothing to show, or in audit mode with
			// only outstanding tools, it falls back to the issued view.
			if (IssuedCount > 0)
			{
				SelectedFilterMode = LockerSummaryScreenFilterSelect.CurrentSessionIssued;
			}
			else if (ReturnCount > 0)
			{
				SelectedFilterMode = LockerSummaryScreenFilterSelect.CurrentSessionReturned;
			}
			else if (TotalOutstandingForUserCount > 0 && !IsAuditMode)
			{
				SelectedFilterMode = LockerSummaryScreenFilterSelect.RemainingIssuedTools;
			}
			else
			{
				SelectedFilterMode = LockerSummaryScreenFilterSelect.CurrentSessionIssued;
			}
			mCallback = callback;

			UserResponseCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.buttonClick)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => UserResponseCommandExecute((LockerSummaryScreenResponses)x),
				};
			UserFilterSelectCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.filterSelectButtonClick)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => UserFilterSelectCommandExecute((LockerSummaryScreenFilterSelect)x),
			};
		}

		public void ResetTimer()
		{
			Log.Write("User input");
			TimerStart(TIMEOUT_VALUE_RELOAD_SECS);
		}

		public override void Activate()
		{
			// Activation starts a shorter 5-second countdown than the 10 seconds that ResetTimer
			// reloads.
			TimerStart(5);
		}

		private void UserResponseCommandExecute(LockerSummaryScreenResponses response)
		{
			Log.Write("User input " + response);
			lock (mTimerLockObject)
			{
				if (mTimeoutTimer != null)
				{
					mTimeoutTimer.Dispose();
					mTimeoutTimer = null;
				}
			}
			// The callback is cleared after its first call, so any later response does not invoke
			// it again.
			OnFinished();
			mCallback?.Invoke(response);
			mCallback = null;
		}

		private void UserFilterSelectCommandExecute(LockerSummaryScreenFilterSelect selection)
		{
			Log.Write("User input " + selection);
			SelectedFilterMode = selection;
		}
	}
}
