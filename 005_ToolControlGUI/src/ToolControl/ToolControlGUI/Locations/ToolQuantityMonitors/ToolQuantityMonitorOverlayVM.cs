/*
 * Backs an overlay that edits the minimum, maximum, reorder point and reorder quantity of one
 * quantity monitor. The values are held as strings while editing. Save parses each field to a
 * nullable decimal and validates all four against the monitor; only then does it write them back
 * and mark the monitor changed. Save and Cancel both end in OnFinished, which passes the cancelled
 * flag to the callback before running the base OnFinished.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class ToolQuantityMonitorOverlayVM : AbstractOverlayVM
    {
        private Action<bool> mCallback;
        /// <summary>
        /// This flag stays false unless Cancel runs, so a successful save reports false to the
        /// callback.
        /// </summary>
        private bool mCancelled;

        public WcfToolQuantityMonitor QuantityMonitor { get; }

        /// <summary>
        /// The fields are strings so that a blank entry can mean no value.
        /// </summary>
        public string Minimum { get; set; }
        public string Maximum { get; set; }
        public string ReorderPoint { get; set; }
        public string ReorderQuantity { get; set; }

        public ToolQuantityMonitorOverlayVM(IDisplayManagerInfo info, WcfToolQuantityMonitor qtyMonitor, Action<bool> callback) : base(info)
        {
            mCallback = callback;
            QuantityMonitor = qtyMonitor;
            // A null value becomes a null string, so the field starts empty.
            Minimum = qtyMonitor.Minimum?.ToString();
            Maximum = qtyMonitor.Maximum?.ToString();
            ReorderPoint = qtyMonitor.ReorderPoint?.ToString();
            ReorderQuantity = qtyMonitor.ReorderQuantity?.ToString();
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolQuantityMonitorOverlay_Save, HandlerType.ShowError) {
                CanExecuteDelegate = x => {
                    return true;
                },
                ExecuteDelegate = x => {
                    SaveCommandExecute();
                }
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolQuantityMonitorOverlay_Cancel, HandlerType.ShowError) {
                CanExecuteDelegate = x => {
                    return true;
                },
                ExecuteDelegate = x => {
                    CancelCommandExecute();
                }
            };
        }

        public ICommand SaveCommand { get; }
        private void SaveCommandExecute()
        {
            // All parsing happens before validation. The first field that is not numeric throws at
            // once, so later fields go unchecked.
            decimal? minimum = StringToDecimal(Minimum, FieldTypes.Minimum);
            decimal? maximum = StringToDecimal(Maximum, FieldTypes.Maximum);
            decimal? reorderPoint = StringToDecimal(ReorderPoint, FieldTypes.QtyReorderPoint);
            decimal? reorderQuantity = StringToDecimal(ReorderQuantity, FieldTypes.ReorderQuantity);

            List<ValidationError> validationErrors = WcfToolQuantityMonitorValidator.Validate(
                QuantityMonitor,
                minimum,
                maximum,
                reorderPoint,
                reorderQuantity
            );
            // Any validation error throws before the assignments below, leaving the monitor
            // untouched.
            if (validationErrors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolQuantityMonitorOverlay_Save, validationErrors);
            }

            QuantityMonitor.Minimum = minimum;
            QuantityMonitor.Maximum = maximum;
            QuantityMonitor.ReorderPoint = reorderPoint;
            QuantityMonitor.ReorderQuantity = reorderQuantity;
            // IsChanged marks the monitor so the editor's GetUpdate includes it.
            QuantityMonitor.IsChanged = true;
            OnFinished();
        }

        private decimal? StringToDecimal(string value, FieldTypes fieldType)
        {
            // A blank or whitespace entry clears the value to null instead of failing.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            // TryParse uses the current culture. For example, "abc" fails and throws an
            // InvalidData error carrying the field type and the raw text.
            if (decimal.TryParse(value, out var result))
            {
                return result;
            }
            throw new ToolControlValidationException(ConditionLocations.ToolQuantityMonitorOverlay_ConvertToDecimal, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.InvalidData, fieldType, value) });
        }

        public ICommand CancelCommand { get; }
        private void CancelCommandExecute()
        {
            // The flag is set before OnFinished so that the callback receives true.
            mCancelled = true;
            OnFinished();
        }

        protected override void OnFinished()
        {
            // The callback runs before the base OnFinished.
            mCallback?.Invoke(mCancelled);
            base.OnFinished();
        }
    }
}
