/*
 * Overlay view model for choosing whether a pocket uses a custom tolerance and, if so, its value.
 * An initial value starts it in custom mode at that value; a null starts default mode at zero. The
 * increase and decrease commands step by one, only in custom mode and within the pocket
 * validator's limits, and the toggle switches modes. Finish is enabled only when the choice
 * differs from the start and reports (changed, value or null) to the callback. Cancel reports
 * (false, null).
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Pockets
{
    public class ToleranceEditVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Kept for comparison on finish; null means the default tolerance was in use.
        /// </summary>
        private readonly int? mInitialCustomTolerance;
        private readonly Action<bool, int?> mResultCallback;

        private int mCustomTolerance;
        private bool mIsCustomTolerance;

        public ICommand IncreaseToleranceCommand { get; }

        public ICommand DecreaseToleranceCommand { get; }

        public ICommand ToggleIsCustomToleranceCommand { get; }

        /// <summary>
        /// Caller-supplied text shown for the default choice.
        /// </summary>
        public string DefaultValueString { get; }

        public ToleranceEditVM(string title, IDisplayManagerInfo info, int? initialCustomTolerance, string defaultString, Action<bool, int?> resultCallback)
            : base(title, info, HelpMenuKey.Empty, false)
        {
            mInitialCustomTolerance = initialCustomTolerance;
            mResultCallback = resultCallback;

            DefaultValueString = defaultString;
            if (mInitialCustomTolerance.HasValue)
            {
                mCustomTolerance = mInitialCustomTolerance.Value;
                mIsCustomTolerance = true;
            }
            else
            {
                // If the user later switches to custom, stepping starts from zero.
                mCustomTolerance = 0;
                mIsCustomTolerance = false;
            }

            IncreaseToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToleranceEditVM_IncreaseToleranceCommand, HandlerType.Silent, true)
            {
                CanExecuteDelegate = x => IncreaseToleranceCommandCanExecute(),
                ExecuteDelegate = x => IncreaseToleranceCommandExecute(),
            };

            DecreaseToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToleranceEditVM_DecreaseToleranceCommand, HandlerType.Silent, true)
            {
                CanExecuteDelegate = x => DecreaseToleranceCommandCanExecute(),
                ExecuteDelegate = x => DecreaseToleranceCommandExecute(),
            };

            ToggleIsCustomToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToleranceEditVM_ToggleIsCustomToleranceCommand, HandlerType.Silent, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ToggleIsCustomToleranceCommandExecute(),
            };
        }

        private bool IncreaseToleranceCommandCanExecute()
        {
            // Disabled in default mode, and it stops once the value reaches MaxToleranceLevel.
            return (IsCustomTolerance && CustomTolerance < MaxToleranceLevel);
        }

        private void IncreaseToleranceCommandExecute()
        {
            // The guard keeps the value in range even if Execute is called while CanExecute would
            // be false.
            if (IncreaseToleranceCommandCanExecute())
            {
                CustomTolerance++;
            }
        }

        private bool DecreaseToleranceCommandCanExecute()
        {
            return (IsCustomTolerance && CustomTolerance > MinToleranceLevel);
        }

        private void DecreaseToleranceCommandExecute()
        {
            if (DecreaseToleranceCommandCanExecute())
            {
                CustomTolerance--;
            }
        }

        /// <summary>
        /// The setter applies no limits; only the step commands enforce the minimum and maximum.
        /// </summary>
        public int CustomTolerance
        {
            get { return mCustomTolerance; }
            set
            {
                mCustomTolerance = value;
                OnPropertyChanged();
            }
        }

        public bool IsCustomTolerance
        {
            get
            {
                return mIsCustomTolerance;
            }
            set
            {
                mIsCustomTolerance = value;
                OnPropertyChanged();
            }
        }

        private void ToggleIsCustomToleranceCommandExecute()
        {
            // Toggling leaves CustomTolerance as it is, so switching back to custom restores the
            // last value.
            IsCustomTolerance = !IsCustomTolerance;
        }

        /// <summary>
        /// Both limits come from the pocket validator's constants.
        /// </summary>
        public int MaxToleranceLevel => ToolControl.Database.Validators.WcfPocketValidator.MAX_TOLERANCE;

        public int MinToleranceLevel => ToolControl.Database.Validators.WcfPocketValidator.MIN_TOLERANCE;

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            // Base finish runs first, then the callback receives whether anything changed and the
            // custom value, or null for default. For example, starting at 3 and stepping to 5
            // gives (true, 5).
            mResultCallback?.Invoke(ToleranceChanged(), IsCustomTolerance ? CustomTolerance : (int?)null);
        }

        protected override void CancelCommandExecute()
        {
            // Cancel always reports no change and no value, before the base cancel runs.
            mResultCallback?.Invoke(false, default);
            base.CancelCommandExecute();
        }

        /// <summary>
        /// Compares the final state with the start. Initial 4 with custom off gives true, and
        /// initial 4 with custom still at 4 gives false. No initial value with custom on gives true
        /// for any value, and no initial value with custom off gives false.
        /// </summary>
        bool ToleranceChanged()
        {
            if (mInitialCustomTolerance.HasValue)
            {
                if (!IsCustomTolerance || mInitialCustomTolerance != CustomTolerance)
                {
                    return true;
                }
            }
            else
            {
                if (IsCustomTolerance)
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish stays disabled until the choice differs from the starting state.
            return ToleranceChanged();
        }
    }
}
