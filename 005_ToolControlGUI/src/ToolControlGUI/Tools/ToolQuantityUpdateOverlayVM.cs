/*
 * Quantity is a text property, prefilled with the current quantity or left blank in reload mode.
 * Save parses it as a decimal and rejects text that is not a number or is negative with a
 * validation exception. Otherwise it closes the overlay and hands the result to the callback.
 * Cancel only finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Asks for a tool's quantity: the new quantity, or when reloading the quantity added to the current one.
    /// The callback gets the resulting quantity when the user saves.
    /// </summary>
    public class ToolQuantityUpdateOverlayVM : AbstractOverlayVM
    {
        private readonly Action<decimal> mCallback;

        public ToolQuantityUpdateOverlayVM(IDisplayManagerInfo info, ToolDisplay tool, Action<decimal> callback, bool reloading = false)
            : base(info)
        {
            Tool = tool;
            mCallback = callback;
            IsReloading = reloading;
            // Reloading starts blank because the entry is an amount to add, not the total.
            Quantity = reloading ? null : tool.ToolInfo.Quantity.ToString();
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CmdChangeToolQuantityCommand, HandlerType.ShowError)
            {
                ExecuteDelegate = x => SaveCommandExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CmdChangeToolQuantityCommand, HandlerType.ShowError)
            {
                ExecuteDelegate = x => OnFinished()
            };
        }

        public ToolDisplay Tool { get; }
        public bool IsReloading { get; }
        public string Quantity { get; set; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        private void SaveCommandExecute()
        {
            // TryParse uses the current culture; null or unparseable text fails, and so does a
            // value such as -1.
            if (!decimal.TryParse(Quantity, out decimal entered) || entered < 0)
            {
                // When this is thrown the overlay does not finish and the callback is not called.
                throw new ToolControlValidationException(ConditionLocations.CmdChangeToolQuantityCommand,
                    new List<ValidationError> { new ValidationError(Tool.Id, ValidationErrorTypes.InvalidData, FieldTypes.Quantity, Quantity) });
            }
            OnFinished();
            // With a current quantity of 3, a reload entry of 2.5 gives 5.5; without reloading,
            // the same entry gives 2.5. The overlay finishes before the callback runs.
            mCallback?.Invoke(IsReloading ? Tool.ToolInfo.Quantity + entered : entered);
        }
    }
}
