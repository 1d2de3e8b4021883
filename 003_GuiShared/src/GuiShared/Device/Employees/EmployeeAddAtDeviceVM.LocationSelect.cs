using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.Employees
{
    public partial class EmployeeAddAtDeviceVM
    {
        //  The user picks the location the new employee gets a profile at; cancelling picks none
        private void ShowLocationSelect(List<LocationTreeProfilePicker> locations)
        {
            // Each location becomes one selector button; cancelling calls OnLocationSelected with
            // null, so that handler must accept having no location.
            new DialogMultiButtonVM(Info, GUIStrings.Select + ": " + GUIStrings.Location,
                locations.Select(l => new ScreenObjectSelectorDisplay(l, x => OnLocationSelected((LocationTreeProfilePicker)x), Info)).ToList(),
                true, () => OnLocationSelected(null)).Launch();
        }
    }
}
