/*
 * Wraps one WcfScheduledReport as a grid row, turning its ids into readable names through database
 * getters on the connection passed to the constructor. It also offers hot links to the recipient
 * and the location. The constructor assigns backing fields directly, so no change notifications
 * fire for those values, while the time and format texts go through their setters. CanDelete is
 * left false here and set afterwards by ScheduledReportsVM after a permission check.
 */
using Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using ToolControl.Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Wcf.Extended;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public class ScheduledReportDisplay : NotifyPropertyChangedBase, IScreenObject, I_IdObject, IHotLinkListProvider
	{
		/// <summary>
		/// The source record is kept for hot links and for deletion. Setters in this class raise a
		/// change on every assignment, even when the value is unchanged.
		/// </summary>
		public WcfScheduledReport OriginalReport
		{
			get { return mOriginalReport; }
			set
			{
				mOriginalReport = value;
				OnPropertyChanged("OriginalReport");
			}
		}
		private WcfScheduledReport mOriginalReport;
	
		public int Id
		{
			get { return mId; }
			set
			{
				mId = value;
				OnPropertyChanged("Id");
			}
		}
		private int mId;

		public string DisplayName
		{
			get { return mDisplayName; }
			set
			{
				mDisplayName = value;
				OnPropertyChanged("DisplayName");
			}
		}
		private string mDisplayName;

		public string Description
		{
			get { return mDescription; }
			set
			{
				mDescription = value;
				OnPropertyChanged("Description");
			}
		}
		private string mDescription;

		public string Location
		{
			get { return mLocation; }
			set
			{
				mLocation = value;
				OnPropertyChanged("Location");
			}
		}
		private string mLocation;

		public string DestEmployee
		{
			get { return mDestEmployee; }
			set
			{
				mDestEmployee = value;
				OnPropertyChanged("DestEmployee");
			}
		}
		private string mDestEmployee;

		public string DestGroup
		{
			get { return mDestGroup; }
			set
			{
				mDestGroup = value;
				OnPropertyChanged("DestGroup");
			}
		}
		private string mDestGroup;

		public string TimePretty
		{
			get { return mTimePretty; }
			set
			{
				mTimePretty = value;
				OnPropertyChanged("TimePretty");
			}
		}
		private string mTimePretty;

		public string FormatPretty
		{
			get { return mFormatPretty; }
			set
			{
				mFormatPretty = value;
				OnPropertyChanged("FormatPretty");
			}
		}
		private string mFormatPretty;

		public bool CanDelete
		{
			get { return mCanDelete; }
			set
			{
				mCanDelete = value;
				OnPropertyChanged("CanDelete");
			}
		}
		private bool mCanDelete;

		public ScheduledReportDisplay(WcfScheduledReport report, DbConnection connection)
		{
			mOriginalReport = report;
			mId = report.Id;

			TypeConverter reportTypeConverter = TypeDescriptor.GetConverter(typeof(ReportTypes));

			// A standard report is named through the ReportTypes TypeConverter in the current UI
			// culture. Otherwise ReportCustomId must hold a value, because casting a null int? to
			// int throws, and the custom report's name is loaded.
			mDisplayName = report.ReportStandardId != null ? reportTypeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, report.ReportStandardId) : new WcfReportGetter(connection).GetByPrimaryKey((int)report.ReportCustomId).Name;
			mDescription = report.Description;
			mLocation = new WcfLocationGetter(connection).GetByPrimaryKey(report.LocationId).Name;
			// Recipients stay null when no id is set, so nothing is queried for them.
			mDestEmployee = report.DestEmployeeId == null ? null : new WcfEmployeeGetter(connection).GetByPrimaryKey((int) report.DestEmployeeId).DisplayName;
			mDestGroup = report.DestGroupId == null ? null : new WcfGroupGetter(connection).GetByPrimaryKey((int) report.DestGroupId).DisplayName;

			// The time and format texts are computed together from the report's schedule fields.
			DayTimeFormatting.InitScheduledReportTimeDisplay(report, out var timePretty, out var formatPretty);
			TimePretty = timePretty;
			FormatPretty = formatPretty;
		}

		/// <summary>
		/// A multi-selection returns an empty list. For one selection, employee and group links
		/// appear only when their ids are set, and the location link is always added last.
		/// </summary>
		public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
		{
			var result = new List<HotLinkOption>();
			if (isSingleSelection)
			{
				if (OriginalReport.DestEmployeeId != null)
				{
					result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Actions, HotLinkObjectTypes.Employee, ((int) OriginalReport.DestEmployeeId)));
				}
				if (OriginalReport.DestGroupId != null)
				{
					result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Actions, HotLinkObjectTypes.Group, (int) OriginalReport.DestGroupId));
				}
				result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Actions, HotLinkObjectTypes.Location, OriginalReport.LocationId, OriginalReport.LocationId));
			}
			return result;
		}
	}
}
