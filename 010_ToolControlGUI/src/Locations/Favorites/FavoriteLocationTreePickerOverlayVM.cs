/*
 * Opens a location tree picker for choosing a favorite. It starts at the display's current
 * location, and its title is built from localized strings. Only location types that pass
 * IsValidLocationFavorite can be chosen.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Favorites
{
    public class FavoriteLocationTreePickerOverlayVM : LocationTreePickerOverlayVM
    {
        public FavoriteLocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, Action<LocationTreeDisplay> callback)
            : base(info, task, $"{GUIStrings.Select}: {GUIStrings.Favorite}", info.CurrentLocation.Id, callback, 
                  (LocationTypes type) => { return type.IsValidLocationFavorite(); })
        {
        }
    }
}
