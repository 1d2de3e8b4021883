/*
 * Holds the recipient and courier lists for binding, along with the two selections, each of which
 * raises a property change when set. Finish is allowed only when both are chosen. Finish and
 * Cancel each run the base command first and then answer the callback.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  Picks who receives the delivered tools and who carries them; the callback gets both, or nulls when cancelled
    public class ToolDeliveryEmployeeSelectOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Cleared on the first answer, so the callback runs at most once even if both Finish and
        /// Cancel fire.
        /// </summary>
        private Action<WcfEmployee, WcfEmployee> mCallback;
        private WcfEmployee mSelectedRecipient;
        private WcfEmployee mSelectedCourier;

        public ToolDeliveryEmployeeSelectOverlayVM(IDisplayManagerInfo info, List<WcfEmployee> recipients, List<WcfEmployee> couriers,
            Action<WcfEmployee, WcfEmployee> callback)
            : base(GUIStrings.SelectEmployeeForToolDelivery, info)
        {
            Recipients = recipients;
            Couriers = couriers;
            mCallback = callback;
        }

        public List<WcfEmployee> Recipients { get; }
        public List<WcfEmployee> Couriers { get; }

        public WcfEmployee SelectedRecipient
        {
            get => mSelectedRecipient;
            set
            {
                mSelectedRecipient = value;
                OnPropertyChanged(nameof(SelectedRecipient));
            }
        }

        public WcfEmployee SelectedCourier
        {
            get => mSelectedCourier;
            set
            {
                mSelectedCourier = value;
                OnPropertyChanged(nameof(SelectedCourier));
            }
        }

        /// <summary>
        /// Both picks are required; while either is null the finish command cannot run.
        /// </summary>
        protected override bool FinishCommandCanExecute() => SelectedRecipient != null && SelectedCourier != null;

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            Answer(SelectedRecipient, SelectedCourier);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            Answer(null, null);
        }

        /// <summary>
        /// The callback is taken and cleared before it is invoked, so a second Finish or Cancel,
        /// even one raised from inside the callback, finds null and does nothing.
        /// </summary>
        private void Answer(WcfEmployee recipient, WcfEmployee courier)
        {
            var callback = mCallback;
            mCallback = null;
            callback?.Invoke(recipient, courier);
        }
    }
}
