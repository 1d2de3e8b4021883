/*
 * Holds the dashboard's widgets, the location they are filtered on and the layout last saved, and
 * reloads the widgets on a background task. The constructor reads the home location from the
 * factory, builds widgets from the given customization or from the default one found in the
 * database, and subscribes to customization updates only when none was given; Dispose removes that
 * subscription. ExecuteHotLink and the home command change the filter location and refresh, and
 * becoming selected also refreshes. An unchanged dashboard reloads its layout whenever a
 * customization update arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.Events;
using Newtonsoft.Json;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Dashboard
{
    //  The dashboard: the widgets its customization lists (SerializedData: the widget kinds in order), each showing what its query computes
    //  for the dashboard's location. Without a customization (given, the employee's or the location's default) it shows every widget the
    //  factory makes; a dashboard shown from its default customization follows changes to it. A hot link moves the dashboard to the link's location; the home command moves it back.
    public class WidgetManagerVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly WidgetFactoryDevice mFactory;
        private readonly int mHomeLocationId;
        /// <summary>
        /// The widget kinds as last loaded or saved; IsChanged compares against it, so it is reset
        /// after every layout load.
        /// </summary>
        private List<DashboardWidgetTypes> mSavedWidgetTypes;
        private int mFilterLocationId;
        private bool mIsSelected;

        public WidgetManagerVM(IDisplayManagerInfo info, WidgetFactoryDevice factory, WcfCustomization customization = null)
        {
            mInfo = info;
            mFactory = factory;
            mHomeLocationId = factory.GetHomeLocationId();
            // Starts unfiltered: IsFiltered stays false while the filter location equals the home
            // location.
            mFilterLocationId = mHomeLocationId;
            Widgets = info.ObservableCollectionFactory.Create<AbstractWidgetVM>();
            HomeCommand = info.CommandFactory.Create(x => ExecuteHotLink(new HotLinkNavigationInfo(mHomeLocationId)), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
            // With no default for the employee or the location, LoadLayout falls back to the
            // factory's default kinds.
            LoadLayout(customization ?? GetDefaultCustomization());
            if (customization == null)
            {
                info.EventManager.GetEvent<CustomizationUpdateEvent>().Subscribe(OnCustomizationUpdate);
            }
        }

        public ObservableCollectionRangeBase<AbstractWidgetVM> Widgets { get; }

        public ICommand HomeCommand { get; }

        public string FilterLocationName { get; private set; }

        public bool IsFiltered => mFilterLocationId != mHomeLocationId;

        public List<DashboardWidgetTypes> WidgetTypes => Widgets.Select(w => w.WidgetType).ToList();

        /// <summary>
        /// Order-sensitive: [SystemStatus, DeviceStatusList] against a saved [DeviceStatusList,
        /// SystemStatus] counts as changed.
        /// </summary>
        public bool IsChanged => !WidgetTypes.SequenceEqual(mSavedWidgetTypes);

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                if (value)
                {
                    Refresh();
                }
            }
        }

        public void ExecuteHotLink(HotLinkNavigationInfo target)
        {
            Log.Write("Dashboard: " + target.LogInfo());
            // target.Id is taken as a location id; the home command passes mHomeLocationId, which
            // sets IsFiltered back to false.
            mFilterLocationId = target.Id;
            FilterLocationName = target.DisplayName;
            OnPropertyChanged(nameof(FilterLocationName));
            OnPropertyChanged(nameof(IsFiltered));
            Refresh();
        }

        public void AddWidget(DashboardWidgetTypes widgetType)
        {
            var widget = mFactory.Create(widgetType);
            Widgets.Add(widget);
            Load(new List<AbstractWidgetVM> { widget });
        }

        public void RemoveWidget(AbstractWidgetVM widget)
        {
            Widgets.Remove(widget);
        }

        public string SerializeLayout()
        {
            return JsonConvert.SerializeObject(WidgetTypes);
        }

        /// <summary>
        /// Call after the serialized layout is stored, so IsChanged becomes false and customization
        /// updates apply again.
        /// </summary>
        public void LayoutSaved()
        {
            mSavedWidgetTypes = WidgetTypes;
        }

        public void Refresh()
        {
            Load(Widgets.ToList());
        }

        private void Load(List<AbstractWidgetVM> widgets)
        {
            // Copied before the background task starts, so every widget in the batch sees the same
            // location even if a hot link changes the field meanwhile.
            var filterLocationId = mFilterLocationId;
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.WidgetManagerRefresh, mInfo, () =>
            {
                IssuedToolTempDb.ExecuteAction(mInfo.DbConnectionString, filterLocationId, (connection, db) =>
                {
                    // Widgets load one after another on one connection; the list is a snapshot, so
                    // widgets added or removed during the load do not affect it.
                    widgets.ForEach(w => w.Load(db, filterLocationId));
                });
            });
        }

        private WcfCustomization GetDefaultCustomization()
        {
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var customizationDb = new CustomizationDb(connection, false);
                // The employee's default wins when someone is logged in and has one; otherwise the
                // location's default is used, and null results when neither exists.
                var id = (mInfo.IsEmployeeLoggedIn ? customizationDb.GetEmployeeDefaultIdForType(mInfo.CurrentEmployee.Id, CustomizationTypes.ToolCribDashboard) : null)
                         ?? customizationDb.GetLocationDefaultIdForType(mInfo.CurrentLocation.Id, CustomizationTypes.ToolCribDashboard);
                return id.HasValue ? new WcfCustomizationGetter(connection).GetByPrimaryKey(id.Value) : null;
            }
        }

        private void LoadLayout(WcfCustomization customization)
        {
            var widgetTypes = customization?.SerializedData == null
                ? mFactory.WidgetTypes
                : JsonConvert.DeserializeObject<List<DashboardWidgetTypes>>(customization.SerializedData);
            // Kinds the factory cannot create are dropped, and the saved kinds are then taken from
            // what was actually built, not from the serialized list.
            Widgets.ClearAndAddRange(widgetTypes.Select(mFactory.Create).Where(w => w != null));
            mSavedWidgetTypes = WidgetTypes;
        }

        private void OnCustomizationUpdate(int customizationId)
        {
            // Unsaved edits are kept: any update is ignored while the layout differs from the
            // saved one, and the customization id is not checked.
            if (!IsChanged)
            {
                LoadLayout(GetDefaultCustomization());
                // An unselected dashboard gets its data the next time IsSelected becomes true.
                if (mIsSelected)
                {
                    Refresh();
                }
            }
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Unsubscribe(OnCustomizationUpdate);
        }
    }
}
