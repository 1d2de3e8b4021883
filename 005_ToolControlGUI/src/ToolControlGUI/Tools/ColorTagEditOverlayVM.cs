/*
 * Overlay view model that parses a typed colour tag and reports it through a callback. Save parses
 * the text, closes the overlay and passes the value on. Cancel closes the overlay and passes null.
 * Both commands use the same condition location for their errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Asks for a tool's color id tag, written in hexadecimal as it is shown. The callback gets the tag when the user saves, null when the user cancels.
    /// </summary>
    public class ColorTagEditOverlayVM : AbstractOverlayVM
    {
        private readonly Action<int?> mCallback;

        public ColorTagEditOverlayVM(IDisplayManagerInfo info, int toolId, Action<int?> callback)
            : base(info)
        {
            ToolId = toolId;
            mCallback = callback;
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CmdChangeColorTagForToolCommand, HandlerType.ShowError)
            {
                ExecuteDelegate = x => SaveCommandExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CmdChangeColorTagForToolCommand, HandlerType.ShowError)
            {
                ExecuteDelegate = x =>
                {
                    OnFinished();
                    mCallback?.Invoke(null);
                }
            };
        }

        public int ToolId { get; }
        public string ColorTag { get; set; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        private void SaveCommandExecute()
        {
            // Trims, then parses as hexadecimal with the invariant culture. "1A" gives 26, " ff "
            // gives 255, and "FFFFFFFF" gives -1. Null, empty text, a "0x" prefix and non-hex
            // characters all fail.
            if (!int.TryParse(ColorTag?.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int tag))
            {
                // The callback is not called; the thrown validation error goes to the command's
                // error handling.
                throw new ToolControlValidationException(ConditionLocations.CmdChangeColorTagForToolCommand,
                    new List<ValidationError> { new ValidationError(ToolId, ValidationErrorTypes.InvalidData, FieldTypes.ColorIdTag, ColorTag) });
            }
            // In both commands the overlay is finished before the callback runs.
            OnFinished();
            mCallback?.Invoke(tag);
        }
    }
}
