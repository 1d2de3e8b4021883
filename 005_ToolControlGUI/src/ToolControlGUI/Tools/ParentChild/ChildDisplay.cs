/*
 * One row of a kit's child grid: a template slot (master tool, generic location, minimum and
 * reload quantities, condition) with an optional assigned tool. When a tool is assigned,
 * tool-level members such as ToolInfo, pocket, statuses, issued state and descriptions come from
 * it; with no tool they are null, empty or false. The home location path is looked up once in the
 * constructor from the tool's home and device locations, so the connection is used only there.
 */
using System.Collections.ObjectModel;
using System.Data.Common;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// A child of a kit as the kit grid shows it: the template's place (master tool, generic location, quantities)
    /// and the tool instance assigned to it, if any
    /// </summary>
    public class ChildDisplay : AbstractToolDisplay
    {
        /// <summary>
        /// One shared empty collection is returned when no tool is assigned, so bindings never get
        /// null.
        /// </summary>
        private static readonly ReadOnlyObservableCollection<ToolStatusDisplay> mNoStatuses =
            new ReadOnlyObservableCollection<ToolStatusDisplay>(new ObservableCollection<ToolStatusDisplay>());

        /// <summary>
        /// Supplies the string formats and the user-defined field titles, which come from the cache
        /// whether or not a tool is assigned.
        /// </summary>
        private readonly ToolDisplayCache mInfoCache;
        private ChildConditions mCondition;
        private string mHomeLocationPath;

        public ChildDisplay(DbConnection dbConnection, WcfMasterTool masterTool, ToolDisplay tool, WcfLocationGeneric locationGeneric,
            decimal minQuantity, decimal? reloadQuantity, ChildConditions condition, ToolDisplayCache toolDisplayCache)
            : base(toolDisplayCache.PrimaryStringFormat, toolDisplayCache.DetailsStringFormat)
        {
            mInfoCache = toolDisplayCache;
            MasterTool = masterTool;
            LocationGeneric = locationGeneric;
            MinQuantity = minQuantity;
            ReloadQuantity = reloadQuantity;
            mCondition = condition;
            // The home path lookup below reads the tool's ToolInfo, so it runs only when a tool is
            // given.
            SetAssignedTool(tool);
            if (tool != null)
            {
                mHomeLocationPath = new LocationTreeDb(dbConnection).GetLocationPath(tool.ToolInfo.HomeLocationID, tool.ToolInfo.DeviceLocationID);
            }
        }

        public ToolDisplay AssignedToolDisplay { get; private set; }

        public WcfLocationGeneric LocationGeneric { get; }

        public decimal MinQuantity { get; }

        public decimal? ReloadQuantity { get; }

        public ChildConditions Condition
        {
            get => mCondition;
            set
            {
                mCondition = value;
                OnPropertyChanged("Condition");
            }
        }

        public string HomeLocationPath
        {
            get => mHomeLocationPath;
            set
            {
                mHomeLocationPath = value;
                OnPropertyChanged("HomeLocationPath");
            }
        }

        /// <summary>
        /// Re-points every tool-derived member at the new tool, and a null tool clears them. The
        /// empty property name tells bindings that all properties changed. HomeLocationPath is not
        /// recomputed here.
        /// </summary>
        public void SetAssignedTool(ToolDisplay tool)
        {
            AssignedToolDisplay = tool;
            ToolInfo = tool?.ToolInfo;
            IssueUnit = tool?.IssueUnit;
            PocketInfo = tool?.PocketInfo;
            CompartmentInfo = tool?.CompartmentInfo;
            OnPropertyChanged(string.Empty);
        }

        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection
        {
            get => AssignedToolDisplay?.ToolStatusesCollection ?? mNoStatuses;
            // Writes are ignored because the collection always comes from the assigned tool.
            protected set { }
        }

        public override string UserDefinedFieldTitle01 => mInfoCache.UserDefinedFieldTitle01;

        public override string UserDefinedFieldTitle02 => mInfoCache.UserDefinedFieldTitle02;

        public override string StatusDescriptionString => AssignedToolDisplay?.StatusDescriptionString;

        public override string IssuedToolDescriptionString => AssignedToolDisplay?.IssuedToolDescriptionString;

        public override bool IsIssuedForEmployee(int? employeeId = null)
        {
            // With no assigned tool, the child counts as not issued.
            return AssignedToolDisplay?.IsIssuedForEmployee(employeeId) ?? false;
        }
    }
}
