/*
 * Shows scheduled report subscriptions in a filtered grid and reloads them when the selection
 * changes, when CreateNew is called or when a ScheduledReportUpdateEvent arrives. Each reload
 * calls the injected function with a getter, an open connection and SelectedId. It wraps every
 * result in a ScheduledReportDisplay, sets CanDelete from a location permission check and reads
 * the SMTP settings, all on the calling thread. Only the new collection view and its filter are
 * set up on the UI thread. Event subscriptions made in the constructor are removed in Dispose.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Wcf.Extended;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public class ScheduledReportsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
	{
		public ICommand DeleteScheduledReportCommand { get; }

		/// <summary>
		/// Chooses which subscriptions to list and receives SelectedId as its int argument.
		/// </summary>
		private readonly Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> mGetReportsFunction;

		public int SelectedId { get; private set; }

		protected CollectionViewSource mScheduledReportsCollection;
		public ICollectionView ScheduledReports { get; private set; }

		public ScheduledReportDisplay SelectedReport
		{
			get { return mSelectedReport; }
			set
			{
				mSelectedReport = value;
				OnPropertyChanged("SelectedReport");
			}
		}
		private ScheduledReportDisplay mSelectedReport;

		/// <summary>
		/// Updated both by ServiceParametersUpdateEvent and on every reload; compared by reference.
		/// </summary>
		public SmtpParameters EmailParameters
		{
			get { return mEmailParameters; }
			set
			{
				if (ReferenceEquals(value, mEmailParameters)) return;
				mEmailParameters = value;
				OnPropertyChanged("EmailParameters");
			}
		}
		private SmtpParameters mEmailParameters;

		public ScheduledReportsVM(IDisplayManagerInfo info, Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> getReportsFunction, ConditionLocations deleteScheduledReportConditionLocation) : base(info)
		{
			mGetReportsFunction = getReportsFunction;

			// Both handlers are subscribed with the BackgroundThread option, and both are
			// unsubscribed again in Dispose.
			mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Subscribe(OnScheduledReportUpdated, ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, ThreadOption.BackgroundThread, true);

			DeleteScheduledReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, deleteScheduledReportConditionLocation, HandlerType.OverlayAndGlobalExceptionHandlers, true)
			{
				CanExecuteDelegate = x => CanDeleteScheduledReportCommandExecute(),
				ExecuteDelegate = x => DeleteScheduledReportCommandExecute()
			};
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Unsubscribe(OnScheduledReportUpdated);
			mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
			base.Dispose();
		}

		protected override void OnFilterRefresh()
		{
			// ScheduledReports is null until the first reload, hence the null check.
			ScheduledReports?.RefreshOnUIThread();
		}

		private bool CanDeleteScheduledReportCommandExecute()
		{
			if (SelectedReport == null) return false;
			return SelectedReport.CanDelete;
		}

		/// <summary>
		/// Relies on CanExecute having ruled out a null SelectedReport. CanDelete is checked again
		/// so the delegate does nothing without the permission.
		/// </summary>
		private void DeleteScheduledReportCommandExecute()
		{
			if (!SelectedReport.CanDelete) return;
			var schReport = SelectedReport.OriginalReport;
			// The deletion is sent as the original record flagged with Delete; the grid itself is
			// not changed here.
			schReport.Delete = true;
			var updater = new ScheduledReportGuiUpdater(schReport);
			updater.SendUpdateToService(mInfo);
			var message = new MessageOverlayVM(GUIStrings.SubscriptionDeleted, mInfo);
			message.Launch();
		}

		public event Action Changed;
		public event Action ConflictingUpdate;
		protected void OnScheduledReportUpdated(int reportId)
		{
			RefreshScheduledReportDisplay();
		}
		private void RefreshScheduledReportDisplay()
		{
			UpdateScheduledReportCollectionView();
		}

		private void OnServiceParametersUpdated(WcfServiceParameters parameters)
		{
			EmailParameters = parameters.SmtpParams;
		}

		/// <summary>
		/// The whole list is rebuilt from the database on each call, not patched.
		/// </summary>
		private void UpdateScheduledReportCollectionView() 
		{
			List<ScheduledReportDisplay> reportObjects;
			using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				// All display rows are built while the connection is open, because
				// ScheduledReportDisplay looks up names through it.
				reportObjects = mGetReportsFunction(new WcfScheduledReportGetter(connection), connection, SelectedId).Select(x => new ScheduledReportDisplay(x, connection)).ToList();
				var ltreeDb = new LocationTreeDb(connection);
				foreach (var reportObject in reportObjects)
				{
					// A row can be deleted only if the current employee holds
					// DeleteReportSubscriptionForLocation for that report's location.
					reportObject.CanDelete = ltreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, reportObject.OriginalReport.LocationId, Permissions.DeleteReportSubscriptionForLocation);
				}

				EmailParameters = new ServiceParametersDb(connection).GetServiceParameters().SmtpParams;
			}

			// A fresh CollectionViewSource replaces the old one, so the filter is reattached and
			// the ScheduledReports change is announced explicitly.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				mScheduledReportsCollection = new CollectionViewSource {Source = reportObjects};
				ScheduledReports = mScheduledReportsCollection.View;
				ScheduledReports.Filter = FilterPredicate;
				OnPropertyChanged("ScheduledReports");
			});
		}

		public virtual void ChangeSelection(int id, bool[] permissions)
		{
			// A null permissions array is ignored, leaving SelectedId and the list unchanged.
			if (permissions == null) return;
			SelectedId = id;
			RefreshScheduledReportDisplay();
		}

		/// <summary>
		/// Reloads the list for the current SelectedId.
		/// </summary>
		public void CreateNew(int locationId, bool[] permissions)
		{
			RefreshScheduledReportDisplay();
		}
	}
}
