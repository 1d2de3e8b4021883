/*
 * Opens the location tree picker for choosing a favorite, titled with the localized select and
 * favorite strings. It passes the current location's id to the base picker, offers only location
 * types that pass IsValidLocationFavorite, and hands the chosen display to the callback.
 */
using GuiShared;
using System;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Favorites
{
    /// <summary>
    /// Picker for adding a favortie.  List all work orders and work locations.
    /// </summary>
    public class FavoriteLocationTreePickerOverlayVM : LocationTreePickerOverlayVM
    {
        public FavoriteLocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, Action<LocationTreeDisplay> callback) : base(info, task, GUIStrings.Select + ": "+ GUIStrings.Favorite, info.CurrentLocation.Id, callback, type => type.IsValidLocationFavorite())
        {
        }
    }
}
