/*
 * Holds a status list widget's rows, which come from a query that receives the dashboard's
 * location id, and turns a selected row into a hot link request. Load passes the location filter
 * to the query, clears the selection field and replaces all rows at once. Every non-null selection
 * publishes a hot link, unlike the bar chart, where only location entries do.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Dashboard
{
    //  A status list (devices or work locations under the dashboard's location); choosing a row shows the dashboard of its location
    public class StatusListWidgetVM : AbstractWidgetVM
    {
        private readonly Func<IssuedToolTempDb, int, List<DashboardStatusDisplay>> mQuery;
        private DashboardStatusDisplay mSelectedItem;

        public StatusListWidgetVM(IDisplayManagerInfo info, DashboardWidgetTypes widgetType, Func<IssuedToolTempDb, int, List<DashboardStatusDisplay>> query)
            : base(info, widgetType)
        {
            mQuery = query;
            Items = info.ObservableCollectionFactory.Create<DashboardStatusDisplay>();
        }

        public ObservableCollectionRangeBase<DashboardStatusDisplay> Items { get; }

        public DashboardStatusDisplay SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                OnPropertyChanged();
                if (value != null)
                {
                    RequestHotLink(value);
                }
            }
        }

        public override void Load(IssuedToolTempDb db, int filterLocationId)
        {
            var items = mQuery(db, filterLocationId);
            // Set on the field, so clearing the selection during a reload triggers no navigation.
            mSelectedItem = null;
            Items.ClearAndAddRange(items);
        }
    }
}
