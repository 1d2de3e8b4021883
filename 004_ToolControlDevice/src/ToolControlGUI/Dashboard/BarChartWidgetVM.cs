/*
 * Holds a bar chart widget's entries, which come from a query supplied by whoever creates the
 * widget, and turns a selection into a navigation request. Load runs the query on the given
 * database and replaces all entries in one range operation; the location filter is not passed to
 * the query. Setting SelectedEntry raises its change notice and, only when the entries stand for
 * locations, publishes a hot link for the chosen entry.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Dashboard
{
    //  A bar chart of the issued tools (employees, work locations or devices with the most); a location's bar shows the dashboard of the location
    public class BarChartWidgetVM : AbstractWidgetVM
    {
        private readonly Func<IssuedToolTempDb, List<BarChartEntry>> mQuery;
        private readonly bool mEntriesAreLocations;
        private BarChartEntry mSelectedEntry;

        public BarChartWidgetVM(IDisplayManagerInfo info, DashboardWidgetTypes widgetType, Func<IssuedToolTempDb, List<BarChartEntry>> query, bool entriesAreLocations)
            : base(info, widgetType)
        {
            mQuery = query;
            mEntriesAreLocations = entriesAreLocations;
            Entries = info.ObservableCollectionFactory.Create<BarChartEntry>();
        }

        public ObservableCollectionRangeBase<BarChartEntry> Entries { get; }

        public BarChartEntry SelectedEntry
        {
            get { return mSelectedEntry; }
            set
            {
                mSelectedEntry = value;
                OnPropertyChanged();
                if (value != null && mEntriesAreLocations)
                {
                    RequestHotLink(value);
                }
            }
        }

        public override void Load(IssuedToolTempDb db, int filterLocationId)
        {
            var entries = mQuery(db);
            // Cleared through the field rather than the property, so a reload publishes no hot
            // link.
            mSelectedEntry = null;
            Entries.ClearAndAddRange(entries);
        }
    }
}
