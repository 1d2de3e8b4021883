/*
 * Runs a toolbox drawer audit. It refuses to start while any drawer is untrained, flags drawers
 * with a bad scan using sound cues, and then reacts to drawer open and close events. Each opening
 * starts a chain of confirmation prompts built from the audit list, and their event logs replace
 * earlier ones for that drawer. Completion needs four things: the drawer closed, tool detection
 * finished with no tool issued or returned, no prompt pending, and every drawer scanned good. Only
 * then are all collected logs saved and the callback given true; cancelling reports false, and the
 * callback fires at most once.
 */
namespace ToolControlDevice.Hardware.Toolbox.Audit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using Common;
	using ToolControl.Database.DisplayClasses;
	using ToolControl.Database.Update;
	using ToolControlDevice.Audit;
	using ToolControlDevice.StateManagers;
	using ToolControlGUI.Shared;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlSystem.Enums;
	using ToolControlSystem.Wcf;
	using GuiShared;
	using GuiShared.Device.Hardware;
	using GuiShared.ViewModels;
	using ToolControlDevice.Hardware.Toolbox;
	using ToolControlGUI.Tools;

    public class ToolboxAuditVM : AbstractOverlayVM
	{
		/// <summary>
		/// Cancel ends the audit as failed, so no event logs are saved on this path.
		/// </summary>
		protected void CancelCommandExecute()
		{
			AuditFinished(false);
		}

		public ToolboxAuditVM(IDeviceInfo deviceInfo, bool startWithAllBadDrawerScans, Action<bool> allDrawersAuditedCallback, List<AuditScreenObject> auditsInExecutionOrder)
			: base(deviceInfo)
		{
			mDeviceInfo = deviceInfo;
			mStartWithAllBadDrawerScans = startWithAllBadDrawerScans;
			mAllDrawersAuditedCallback = allDrawersAuditedCallback;
			mAuditsInExecutionOrder = auditsInExecutionOrder;
			// Cancelling after the audit has already finished only writes a log line, because
			// AuditFinished then finds the callback cleared.
			CancelCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ToolboxAuditCancelCommandCanExecute, HandlerType.CommandCanExecute)
			{
				// Always allow cancelling.
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelCommandExecute()
			};
		}

		public override void Activate()
		{
			// Any untrained drawer ends the audit at once with false, returning before either
			// event handler is attached.
			if (!HardwareMonitor.DrawerStates.All(x => x.IsTrained))
			{
				Log.Write("Cancelling audit because of untrained drawer(s)");
				new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.UntrainedDrawer, Info).Launch();
				AuditFinished(false);
				return;
			}
			// With all scans forced bad, every drawer has to be reopened and audited again, and
			// one plural cue replaces the per-drawer cues.
			if (mStartWithAllBadDrawerScans)
			{
				foreach (var drawerState in HardwareMonitor.DrawerStates)
				{
					drawerState.IsGoodScan = false;
					drawerState.Refresh();
				}

				Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BadDrawerScan_RedundantPluralCue));
			}
			else
			{
				// Pairs each drawer state with its zero-based index and keeps the bad ones; the
				// cue is offset from BadScanDrawer1 by that index, so the third drawer (index 2)
				// plays BadScanDrawer1 + 2.
				foreach (var drawerindex in HardwareMonitor.DrawerStates.Select((dwrstate, idx) => (dwrstate, idx)).Where(x => !x.dwrstate.IsGoodScan).Select(x => x.idx))
				{
					Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BadScanDrawer1 + drawerindex));
				}
			}

			// Handlers are attached only after the initial drawer states are set, and OnFinished
			// detaches both.
			Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionDataProcessed);
			HardwareInterface.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
			base.Activate();
		}

		protected override void OnFinished()
		{
			Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessed);
			HardwareInterface.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
			base.OnFinished();
		}

		private void OnToolDetectionDataProcessed(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData data)
		{
			mToolDetectionData = data;
			lock (mDrawerAuditStatusLockObject)
			{
				mIsToolDetectionDataProcessed = true;
				CheckForAllDrawersComplete();
			}
		}

		private void OnDrawerStateChanged(DrawerStateChangeData drawerData)
		{
			// The body runs through ExceptionDisplayHandler under this condition location, and
			// every state change happens under the drawer status lock.
			Action processor = () =>
			{
				lock (mDrawerAuditStatusLockObject)
				{
					// Drawer re-opened
					if (drawerData.IsOpen)
					{
						// Opening a drawer clears both completion conditions until it closes again
						// and tool detection reports anew.
						mDrawerClosed = false;
						mIsToolDetectionDataProcessed = false;
						// A prompt still open for another drawer is closed; if Close returns true,
						// that earlier drawer is marked bad so it must be audited again
						// (DrawerNumber is one-based, hence minus one). On the first open the
						// prompt is null, so the earlier data is never read.
						if (mCurrentConfirmation != null && drawerData.DrawerNumber != mDrawerStateChangedData.DrawerNumber)
						{
							if (mCurrentConfirmation.Close())
							{
								HardwareMonitor.DrawerStates[mDrawerStateChangedData.DrawerNumber - 1].IsGoodScan = false;
								HardwareMonitor.DrawerStates[mDrawerStateChangedData.DrawerNumber - 1].Refresh();
							}

							mCurrentConfirmation = null;
						}

						mDrawerStateChangedData = drawerData;
						// A fresh queue of all audits starts unless a prompt is still running for
						// this same drawer; in that case the prompt and queue carry on.
						if (mCurrentConfirmation == null)
						{
							mAuditQueue = new Queue<AuditScreenObject>(mAuditsInExecutionOrder);
							LaunchNextConfirmationPrompt();
						}
					}
					// Drawer closed
					else
					{
						mDrawerClosed = true;
						// Closing ends the prompt chain only when the current prompt may be
						// assumed confirmed and no audits remain queued; otherwise completion
						// waits for the prompt callback.
						if (mCurrentConfirmation?.CanAssumeConfirm == true && mAuditQueue.Count == 0)
						{
							mCurrentConfirmation.Close();
							mCurrentConfirmation = null;
							CheckForAllDrawersComplete();
						}
					}
				}
			};

			GuiShared.ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolboxAuditDrawerStateChanged, Info, processor);
		}

		private void LaunchNextConfirmationPrompt()
		{
			// An empty queue means this drawer's prompts are done, so the completion check runs.
			if (mAuditQueue.Count == 0)
			{
				mCurrentConfirmation = null;
				CheckForAllDrawersComplete();
				return;
			}
			var currentAudit = mAuditQueue.Dequeue();
			// Drops this audit's earlier logs for the drawer, so a re-audit replaces them instead
			// of adding duplicates.
			currentAudit.Eventlogs.RemoveAll(x => x.Drawer == mDrawerStateChangedData.DrawerNumber);

			// The prompt hands its events to this callback, which appends them and launches the
			// next audit, so prompts run one after another until the queue is empty. The lock is
			// re-entrant, so a call on a thread that already holds it does not block.
			var auditConfirmCallback = new Action<List<WcfEventLog>>(evts =>
			{
				lock (mDrawerAuditStatusLockObject)
				{
					if (evts?.Count > 0)
					{
						currentAudit.Eventlogs.AddRange(evts);
					}
					LaunchNextConfirmationPrompt();
				}
			});

			if (currentAudit.AuditType.IsIndividualToolConfirmation(mDeviceInfo.DeviceLocation.LocationType))
			{
                mCurrentConfirmation = new AuditToolConfirm(mDeviceInfo, auditConfirmCallback, mDrawerStateChangedData.DrawerNumber,
                    currentAudit.AuditType, ToolListManager.Tools);
			}
			else
			{
				// Assume-confirm is offered only while the drawer is open, the audit type allows
				// it at this location type, and this is the last queued audit, matching the
				// close-time check in OnDrawerStateChanged.
				mCurrentConfirmation = new AuditDrawerConfirm(mDeviceInfo, auditConfirmCallback, mDrawerStateChangedData.DrawerNumber,
					currentAudit.AuditType, !mDrawerClosed && currentAudit.AuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) && mAuditQueue.Count() == 0 );
			}

			mCurrentConfirmation.Start();
		}

		/// <summary>
		/// If both the drawer is closed and the tool detection has completed, it's finally time to check
		/// if the process is complete.
		/// </summary>
		private void CheckForAllDrawersComplete()
		{
			lock (mDrawerAuditStatusLockObject)
			{
				if (mDrawerClosed && mIsToolDetectionDataProcessed)
				{
					// A tool issued or returned in the audited drawer marks that drawer bad and
					// plays its cue, and the audit keeps running.
					if (mToolDetectionData?.ToolIssuedOrReturned == true)
					{
						var drawerIndex = mToolDetectionData.Drawer - 1;
						HardwareMonitor.DrawerStates[drawerIndex].IsGoodScan = false;
						HardwareMonitor.DrawerStates[drawerIndex].Refresh();
						Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BadScanDrawer1 + drawerIndex));
						return;
					}

					// Only display all drawers scanned screen if all drawer states are good after we're done checking for tool removal and for the manual comfirmation screens
					if (mCurrentConfirmation == null && HardwareMonitor.DrawerStates.All(x => x.IsGoodScan))
					{
						AuditFinished(true);
					}
				}
			}
		}

		/// <summary>
		/// The callback field doubles as the finished marker. The first call saves logs (on success
		/// only) and invokes it, then clears it so any later call only logs.
		/// </summary>
		private void AuditFinished(bool success)
		{
			lock (mAllDrawersAuditedCallbackLockObject)
			{
				if (mAllDrawersAuditedCallback != null)
				{
					if (success)
					{
						mDeviceInfo.SaveEventLogsToDatabase(mAuditsInExecutionOrder
							.SelectMany(x => x.Eventlogs)
							.ToList());
					}

					mAllDrawersAuditedCallback?.Invoke(success);
					mAllDrawersAuditedCallback = null;
				}
				else
				{
					Log.Write(Log.Type.CRITICAL, "Already finished, skipping events/calback");
				}
			}
		}

		public ICommand CancelCommand { get; }

		/// <summary>
		/// Null once the audit has finished.
		/// </summary>
		private Action<bool> mAllDrawersAuditedCallback;

		/// <summary>
		/// Data of the most recently opened drawer; the prompts and the log removal use its drawer
		/// number.
		/// </summary>
		private DrawerStateChangeData mDrawerStateChangedData;
		private Queue<AuditScreenObject> mAuditQueue;
		private ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData mToolDetectionData;
		/// <summary>
		/// Both flags must be true before CheckForAllDrawersComplete looks any further.
		/// </summary>
		private bool mDrawerClosed;
		private bool mIsToolDetectionDataProcessed;

		/// <summary>
		/// Prompt now shown, or null when none is pending.
		/// </summary>
		private IAuditConfirmation mCurrentConfirmation;

		private readonly IDeviceInfo mDeviceInfo;
		private readonly bool mStartWithAllBadDrawerScans;
		private readonly List<AuditScreenObject> mAuditsInExecutionOrder;

		private IStateManager HardwareLayer => mDeviceInfo.HardwareLayer;
		/// <summary>
		/// These use as and give null when the layer is of another type, whereas HardwareInterface
		/// uses hard casts that throw instead.
		/// </summary>
		public AbstractToolDisplayListVM ToolListManager => HardwareLayer.ToolListManager as AbstractToolDisplayListVM;
		public DrawerStateMonitor HardwareMonitor => HardwareLayer.HardwareMonitor as DrawerStateMonitor;
		private ToolboxHardware HardwareInterface => (ToolboxHardware)((ToolboxStateManager)HardwareLayer).HardwareInterface;

		private readonly object mAllDrawersAuditedCallbackLockObject = new object();
		private readonly object mDrawerAuditStatusLockObject = new object();
	}
}
