using ToolControlSystem.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    /// <summary>
    /// Adapts an IScreenObject into a menu item. Both the full and the short name come from the
    /// wrapped object's DisplayName.
    /// </summary>
    public class EmbeddedDisplayMenuWrapper<T> : IMenuButtonProvider where T : IScreenObject
    {
        private readonly T mWrappedObject;

        public EmbeddedDisplayMenuWrapper(T objectToWrap, Action<T> selectCallback, IDisplayManagerBase info, ToolControlSystem.Enums.ConditionLocations location)
        {
            mWrappedObject = objectToWrap;
            // Selecting calls the callback with the wrapped object and ignores the command
            // parameter. A null callback makes selection do nothing.
            SelectCommand = info.CommandFactory.Create((r) => selectCallback?.Invoke(mWrappedObject), location, HandlerType.DisplayOverlay_Background, true, true);
        }


        public string DisplayName => mWrappedObject?.DisplayName;

        public string ShortDisplayName => mWrappedObject?.DisplayName;

        public ICommand SelectCommand { get; }
    }
}
