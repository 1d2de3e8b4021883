using ToolControlGUI.Locations;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Adds an instance of a master tool: homed at this device where it keeps its own database, else at the current
    /// location when a tool can live there, else where the user picks
    /// </summary>
    public class ToolInstanceAddManager
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly int mMasterToolId;

        public ToolInstanceAddManager(IDisplayManagerInfo info, int masterToolId, int currentLocationId, int? localLocationId)
        {
            mInfo = info;
            mMasterToolId = masterToolId;
            if (localLocationId.HasValue)
            {
                Add(localLocationId.Value);
            }
            else if (info.CurrentLocation.Id == currentLocationId && info.CurrentLocation.LocationType.IsValidToolHome())
            {
                Add(currentLocationId);
            }
            else
            {
                new ToolHomeLocationPickerOverlayVM(info, null, location => Add(location.Id), currentLocationId).Launch();
            }
        }

        private void Add(int homeLocationId)
        {
            new ToolAddOverlayVM(mInfo, mMasterToolId, mInfo.CurrentEmployee, homeLocationId).Launch();
        }
    }
}
