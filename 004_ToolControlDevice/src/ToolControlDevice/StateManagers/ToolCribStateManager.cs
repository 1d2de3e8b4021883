/*
 * Runs the tool crib device screen. It acts as its own main screen and moves CurrentScreenManager
 * between itself, an employee session manager, an admin mode manager and a different-device tool
 * handler. Badge scans from UserScanReceivedEvent are looked up in the database. Depending on
 * login state, NoAttendantMode and permissions, a scan starts either an attendant login (license
 * check, then AttendantEmployeeUpdate) or a session (work location selection, then StartSession
 * and SessionEmployeeUpdated). Tool barcode scans from ProcessedScanEvent open a commit tool
 * overlay or hand the tool to a different-device handler. Child managers sit in Lazy fields that
 * Reset methods replace, so a fresh instance is built on next access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Windows;
using System.Windows.Input;
using ToolControlGUI.HardwareInterfaces;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.ToolCrib;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Licensing;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.TrackingBags;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database.Update;
using ToolControlGUI.ToolCrib.Signatures;
using System.Data.Common;
using Common.Timers;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;

using GuiShared.Device;
using GuiShared.Device.Hardware;
using GuiShared.Device.Login;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;

using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using DataTable = System.Data.DataTable;
using DataTableReader = System.Data.DataTableReader;
using ToolControlGUI.ToolCrib;
using ToolControlDevice.StateManagers;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlDevice.StateManagers
{
	public class ToolCribStateManager : NotifyPropertyChangedBase, ToolControlDevice.ToolCrib.IToolCribScreenManager, IStateManager, GuiShared.Device.IStateManagerBase, IDisposable, IToolCribStateManager
	{
		/// <summary>
		/// Guards mExistingProcessScanLaunchedToolDetails. The processed scan handler replaces it
		/// on a background task, and the overlay's Finished handler clears it.
		/// </summary>
		private readonly object mExistingProcessScanLaunchedToolDetailsLock = new object();
		/// <summary>
		/// OnUserScanEvent holds this lock only while it checks and sets mUserScanActive.
		/// OnProcessedScanEvent holds it for its whole body, so the two never touch that state at
		/// the same time.
		/// </summary>
		private readonly object mUserScanLock = new object();

		#region Variables

		private readonly IDeviceInfo mDeviceInfo;
		/// <summary>
		/// Set before the background service logout starts and cleared in its finally block. Badge
		/// scans seen while it is true are refused with a sound. It is volatile because the
		/// background task writes it and the scan handler reads it.
		/// </summary>
		private volatile bool mServiceLoggingOut;
		/// <summary>
		/// Last version reported by SoftwareUpdatePendingEvent. It is kept so a declined update can
		/// be offered again at logout or session end. Null or empty means no update is pending.
		/// </summary>
		private string mSoftwareUpdatePending;

		// Storage
		private Lazy<ToolControlGUI.Tools.AbstractToolDisplayListVM> mToolListManager = null;
		/// <summary>
		/// Commit tool overlay opened by the latest tool scan, or null once it finishes. A later
		/// scan reads it to decide whether to close, keep or replace the overlay.
		/// </summary>
		private ToolControlGUI.Tools.CommitToolOverlayVM mExistingProcessScanLaunchedToolDetails;
		/// <summary>
		/// Backing field for CurrentScreenManager. It equals this while the main crib screen is
		/// shown.
		/// </summary>
		private ToolControlDevice.ToolCrib.IToolCribScreenManager mCurrentScreenManager;

		#endregion

		#region Events

		public System.Windows.Input.ICommand AttendantLogoutCommand { get; }

		public System.Windows.Input.ICommand EmployeeRequestLogoutCommand { get; }

		public System.Windows.Input.ICommand AdminModeCommand { get; }

		public System.Windows.Input.ICommand ImportToolsCommand { get; }

		public System.Windows.Input.ICommand DiagnosticsCommand { get; }

		public System.Windows.Input.ICommand TrackingBagsEditorCommand { get; }

		public System.Windows.Input.ICommand MenuCommand { get; }
		#endregion

		#region Properties

		//to support restarting tool list on employee login
		public IAbstractToolInventoryListVM ToolListManager
		{
			// The first read builds an attendant tool list. After ResetToolListManager, the next
			// read builds a new one.
			get { return mToolListManager.Value; }
		}

		/// <summary>
		/// Disposes the list only if it was built. A new Lazy is made when the old one was built or
		/// when no Lazy exists yet (the null case falls to true). An existing Lazy that was never
		/// built is kept, because there is nothing to discard.
		/// </summary>
		private void ResetToolListManager()
		{
			if (mToolListManager?.IsValueCreated ?? false)
			{
				mToolListManager.Value.Dispose();
			}

			if (mToolListManager?.IsValueCreated ?? true)
			{
				mToolListManager = new Lazy<AbstractToolDisplayListVM>(() => new ToolControlDevice.ToolCrib.ToolListAttendantVM(mDeviceInfo));
			}
		}

		public bool SupportsInventory
		{
			get { return true; }
		}

		public string LogOutMessage
		{
			get { return ToolControlSystem.LocalizedText.GUIStrings.LogoutClick; }
		}

		public bool SupportsLogout
		{
			get { return true; }
		}

		public bool IsSimulatedHardware
		{
			get { return false; }
		}

		public ToolControlDevice.ToolCrib.IToolCribScreenManager CurrentScreenManager
		{
			get { return mCurrentScreenManager; }
			// The screen manager switch keeps one rule: scan events are subscribed only while this
			// object is current, so tool and badge scans are ignored while a session or admin
			// screen is up. Leaving this also resets the tool list, so it is rebuilt when the main
			// screen returns.
			set
			{
				if (mCurrentScreenManager != value)
				{
					if (mCurrentScreenManager != null)
					{
						mCurrentScreenManager.IsSelected = false;
					}

					// The check uses the old value, before the assignment below. Unsubscribing
					// happens only when moving away from this.
					if (mCurrentScreenManager == this)
					{
						mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
						mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
						ResetToolListManager();
					}
					mCurrentScreenManager = value;
					if (mCurrentScreenManager == this)
					{
						mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.PublisherThread);
						mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.PublisherThread, true);
					}

					if (mCurrentScreenManager != null)
					{
						// Selecting runs on a background task. The lambda reads the field when it
						// runs, so it selects whichever manager is current at that moment.
						ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
						{
							//this could cause ui delay if id needs a refresh...
							mCurrentScreenManager.IsSelected = true;
						});
					}

					OnPropertyChanged("CurrentScreenManager");
				}
			}
		}

		/// <summary>
		/// Runs on a background task and holds mUserScanLock for the whole body. Only a
		/// BarCodeScanData&lt;ToolDisplay&gt; with a non-null item is handled, and only while the
		/// main screen is current.
		/// </summary>
		private void OnProcessedScanEvent(UserScanData processedData)
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolCribStateManagerOnProcessedScanEvent, mDeviceInfo, () =>
			{
				lock (mUserScanLock)
				{
					if (this.CurrentScreenManager != this)
					{
						return;
					}

					if (processedData is ToolControlGUI.HardwareInterfaces.BarCodeScanData<ToolDisplay> scanData)
					{
						var scannedTool = scanData.Item;
						if (scannedTool != null)
						{
							// The tool belongs to another device location. It is handled only if
							// the device config has the HandleToolFromDifferentDevice flag;
							// otherwise the scan does nothing.
							if (scannedTool.ToolInfo.DeviceLocationID != mDeviceInfo.DeviceLocation.Id)
							{
								if (mDeviceInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.HandleToolFromDifferentDevice))
								{
									var differentDeviceHandler = new ToolControlDevice.ToolCrib.DifferentDeviceToolHandlerToolCribVM(scannedTool, mDeviceInfo, OnDifferentDeviceToolHandlerComplete);
									// Switching away from this unsubscribes both scan events until
									// the handler completes and
									// OnDifferentDeviceToolHandlerComplete switches back.
									CurrentScreenManager = differentDeviceHandler;
									differentDeviceHandler.Launch();
								}
							}
							else
							{
								lock (mExistingProcessScanLaunchedToolDetailsLock)
								{
									if (mExistingProcessScanLaunchedToolDetails != null)
									{
										// An overlay with unsaved edits is never replaced. It is
										// closed only if it is the top overlay, and the new scan
										// is dropped in both cases.
										if (mExistingProcessScanLaunchedToolDetails.IsChanged)
										{
											//if the open modal is top, enter to close exising modal
											if (mExistingProcessScanLaunchedToolDetails.IsTop)
											{
												mExistingProcessScanLaunchedToolDetails.CloseCommand.Execute(null);
											}
											return;
										}
										else
										{
											//close the existing modal and open a new one
											mExistingProcessScanLaunchedToolDetails.Finished -= OnProcessScanLaunchedToolDetailsOverlayFinished;
											mExistingProcessScanLaunchedToolDetails.CloseCommand.Execute(null);
										}
									}

									mExistingProcessScanLaunchedToolDetails = new CommitToolOverlayVM(mDeviceInfo, mDeviceInfo.CurrentEmployee, scannedTool.Id);
									mExistingProcessScanLaunchedToolDetails.Finished += OnProcessScanLaunchedToolDetailsOverlayFinished;
									mExistingProcessScanLaunchedToolDetails.Launch();
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Drops the reference once the overlay finishes, so the next tool scan opens a fresh
		/// overlay. Any exception here is swallowed.
		/// </summary>
		private void OnProcessScanLaunchedToolDetailsOverlayFinished(object sender, EventArgs e)
		{
			try
			{
				lock (mExistingProcessScanLaunchedToolDetailsLock)
				{
					if (mExistingProcessScanLaunchedToolDetails != null)
					{
						mExistingProcessScanLaunchedToolDetails.Finished -= OnProcessScanLaunchedToolDetailsOverlayFinished;
						mExistingProcessScanLaunchedToolDetails = null;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A cancelled handler plays the wrong-device sound. Either outcome returns to the main
		/// screen, which subscribes the scan events again.
		/// </summary>
		private void OnDifferentDeviceToolHandlerComplete(OverlayFinishTypes finishType)
		{
			if (finishType.IsCancelled())
			{
				mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DropOffToolWrongDevice));
			}

			CurrentScreenManager = this;
		}

		/// <summary>
		/// Forwards selection to the widget manager only when attendants are required. Reading
		/// WidgetManager creates the widgets if they do not exist yet.
		/// </summary>
		public bool IsSelected
		{
			get { return mIsSelected; }
			set
			{
				mIsSelected = value;
				if (!NoAttendantMode)
				{
					WidgetManager.IsSelected = value;
				}
			}
		}
		private bool mIsSelected;

		//to support restarting employee session on admin logout
		public ToolControlDevice.ToolCrib.EmployeeSessionManager EmployeeSessionManager
		{
			get { return mEmployeeSessionManager.Value; }
		}
		private Lazy<ToolControlDevice.ToolCrib.EmployeeSessionManager> mEmployeeSessionManager;

		/// <summary>
		/// Same dispose-and-replace rule as ResetToolListManager. SessionEmployeeUpdated calls it
		/// when a session ends, which is from inside the callback given to the manager being
		/// replaced.
		/// </summary>
		private void ResetEmployeeSessionManager()
		{
			if (mEmployeeSessionManager?.IsValueCreated ?? false)
			{
				mEmployeeSessionManager.Value.Dispose();
			}

			if (mEmployeeSessionManager?.IsValueCreated ?? true)
			{
				// The callback runs when the session manager ends its session. It reports the
				// locked placeholder employee, which returns this object to the main screen.
				mEmployeeSessionManager = new Lazy<EmployeeSessionManager>(() => new EmployeeSessionManager(mDeviceInfo, (pendingScanData) =>
				{
					SessionEmployeeUpdated(EmployeeDefaults.EmployeeLocked);

					//if the user re-scanned within the screen manager callback cycle, the user scan event has been ignored
					//need to request user scan data from session
					if (pendingScanData != null)
					{
						//process user scan in UI
						Common.Log.Write("Pending user scan data provided by the session ... executing " + pendingScanData.LogInfo());
						// The replay runs on a background task. By the time it runs,
						// SessionEmployeeUpdated has already made this the current screen, so the
						// screen check in OnUserScanEvent passes.
						ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolCribStateManagerProcessPendingUserScan, mDeviceInfo, () =>
						{
							OnUserScanEvent(pendingScanData);

						});
					}
				}));
			}
		}

		public ToolControlDevice.ToolCrib.AdminModeManager AdminModeManager
		{
			get { return mAdminModeManager.Value; }
		}
		private Lazy<ToolControlDevice.ToolCrib.AdminModeManager> mAdminModeManager;

		/// <summary>
		/// Unlike the other Reset methods, this one never disposes the old admin manager. It only
		/// swaps in a new Lazy when the old one was built or is missing.
		/// </summary>
		private void ResetAdminModeManager()
		{
			if (mAdminModeManager?.IsValueCreated ?? true)
			{
				mAdminModeManager = new Lazy<ToolControlDevice.ToolCrib.AdminModeManager>(() => new ToolControlDevice.ToolCrib.AdminModeManager(mDeviceInfo, CloseAdminModeManager));
			}
		}

		public WidgetManagerVM WidgetManager
		{
			get { return mWidgetManager.Value; }
		}
		private Lazy<WidgetManagerVM> mWidgetManager;

		/// <summary>
		/// The new widget manager copies the current IsSelected when it is built, so widgets
		/// created after a reset match the screen's selection.
		/// </summary>
		private void ResetWidgetManager()
		{
			if (mWidgetManager?.IsValueCreated ?? false)
			{
				mWidgetManager.Value.Dispose();
			}

			if (mWidgetManager?.IsValueCreated ?? true)
			{
				mWidgetManager = new Lazy<WidgetManagerVM>(() => new WidgetManagerVM(mDeviceInfo, new WidgetFactoryDevice(mDeviceInfo)) { IsSelected = this.IsSelected });
			}
		}

		/// <summary>
		/// Returns to the main screen first, then discards the admin manager, so the next
		/// AdminModeCommand builds a new one.
		/// </summary>
		private void CloseAdminModeManager()
		{
			CurrentScreenManager = this;
			ResetAdminModeManager();
		}

		/// <summary>
		/// With no one logged in and no-attendant mode on, the prompt asks for an employee badge
		/// and adds the bypass prompt. With no one logged in otherwise, it asks for an attendant
		/// badge. When someone is logged in, it asks for an employee badge.
		/// </summary>
		public string Instructions
		{
			get
			{
				if (!mDeviceInfo.IsEmployeeLoggedIn)
				{
					if (NoAttendantMode)
					{
						return GUIStrings.LoginScanEmployeeBadge + "\n---\n" + GUIStrings.BypassNoAttendantModePrompt;
					}
					else
					{
						return GUIStrings.LoginScanAttendantBadge;
					}
				}
				else
				{
					return GUIStrings.LoginScanEmployeeBadge;
				}
			}
		}

		#region Dispose

		/// <summary>
		/// Disposes only the children that were built and nulls every Lazy. The admin manager is
		/// dropped without Dispose. All four event subscriptions made by this class are removed.
		/// </summary>
		public void Dispose()
		{
			if (mWidgetManager?.IsValueCreated ?? false)
			{
				mWidgetManager.Value.Dispose();
			}
			mWidgetManager = null;

			if (mEmployeeSessionManager?.IsValueCreated ?? false)
			{
				mEmployeeSessionManager.Value.Dispose();
			}
			mEmployeeSessionManager = null;
			mAdminModeManager = null;

			DeviceStatus?.Dispose();

			if (mToolListManager?.IsValueCreated ?? false)
			{
				mToolListManager.Value.Dispose();
			}
			mToolListManager = null;

			mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
			mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);

			mDeviceInfo.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Unsubscribe(OnSoftwareUpdatePending);

			mDeviceInfo.EventManager.GetEvent<HotLinkRequestEvent>().Unsubscribe(OnHotLinkRequestEvent);
		}
		#endregion
		#endregion

		#region Construction

		/// <summary>
		/// Order matters here. NoAttendantMode and the Lazy fields must exist before
		/// CurrentScreenManager = this, because that setter subscribes scans and selects this,
		/// which reads WidgetManager.
		/// </summary>
		public ToolCribStateManager(IDeviceInfo mediator)
		{
			mDeviceInfo = mediator;

			NoAttendantMode = mDeviceInfo.DeviceConfig.ToolCribNoAttendantSessions;

			ResetEmployeeSessionManager();
			ResetAdminModeManager();
			ResetWidgetManager();
			ResetToolListManager();

			mDeviceInfo.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Subscribe(OnSoftwareUpdatePending);

			mDeviceInfo.EventManager.GetEvent<HotLinkRequestEvent>().Subscribe(OnHotLinkRequestEvent, ThreadOption.PublisherThread, true);

			CurrentScreenManager = this;

			//Setup Commands
			AttendantLogoutCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerAttendantLogout, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { AttendantEmployeeUpdate(EmployeeDefaults.EmployeeLocked, false); },
				CanExecuteDelegate = (x) =>
				{
					// Attendant logout is allowed only from the main screen, with someone logged
					// in and nothing unsaved. It passes noAttendantMode = false, so the logout
					// event log and sound are recorded.
					return mDeviceInfo.IsEmployeeLoggedIn
						 && CurrentScreenManager == this
						 && !AreThereUnsavedChanges();
				}
			};

			EmployeeRequestLogoutCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerRequestEmployeeLogout, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { EmployeeSessionManager?.CommitCommand.Execute(null); },
				CanExecuteDelegate = (x) => { return mDeviceInfo.SessionEmployee.Id != EmployeeDefaults.EmployeeLocked.Id; }
			};

			AdminModeCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerAdmin, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) =>
				{
					// Reading AdminModeManager here builds the admin manager on first use.
					// Switching to it unsubscribes scans from this object.
					PleaseWaitVM.PleaseWaitSynchronous(ToolControlSystem.LocalizedText.GUIStrings.PleaseWait, mDeviceInfo,
						() => CurrentScreenManager = AdminModeManager);
				},
				CanExecuteDelegate = (x) => { return mDeviceInfo.IsEmployeeLoggedIn && !AreThereUnsavedChanges(); }
			};

			ImportToolsCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerImportTools, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { ImportToolsCommandExecute(); },
				CanExecuteDelegate = (x) => { return ImportToolsCommandCanExecute(); }
			};

			DiagnosticsCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerDiagnostics, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { DiagnosticsCommandExecute(); },
				CanExecuteDelegate = (x) => { return DiagnosticsCommandCanExecute(); }
			};

			MenuCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.MenuCommandExecute, HandlerType.OverlayDialog, true)
			{
				CanExecuteDelegate = (x) => { return !AreThereUnsavedChanges(); },
				ExecuteDelegate = (x) => { MenuCommandExecute(); }
			};

			TrackingBagsEditorCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.ToolStorageStateManagerTrackingBagsCommand, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { TrackingBagsEditorCommandExecute(); },
				CanExecuteDelegate = (x) => { return TrackingBagsEditorCommandCanExecute(); }
			};

			RequestAttendantLogInCommand = new AdvancedCommand(mediator.ErrorHandlerFactory, ConditionLocations.RequestAttendantLogInCommand, HandlerType.OverlayDialog, true)
			{
				ExecuteDelegate = (x) => { RequestAttendantLogInCommandExecute(); },
				CanExecuteDelegate = (x) => { return RequestAttendantLogInCommandCanExecute(); }
			};

			//the device status shows a launch button on failures
			var allowLaunchCallback = new Func<bool>(() =>
			{
				return !AreThereUnsavedChanges();
			});

			DeviceStatus = new DeviceStatusVM(mDeviceInfo, allowLaunchCallback, ConditionLocations.InitializeDeviceFailure);
		}

		#endregion

		public DeviceStatusVM DeviceStatus { get; }

		/// <summary>
		/// On the main screen, only widget edits count, and an unbuilt widget manager counts as
		/// unchanged without being created. On any other screen the question goes to that manager,
		/// and a null manager counts as unchanged.
		/// </summary>
		public bool AreThereUnsavedChanges()
		{
			if (this.CurrentScreenManager == this)
			{
				return this.mWidgetManager != null && this.mWidgetManager.IsValueCreated && this.mWidgetManager.Value.IsChanged;
			}
			else
			{
				return this.CurrentScreenManager?.AreThereUnsavedChanges() ?? false;
			}
		}

		/// <summary>
		/// Text describing the current screen manager's type, or "null" if there is none.
		/// </summary>
		public string CurrentStatus => "CurrentScreenManager: " + (mCurrentScreenManager?.GetType()?.ToString() ?? "null");

		#region Hardware commands and properties

		public System.IDisposable HardwareMonitor => throw new System.NotSupportedException();

		public GuiShared.Device.Hardware.Interfaces.IMainHwInterface HardwareInterface { get; }

		#endregion Hardware commands

		#region Attendant and session logins

		/// <summary>
		/// Shows a please-wait overlay while the license is checked. If the success delegate runs,
		/// the update happens under the display handler and the callback runs in a finally block.
		/// The other delegate runs only the callback. Either way, callers such as OnUserScanEvent
		/// can clear their busy flag.
		/// </summary>
		private void AttendantEmployeeLogin(WcfEmployee employee, bool noAttendantMode, bool[] permissions = null, Action callback = null)
		{
			//check for proper license
			new PleaseWaitVM(() =>
				LicenseCheck.Check(mDeviceInfo, () =>
				{
					ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolCribStateManagerAttendantEmployeeLogin, mDeviceInfo, () =>
					{
						try
						{
							AttendantEmployeeUpdate(employee, noAttendantMode, permissions);
						}
						finally
						{
							callback?.Invoke();
						}
					});
				},
				() =>
				{
					callback?.Invoke();
				}),
				ToolControlSystem.LocalizedText.GUIStrings.Verifying + ": " + ToolControlSystem.LocalizedText.GUIStrings.License, mDeviceInfo, ConditionLocations.ToolCribStateManagerAttendantEmployeeLogin_PleaseWait).Launch();
		}
		#endregion

		#region IStateManager

		/// <summary>
		/// Only an attendant login (noAttendantMode false) sets this true, and any locked update
		/// sets it false. SessionEmployeeUpdated reads it to decide whether a session end also logs
		/// the device out.
		/// </summary>
		public bool AttendantIsLoggedIn
		{
			get { return mAttendantIsLoggedIn; }
			set
			{
				mAttendantIsLoggedIn = value;
				OnPropertyChanged("AttendantIsLoggedIn");
			}
		}

		/// <summary>
		/// Loaded from ToolCribNoAttendantSessions at construction and after each
		/// AttendantEmployeeUpdate. RequestAttendantLogInCommandExecute turns it off for a short
		/// time.
		/// </summary>
		public bool NoAttendantMode
		{
			get { return mNoAttendantMode; }
			set
			{
				mNoAttendantMode = value;
				OnPropertyChanged("NoAttendantMode");
			}
		}


		public bool ShowDashboard
		{
			get { return mShowDashboard; }
			set
			{
				mShowDashboard = value;
				OnPropertyChanged("ShowDashboard");
			}
		}

		/// <summary>
		/// Always rebuilds the widgets first, so nothing from the previous user carries over. For
		/// the locked placeholder, the device is logged out and the service logout starts in the
		/// background. For any other employee, the employee is logged in, and the dashboard, event
		/// log and sound are added only when noAttendantMode is false.
		/// </summary>
		private void AttendantEmployeeUpdate(WcfEmployee employee, bool noAttendantMode, bool[] permissions = null)
		{
			ResetWidgetManager();

			if (employee.Id == EmployeeDefaults.EmployeeLocked.Id)
			{
				ShowDashboard = false;

				// For example, the logout command passes false and gets the event log and revoked
				// sound. A session ending without an attendant passes true and gets neither.
				if (!noAttendantMode)
				{
					//EVENT LOG - Attendant Logout
					mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.ToolCribAttendantLogout(mDeviceInfo.EventInfo));

					mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.StorageAccessRevoked));
				}
				AttendantIsLoggedIn = false;
				mDeviceInfo.SetLoggedOutEmployee();

				//Log out with dropoff service
				mServiceLoggingOut = true;
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					try
					{
						mDeviceInfo.ServiceInterface?.LogOut();
					}
					catch (Exception ex)
					{
						Log.Write(Log.Type.CommunicationFailure, "Failed to logout: " + ex.Message);
					}
					finally
					{
						mServiceLoggingOut = false;
					}
				});

				//hare we re-prompt for update if it is pending and was declined
				OnSoftwareUpdatePending(mSoftwareUpdatePending);
			}
			else
			{
				mDeviceInfo.SetLoggedInEmployee(employee, permissions);

				if (!noAttendantMode)
				{
					ShowDashboard = true;
					AttendantIsLoggedIn = true;

					//EVENT LOG - Attendant Login
					mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.ToolCribAttendantLogin(mDeviceInfo.EventInfo));

					mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.StorageAccessGranted, string.Format(ToolControlSystem.LocalizedEnums.EnumStrings.SoundFiles_AttendantAccessGranted, (employee.FirstName + " " + employee.LastName))));
				}
			}

			// Reloading from config ends a temporary bypass started by
			// RequestAttendantLogInCommandExecute.
			NoAttendantMode = mDeviceInfo.DeviceConfig.ToolCribNoAttendantSessions;
			OnPropertyChanged("Instructions");
		}

		/// <summary>
		/// The locked placeholder means the session ended. The end time is recorded, and the device
		/// is logged out fully unless an attendant is present. Then the main screen returns. Any
		/// other employee switches the screen to the session manager, which drops the scan
		/// subscriptions here.
		/// </summary>
		private void SessionEmployeeUpdated(WcfEmployee employee)
		{
			if (employee.Id == EmployeeDefaults.EmployeeLocked.Id)
			{
				//this is the point at which the end session event is recorded
				mDeviceInfo.EndSession(DateTime.UtcNow);

				//If attendant has logged in, stay in this mode, otherwise log out and revert to starting state
				if (!AttendantIsLoggedIn)
				{
					AttendantEmployeeUpdate(EmployeeDefaults.EmployeeLocked, true);
				}
				else
				{
					//hare we re-prompt for update if it is pending and was declined
					OnSoftwareUpdatePending(mSoftwareUpdatePending);
				}

				// The screen is switched back before the session manager is replaced. Scans are
				// therefore subscribed again before the old manager is disposed.
				CurrentScreenManager = this;
				ResetEmployeeSessionManager();
			}
			else
			{
				CurrentScreenManager = EmployeeSessionManager;
			}

			OnPropertyChanged("Instructions");
		}

		/// <summary>
		/// Records the session start on the device, then switches to the session screen through
		/// SessionEmployeeUpdated.
		/// </summary>
		private void StartSession(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
		{
			mDeviceInfo.StartSession(new LogInCompleteData()
			{
				Employee = employee,
				WorkLocationParentId = workLocationParentId,
				WorkLocation = workLocation,
				LocationGeneric = locationGeneric,
				WorkOrder = workOrder
			});
			SessionEmployeeUpdated(employee);
		}

		#endregion

		#region Active states

		/// <summary>
		/// Reports success at once. The crib has no hardware to power down, and none of the flags
		/// are used.
		/// </summary>
		public void Shutdown(bool removePower, bool immediateLogout, bool emergencyShutdown, bool doNotWaitForLogoutDuringShutdown, Action<bool> callback)
		{
			Common.Log.Write("Shutdown requested");
			callback?.Invoke(true);

			//nothing to do ... no turn off hardware ....
		}

		public bool CancelShutdown()
		{
			return false;
		}

		#endregion

		#region User Scan

		private bool mAttendantIsLoggedIn = false;

		private bool mNoAttendantMode = false;

		private bool mShowDashboard = false;

		/// <summary>
		/// True from an accepted badge scan until its processing finishes, including the
		/// asynchronous login and work location callbacks. Badge scans that arrive in between are
		/// logged and dropped. Every exit path sets it back to false.
		/// </summary>
		private bool mUserScanActive = false;

		/// <summary> Triggered actions to based on user barcode scan </summary>
		private void OnUserScanEvent(UserScanData scan)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolCribStateManagerOnUserScanEvent, mDeviceInfo, () =>
			{
				lock (mUserScanLock)
				{
					if (mUserScanActive)
					{
						Common.Log.Write("User scan received while processing the previous scan ... ignoring: " + scan.LogInfo());
						return;
					}
					else
					{
						mUserScanActive = true;
					}
				}

				try
				{
					//if this screen manager is not active, ignore scan
					if (this.CurrentScreenManager != this || this.AreThereUnsavedChanges())
					{
						mUserScanActive = false;
						return;
					}

					if (string.IsNullOrWhiteSpace(scan.ScanValue))
					{
						mUserScanActive = false;
						return;
					}

					using (DbConnection cn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
					{
						cn.Open();

						// An unknown badge is ignored silently, with no sound.
						WcfEmployee employee = new EmployeeDb(cn).GetByBadge(scan.ScanValue);


						if (employee == null)
						{
							Common.Log.Write("User scan does not match known employee ... ignoring: " + scan.LogInfo());
							mUserScanActive = false;
							return;
						}

						if (mDeviceInfo.IsOverlayShowing())
						{
							Common.Log.Write($"Employee {employee.Id}/{employee.DisplayName} scanned: Ignoring due to open overlay");
							mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None));
							mUserScanActive = false;
							return;
						}

						//this occurs when login is requested before logout of service logout successfully (which could never happen)
						if (mServiceLoggingOut)
						{
							Common.Log.Write($"Login attempted before successful service logout: " + employee.LogInfo());
							mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IdentifyAnotherEmployee));
							mUserScanActive = false;
							return;
						}

						//get employee level permissions at the device
						var permissions = new ProfileDb(cn).GetEmployeeCombinedPermissions(employee.Id, mDeviceInfo.DeviceLocation.Id);

						if (!mDeviceInfo.IsEmployeeLoggedIn && !NoAttendantMode)
						{
							if (permissions[(int)Permissions.CanAttendToolStorageRoom])
							{
								Common.Log.Write($"Employee {employee.Id}/{employee.DisplayName} scanned: Beginning attendant login process");
								AttendantEmployeeLogin(employee, false, permissions, () =>
								{
									mUserScanActive = false;
								});
							}
							else
							{
								Common.Log.Write($"Employee {employee.Id}/{employee.DisplayName} scanned: Ignoring due no attendant permission");
								mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessNotGrantedNoPermission));
								mUserScanActive = false;
							}
						}
						else if (permissions[(int)Permissions.CanAccessToolStorageRoom] && TopazSignaturePadHelper.CheckConnection(mDeviceInfo, mDeviceInfo.DeviceConfig))
						{
							Common.Log.Write($"Employee {employee.Id}/{employee.DisplayName} scanned: Beginning session employee login process");

							// Scans are unsubscribed while the work location selection is open. On
							// refusal they are subscribed again. On success, StartSession moves to
							// the session screen instead.
							mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(this.OnUserScanEvent);
							mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(this.OnProcessedScanEvent);

							new WorkLocationSelectManager(mDeviceInfo, mDeviceInfo.DeviceLocation.Id, employee, new LocationTreeDb(cn)
								.GetAdminAncestorId(mDeviceInfo.EventInfo.DeviceParentLocationId), (selectedEmployee, workLocationParentId, workLocation, locationGeneric, workOrder) =>
								{
									// A null selected employee is treated as a refusal.
									if (selectedEmployee != null)
									{
										PleaseWaitVM.PleaseWaitSynchronous(GUIStrings.PleaseWait, mDeviceInfo,
												() =>
												{
													// In no-attendant mode no device employee is logged
													// in yet. The selected employee is first logged in
													// with noAttendantMode true, and the session starts
													// in the login callback. Permissions are read again
													// on a new connection instead of reusing cn from the
													// enclosing using block.
													if (!mDeviceInfo.IsEmployeeLoggedIn)
													{
														bool[] employeePermissions;

														using (DbConnection permissionsConnection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
														{
															permissionsConnection.Open();
															employeePermissions = new ProfileDb(permissionsConnection).GetEmployeeCombinedPermissions(selectedEmployee.Id, mDeviceInfo.DeviceLocation.Id);
														}

														AttendantEmployeeLogin(selectedEmployee, true, employeePermissions, () =>
														{
															StartSession(selectedEmployee, workLocationParentId, workLocation, locationGeneric, workOrder);
														});
													}
													else
													{
														StartSession(selectedEmployee, workLocationParentId, workLocation, locationGeneric, workOrder);
													}
												});
									}
									else
									{
										mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
										mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(this.OnUserScanEvent, ThreadOption.PublisherThread);
										mDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(this.OnProcessedScanEvent, ThreadOption.PublisherThread, true);
									}

									// Cleared once the selection callback has started its work,
									// whatever the selection result.
									mUserScanActive = false;
								});
						}
						else
						{
							Common.Log.Write($"Employee {employee.Id}/{employee.DisplayName} scanned: Ignoring due no device access permission");
							mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessNotGrantedNoPermission));
							mUserScanActive = false;
						}
					}
				}
				catch
				{
					mUserScanActive = false;
					// Clears the busy flag, then rethrows so ExceptionDisplayHandler still reports
					// the failure.
					throw;
				}
			});
		}

		#endregion

		#region Software Update

		/// <summary>
		/// Stores the version even when no prompt is shown. The prompt appears only when the
		/// session employee is the locked placeholder. Otherwise the stored version is offered
		/// again from AttendantEmployeeUpdate or SessionEmployeeUpdated.
		/// </summary>
		private void OnSoftwareUpdatePending(string newSoftwareVersion)
		{
			mSoftwareUpdatePending = newSoftwareVersion;

			if (!String.IsNullOrEmpty(mSoftwareUpdatePending))
			{
				if (mDeviceInfo.SessionEmployee.Id == EmployeeDefaults.EmployeeLocked.Id)
				{
					new DialogOverlayVM(String.Format(GUIStrings.VerifySoftwareUpdate, GuiShared.ServiceInterface.DeviceServiceConnectionManager.CURRENT_SOFTWARE_VERSION, newSoftwareVersion), mDeviceInfo, (x) =>
					{
						OnSoftwareUpdateResponse(x, mSoftwareUpdatePending);
					}, 0).Launch();
				}
			}
		}

		private void OnSoftwareUpdateResponse(bool response, string a)
		{
			if (response)
			{
				Common.Log.Write("Update accepted");
				// The shutdown request carries the stored pending version and the update file type
				// for this application.
				mDeviceInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo("Tool crib state manager", mSoftwareUpdatePending, mDeviceInfo.ApplicationType.GetUpdateFileType()));
			}
			else
			{
				Common.Log.Write($"Update NOT accepted, we will ask again later");
			}
		}

		#endregion

		#region Main Screen - Widgets

		private void ImportToolsCommandExecute()
		{
			// Admin credentials are checked before the importer starts, and the importer then
			// checks the current employee's device permissions.
			ToolControlGUI.ServiceInterface.ServiceHelper.AdminLoginCheck(mDeviceInfo, ConditionLocations.ToolCribStateManagerImportTools, () =>
			{
				new ToolImporter(mDeviceInfo.DeviceLocation.Id,
								 mDeviceInfo
				).StartImportProcessWithPermissionsCheck(
									 mDeviceInfo.CurrentEmployeePermissionsAtDevice);
			});
		}

		private bool ImportToolsCommandCanExecute()
		{
			return !AreThereUnsavedChanges();
		}

		private void DiagnosticsCommandExecute()
		{
			new DiagnosticsOverlayVM(mDeviceInfo).Launch();
		}

		private bool DiagnosticsCommandCanExecute()
		{
			// Missing device permissions count as no diagnostics permission.
			return !AreThereUnsavedChanges() && (mDeviceInfo.CurrentEmployeePermissionsAtDevice?[(int)ToolControlSystem.Enums.Permissions.CanAccessDeviceDiagnostics] ?? false);
		}

		private void TrackingBagsEditorCommandExecute()
		{
			// The tracking bags editor needs a service connection. Without one, an error overlay
			// is shown and nothing else happens.
			if (mDeviceInfo.ServiceInterface == null)
			{
				new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ServiceRequired_TrackingBagsEditor, ConditionLocations.ToolStorageStateManagerTrackingBagsCommand), mDeviceInfo, null, GUIStrings.ServiceConnectionRequired).Launch();
				return;
			}

			var trackingBagsManager = new TrackingBagsEditorVM(mDeviceInfo
				, mDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)ToolControlSystem.Enums.Permissions.CanManageTrackingBags]
				, mDeviceInfo.DeviceParameters.ServiceConnectionParams
				, null
				, true, null);
		}

		private bool TrackingBagsEditorCommandCanExecute()
		{
			return mDeviceInfo.IsEmployeeLoggedIn && !AreThereUnsavedChanges();
		}

		private void MenuCommandExecute()
		{
			// The main menu gets two delegates that open the system changes menu and the
			// troubleshooting menu.
			new MainMenuVM(mDeviceInfo, () => new ToolCribSystemChangesMenuVM(mDeviceInfo).Launch(), () => new ToolCribTroubleshootingMenuVM(mDeviceInfo).Launch()).Launch();
		}
		#endregion

		#region IStateManager

		/// <summary>
		/// It has no setter or initializer, so it is always false.
		/// </summary>
		public bool SupportsAudit { get; }

		public ConditionCodes StartAudit()
		{
			return ConditionCodes.AuditNotSupported;
		}

		public void Reinitialize()
		{

		}

		#endregion

		public virtual void StartSpecialDiagnosticsMode(Action<ConditionCodes> callback)
		{
			//called by the diagnostics page to initiate the special diagnostics mode
			//the diagnostics overlay has responsibility to reset when it is closed
			callback?.Invoke(ConditionCodes.AuditNotSupported);
		}

		public void EndSpecialDiagnosticsMode()
		{
			//called by the diagnostics page to reset after the special diagnostics mode
		}

		public virtual void StartSessionDuringDiagnostics(string logMessage)
		{
			throw new NotSupportedException("Specific state manager instance must override this method");
		}
		public virtual void EndSessionDuringDiagnostics(DateTime timeStamp)
		{
			throw new NotSupportedException("Specific state manager instance must override this method");
		}

		public void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
		{
			new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
		}

		public ICommand RequestAttendantLogInCommand { get; }

		/// <summary>
		/// Offered only while no one is logged in and no-attendant mode is on.
		/// </summary>
		private bool RequestAttendantLogInCommandCanExecute()
		{
			return !this.mDeviceInfo.IsEmployeeLoggedIn && NoAttendantMode;
		}

		/// <summary>
		/// Example: a tap sets NoAttendantMode to false, and the prompt asks for an attendant
		/// badge. An attendant badge scanned within 10000 ms takes the attendant login branch.
		/// After that the timer restores no-attendant mode, updates the prompt and refreshes
		/// command states.
		/// </summary>
		private void RequestAttendantLogInCommandExecute()
		{
			Common.Log.Write($"Disabling no attendant mode per user request");
			NoAttendantMode = false;
			new OneShotTimer(() =>
			{
				NoAttendantMode = true;
				OnPropertyChanged("Instructions");
				ThreadHelper.RefreshCommandCanExecute();
			}, 10000).Start();

			OnPropertyChanged("Instructions");
		}

		public void SetSpecialAdminMode(WcfEmployee employee, bool isEnabled, bool keepOverlaysOpen = false, bool autoLogoutOverride = false)
		{
			throw new NotSupportedException();
		}

		#region User Activity Detection

		public bool IsNonStandardLogIn { get; }

		/// <summary>
		/// Runs when the HotLinkTarget is tapped
		/// </summary>
		private void OnHotLinkRequestEvent(ToolControlSystem.DisplayClasses.HotLinkNavigationInfo target)
        {
			// Acts only while this screen is selected and only for the reports receiver target
			// type. The widgets handle the link, then open overlays are closed with ExpireOne.
			if (IsSelected && target.Type == HotLinkTargetTypes.ToolControlReportsOnlineUniqueReceiver && WidgetManager != null)
            {
				WidgetManager.ExecuteHotLink(target);
				mDeviceInfo.CloseAllOverlays(OverlayFinishTypes.ExpireOne);
			}
		}

		#endregion
	}
}
