/*
 * Offers every public static property of WPF's Brushes as a colour to pick. Select and cancel both
 * finish the overlay and then pass the chosen brush, or null, to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  The named colours to choose from; the callback gets the chosen brush, or null when cancelled
    public class ColorPickerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<Brush> mCallback;

        public ColorPickerOverlayVM(IDisplayManagerInfo info, Action<Brush> callback)
            : base(info)
        {
            mCallback = callback;
            // Reflection reads each static Brushes property with a null target. The list keeps
            // whatever property order reflection returns.
            Colors = typeof(Brushes).GetProperties().Select(p => (Brush)p.GetValue(null)).ToList();
            SelectCommand = info.CommandFactory.Create(x => Finish(x as Brush), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay, true);
            CancelCommand = info.CommandFactory.Create(x => Finish(null), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay, true);
        }

        public List<Brush> Colors { get; }
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        private void Finish(Brush color)
        {
            // The overlay finishes before the callback runs, so the callback always sees it
            // already finished.
            OnFinished();
            mCallback?.Invoke(color);
        }
    }
}
