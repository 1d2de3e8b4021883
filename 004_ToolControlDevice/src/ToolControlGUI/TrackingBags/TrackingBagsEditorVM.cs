/*
 * View model of an overlay that lists tracking bags read from the database and lets a permitted
 * user add a bag by tag or delete the selected one through a service call. After each add or
 * delete it clears the input or selection and reloads the whole list, so the grid shows the
 * database state after the change. Both commands stay disabled when canManage is false.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.TrackingBags
{
    //  The service's tracking bags, each with its tag and the tools in process it carries; with the permission to manage them a bag is
    //  made for a new tag or deleted. bagTag fills the new tag; launch shows the editor at once
    public class TrackingBagsEditorVM : AbstractOverlayVM
    {
        private readonly bool mCanManage;
        private string mNewTag;
        private WcfTrackingBag mSelectedBag;

        public TrackingBagsEditorVM(IDisplayManagerInfo info, bool canManage, ServiceConnectionParameters serviceConnectionParameters, string bagTag, bool launch,
            Action<OverlayFinishTypes> closedCallback)
            : base(info, 0, closedCallback)
        {
            mCanManage = canManage;
            mNewTag = bagTag;
            // Null connection parameters leave Service null instead of throwing.
            Service = serviceConnectionParameters?.DisplayDetails;
            Bags = info.ObservableCollectionFactory.Create<WcfTrackingBag>();
            // Add needs a non-blank tag, and the tag is trimmed before sending, so "  B12 " is
            // sent as "B12".
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DbTrackingBagUpdate, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => mCanManage && !string.IsNullOrWhiteSpace(NewTag),
                ExecuteDelegate = x => UpdateBag(NewTag.Trim(), false)
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DbTrackingBagUpdate, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => mCanManage && SelectedBag != null,
                ExecuteDelegate = x => UpdateBag(SelectedBag.Tag, true)
            };
            CloseCommand = info.CommandFactory.Create(x => HardCancel(OverlayFinishTypes.Submitted), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
            // Loaded before any launch, so the list is already filled when the overlay first
            // appears.
            LoadBags();
            if (launch)
            {
                Launch();
            }
        }

        public string Service { get; }

        public bool CanManage => mCanManage;

        public ObservableCollectionRangeBase<WcfTrackingBag> Bags { get; }

        public WcfTrackingBag SelectedBag
        {
            get { return mSelectedBag; }
            set
            {
                mSelectedBag = value;
                OnPropertyChanged();
            }
        }

        public string NewTag
        {
            get { return mNewTag; }
            set
            {
                mNewTag = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand CloseCommand { get; }

        private void LoadBags()
        {
            Bags.ClearAndAddRange(new DbSyncer(mInfo).StreamTrackingBags());
        }

        private void UpdateBag(string bagTag, bool isDeleting)
        {
            // The id the service returns is only used for the log line.
            var bagId = mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DbTrackingBagUpdate, () => mInfo.ServiceInterface.TrackingBagUpdate(bagTag, isDeleting));
            Log.Write($"Tracking bag {bagId} ({bagTag}) {(isDeleting ? "deleted" : "added")}");
            if (!isDeleting)
            {
                // The typed tag is cleared only after an add; a delete leaves the input box as it
                // was.
                NewTag = null;
            }
            // The selection is cleared before reloading, because the reload replaces every item in
            // Bags.
            SelectedBag = null;
            LoadBags();
        }
    }
}
