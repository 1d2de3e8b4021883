/*
 * Gives a device menu overlay its title, a button list that subclasses fill, and back and finish
 * commands. Both commands end the overlay through HardCancel, back as Cancelled and finish as
 * Submitted, and OnFinished runs the post-exit action after the base finishing is done.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    //  A titled menu of the device: a list of buttons (mMenuOptionsCollection) and a back button; postExitAction runs when it closes
    public abstract class AbstractDeviceMenuVM<T> : AbstractOverlayVM where T : IDisplayManagerInfo
    {
        protected readonly T mDeviceInfo;
        protected readonly ObservableCollectionRangeBase<IMenuButtonProvider> mMenuOptionsCollection;
        private readonly Action mPostExitAction;

        protected AbstractDeviceMenuVM(T info, string title, Action postExitAction = null)
            : base(info)
        {
            mDeviceInfo = info;
            mPostExitAction = postExitAction;
            Title = title;
            // Created through the info's factory; subclasses add the buttons that MenuOptions
            // exposes.
            mMenuOptionsCollection = info.ObservableCollectionFactory.Create<IMenuButtonProvider>();
            BackCommand = info.CommandFactory.Create(x => CancelCommandExecute(), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
            // Both commands use the CancelCommand condition location; finishing differs from
            // backing out only in the finish type passed to HardCancel, which subclasses can
            // change by overriding the execute methods.
            FinishCommand = info.CommandFactory.Create(x => FinishCommandExecute(), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
        }

        public string Title { get; }
        public ObservableCollectionRangeBase<IMenuButtonProvider> MenuOptions => mMenuOptionsCollection;
        public ICommand BackCommand { get; }
        public ICommand FinishCommand { get; }

        protected virtual void FinishCommandExecute()
        {
            HardCancel(OverlayFinishTypes.Submitted);
        }

        protected virtual void CancelCommandExecute()
        {
            HardCancel(OverlayFinishTypes.Cancelled);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            mPostExitAction?.Invoke();
        }
    }
}
