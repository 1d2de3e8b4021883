/*
 * Gathers the settings for a new scheduled report subscription in an overlay. When the user
 * confirms, it turns them into a WcfScheduledReport, validates that against the database and hands
 * it to the caller's callback. The constructor fills in defaults and reads the recipient employee
 * and group choices over one database connection on the calling thread; only then does it build
 * their collection views on the UI thread. AnswerCommand passes its bool parameter to Answered,
 * which either builds and validates the report or just finishes. The schedule fields are packed
 * into one integer code chosen by DateType, with daily weekdays stored as a bitmask.
 */
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Wcf.Extended;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public class ScheduleReportVM : AbstractOverlayVM
	{
		/// <summary>
		/// Receives the validated report when the user saves; when it is null, saving only
		/// validates and finishes.
		/// </summary>
		private readonly Action<WcfScheduledReport> mCallback;

		public string ScheduledReportName
		{
			get { return mScheduledReportName; }
			set
			{
				if (value == mScheduledReportName) return;
				mScheduledReportName = value;
				OnPropertyChanged("ScheduledReportName");
			}
		}
		private string mScheduledReportName;

		public int ReportId
		{
			get { return mReportId; }
			set
			{
				if (value == mReportId) return;
				mReportId = value;
				OnPropertyChanged("ReportId");
			}
		}
		private int mReportId;

		public string ScheduledReportDescription
		{
			get { return mScheduledReportDescription; }
			set
			{
				if (value == mScheduledReportDescription) return;
				mScheduledReportDescription = value;
				OnPropertyChanged("ScheduledReportDescription");
			}
		}
		private string mScheduledReportDescription;

		public bool SendToEmployee
		{
			get { return mSendToEmployee; }
			set
			{
				if (value == mSendToEmployee) return;
				mSendToEmployee = value;
				OnPropertyChanged("SendToEmployee");
			}
		}
		private bool mSendToEmployee;

		public bool SendToGroup
		{
			get { return mSendToGroup; }
			set
			{
				if (value == mSendToGroup) return;
				mSendToGroup = value;
				OnPropertyChanged("SendToGroup");
			}
		}
		private bool mSendToGroup;

		public ICollectionView DestEmployeesView { get; private set; }
		public ICollectionView DestGroupsView { get; private set; }

		/// <summary>
		/// Compared by reference, so picking a different but equal item still raises a change.
		/// </summary>
		public ReportFilterItem DestEmployee
		{
			get { return mDestEmployee; }
			set
			{
				if (ReferenceEquals(value, mDestEmployee)) return;
				mDestEmployee = value;
				OnPropertyChanged("DestEmployee");
			}
		}
		private ReportFilterItem mDestEmployee;

		public ReportFilterItem DestGroup
		{
			get { return mDestGroup; }
			set
			{
				if (ReferenceEquals(value, mDestGroup)) return;
				mDestGroup = value;
				OnPropertyChanged("DestGroup");
			}
		}
		private ReportFilterItem mDestGroup;
		private CollectionViewSource mDestEmployeesCollection;
		private CollectionViewSource mDestGroupsCollection;

		public ReportAttachmentTypes Attachment
		{
			get { return mAttachment; }
			set
			{
				if (value == mAttachment) return;
				mAttachment = value;
				OnPropertyChanged("Attachment");
			}
		}
		private ReportAttachmentTypes mAttachment;

		public List<CultureInfo> SystemCultures { get; }

		public CultureInfo CultureInfoName
		{
			get { return mCultureInfoName; }
			set
			{
				if (ReferenceEquals(value, mCultureInfoName)) return;
				mCultureInfoName = value;
				OnPropertyChanged("CultureInfoName");
			}
		}
		private CultureInfo mCultureInfoName;

		public Languages Language
		{
			get { return mLanguage; }
			set
			{
				if (value == mLanguage) return;
				mLanguage = value;
				OnPropertyChanged("Language");
			}
		}
		private Languages mLanguage;

		public ScheduledReportDateTypes DateType
		{
			get { return mDateType; }
			set
			{
				if (value == mDateType) return;
				mDateType = value;
				OnPropertyChanged("DateType");
			}
		}
		private ScheduledReportDateTypes mDateType;

		/// <summary>
		/// One flag per weekday: index i becomes bit i of the daily code. Writing an element raises
		/// no property change.
		/// </summary>
		public bool[] WeekDays { get; } = new bool[7];

		public int MonthDay
		{
			get { return mMonthDay; }
			set
			{
				if (mMonthDay == value) return;
				mMonthDay = value;
				OnPropertyChanged("MonthDay");
			}
		}
		private int mMonthDay;

		public TimeSpan TimeOfDay
		{
			get { return mTimeOfDay; }
			set
			{
				// Compared by TotalMinutes; Answered later truncates this to whole minutes when it
				// stores it.
				if (value.TotalMinutes == mTimeOfDay.TotalMinutes) return;
				mTimeOfDay = value;
				OnPropertyChanged("TimeOfDay");
			}
		}
		private TimeSpan mTimeOfDay;

		public TimeZoneInfo TimeZone
		{
			get { return mTimeZone; }
			set
			{
				if (ReferenceEquals(mTimeZone, value)) return;
				mTimeZone = value;
				OnPropertyChanged("TimeZone");
			}
		}
		private TimeZoneInfo mTimeZone;

		public ReadOnlyCollection<TimeZoneInfo> SystemTimeZones { get; }

		public ScheduleReportVM(IDisplayManagerInfo info, int reportId, string reportName, Action<WcfScheduledReport> callback) : base(info)
		{
			ReportId = reportId;
			ScheduledReportName = GUIStrings.CreatingScheduledReport + reportName;
			mCallback = callback;
			SendToEmployee = true;
			// Only specific cultures, sorted by display name for the picker; the chosen culture's
			// Name is saved as the date-time format.
			SystemCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(t => t.DisplayName).ToList();
			SystemTimeZones = TimeZoneInfo.GetSystemTimeZones();

			Attachment = ReportAttachmentTypes.ExcelXltx;
			CultureInfoName = CultureInfo.CurrentCulture;
			MonthDay = 1;
			// This default is stored by Answered as TimeOfDayMinutes 1020, that is 17 × 60.
			TimeOfDay = new TimeSpan(17, 0, 0); // 5pm
			TimeZone = TimeZoneInfo.Local;
			
			List<ReportFilterItem> elpItems;
			List<ReportFilterItem> egItems;
			// Both picker lists are fully built with ToList before the using block disposes the
			// connection.
			using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				connection.Open();

				// Employees come from the location-profile picker for the current location and
				// employee, sorted by display name.
				elpItems = new EmployeeLocationProfilesDb(connection).GetEmployeesProfilePickerForLocation(Info.CurrentLocation.Id, Info.CurrentEmployee.Id).Select(x => new ReportFilterItem(x.ObjectId, x.ObjectName)).OrderBy(x=>x.DisplayName).ToList();
				// Only visible group entries are kept before sorting.
				egItems = new EmployeesGroupsDb(connection).GetGroupMembersWithDisplayForEmployee(Info.CurrentEmployee.Id, Info.CurrentEmployee.Id).Where(x=>x.IsVisible).Select(x => new ReportFilterItem(x.ObjectId, x.ObjectName)).OrderBy(x=>x.DisplayName).ToList();
			}

			// Only the view creation runs on the UI thread; the database reads above stay on the
			// calling thread.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				mDestEmployeesCollection = new CollectionViewSource { Source = elpItems};
				DestEmployeesView = mDestEmployeesCollection.View;

				mDestGroupsCollection = new CollectionViewSource { Source = egItems};
				DestGroupsView = mDestGroupsCollection.View;
			});
			
			// The command parameter must be a boxed bool; any other value makes the cast in
			// ExecuteDelegate throw.
			AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScheduledReportSubscriptionOverlay, HandlerType.OverlayAndGlobalExceptionHandlers, false)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => Answered((bool) x)
			};
		}

		public ICommand AnswerCommand { get; }

		/// <summary>
		/// True builds, validates and hands over the report before finishing; false finishes
		/// without building anything.
		/// </summary>
		private void Answered(bool saveReport)
		{
			Log.Write($"User input: {nameof(saveReport)}: {saveReport}");
			WcfScheduledReport report = null;
			if (saveReport)
			{
				// A ReportId below CUSTOM_REPORT_NUMBER fills ReportStandardId as a ReportTypes
				// value, otherwise ReportCustomId, so exactly one of them is set. A recipient id
				// is sent only when its Send flag is on and an item is picked. For Daily, the
				// weekday bitmask goes to DayOfWeek and DayOfMonth stays null; for the other date
				// types the DisplayToDateCode result goes to DayOfMonth and DayOfWeek stays null.
				report = new WcfScheduledReport
				{
					LocationId = Info.CurrentLocation.Id,
					Id = -1,
					Description = ScheduledReportDescription,
					ReportStandardId = ReportId < CommonDistinctValues.CUSTOM_REPORT_NUMBER ? (ReportTypes) ReportId : (ReportTypes?) null,
					ReportCustomId = ReportId >= CommonDistinctValues.CUSTOM_REPORT_NUMBER ? ReportId : (int?) null,
					AttachmentType = Attachment,
					DestEmployeeId = SendToEmployee && DestEmployee != null ? DestEmployee.Id : (int?) null,
					DestGroupId = SendToGroup && DestGroup != null ? DestGroup.Id : (int?) null,
					Language = Language,
					DateTimeFormat = CultureInfoName.Name,
					TimeZoneId = TimeZone.Id,
					TimeOfDayMinutes = (int)TimeOfDay.TotalMinutes,
					DayOfMonth = DateType != ScheduledReportDateTypes.Daily ? DisplayToDateCode() : (int?)null,
					DayOfWeek = DateType == ScheduledReportDateTypes.Daily ? DisplayToDateCode() : (int?)null
				};

				List<ValidationError> errors;
				using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					connection.Open();
					errors = WcfScheduledReportValidator.Validate(report, connection);
				}
				// Any validation error ends the call with an exception, so the callback and
				// OnFinished are both skipped.
				if (errors.Count > 0)
				{
					throw new ToolControlValidationException(ConditionLocations.ScheduledReportSubscriptionOverlay, errors);
				}
				mCallback?.Invoke(report);
				OnFinished();
				return;
			}
			OnFinished();
		}

		/// <summary>
		/// Maps the current date type to its stored code: Daily gives the weekday bitmask, Monthly
		/// the day number and Last7Calendar -1. Any other value throws NotImplementedException.
		/// </summary>
		private int DisplayToDateCode()
		{
			switch (mDateType)
			{
				case ScheduledReportDateTypes.Daily:
					return WeekDaysToIntCode();
				case ScheduledReportDateTypes.Monthly:
					return mMonthDay;
				case ScheduledReportDateTypes.Last7Calendar:
					return -1;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Example: with WeekDays[0] and WeekDays[2] set, the code is 1 | 4 = 5; with no days set
		/// it is 0.
		/// </summary>
		private int WeekDaysToIntCode()
		{
			int code = 0;
			for (int i = 0; i < 7; i++)
			{
				if(WeekDays[i]) code |= (1 << i);
			}
			return code; 
		}
	}
}
