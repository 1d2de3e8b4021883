using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Dashboard
{
    //  The system status: the tools issued under the dashboard's location (Filtered) and in the whole system (Total)
    public class SystemStatusWidgetVM : AbstractWidgetVM
    {
        public SystemStatusWidgetVM(IDisplayManagerInfo info)
            : base(info, DashboardWidgetTypes.SystemStatus)
        {
        }

        public SystemStatusDataDisplay Filtered { get; private set; }

        public SystemStatusDataDisplay Total { get; private set; }

        public override void Load(IssuedToolTempDb db, int filterLocationId)
        {
            Filtered = db.GetFilteredSystemStatusDisplay();
            Total = db.GetTotalSystemStatusDisplay();
            OnPropertyChanged(nameof(Filtered));
            OnPropertyChanged(nameof(Total));
        }
    }
}
