using Common;
using GuiShared.Events;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;

namespace ToolControlGUI.Dashboard
{
    //  A widget of the dashboard: its kind, its title, and what its query computes for the dashboard's location
    public abstract class AbstractWidgetVM : NotifyPropertyChangedBase
    {
        protected readonly IDisplayManagerInfo mInfo;

        protected AbstractWidgetVM(IDisplayManagerInfo info, DashboardWidgetTypes widgetType)
        {
            mInfo = info;
            WidgetType = widgetType;
        }

        public DashboardWidgetTypes WidgetType { get; }

        public string Title => LocalizedEnumConverter.GetText(typeof(DashboardWidgetTypes), WidgetType);

        /// <summary>
        /// Runs the widget's query on the dashboard's issued tools, filtered on the location
        /// </summary>
        public abstract void Load(IssuedToolTempDb db, int filterLocationId);

        /// <summary>
        /// Asks for the dashboard to show the location of the row (the state manager hands it to the widget manager)
        /// </summary>
        protected void RequestHotLink(HotLinkListProviderBase item)
        {
            mInfo.EventManager.GetEvent<HotLinkRequestEvent>().Publish(new HotLinkNavigationInfo(item.ObjectName, HotLinkTargetTypes.ToolControlReportsOnlineUniqueReceiver,
                item.ObjectId, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
        }
    }
}
