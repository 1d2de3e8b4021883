using GuiShared;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControl.Database.Getters;
using System.Data.Common;
using ToolControlSystem;

namespace ToolControlGUI.Tools
{
    public partial class MassMoveHomeLocationVM : AbstractMassToolEditVM<HotLinkEditInfo>
    {
        private LocationTreeDisplay mNewHomeLocation;

        private ToolResponsibilityTransferVM mToolTransferer;

        public MassMoveHomeLocationVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {

        }

        /// <summary>
        /// A single home location move is capped at 4000 items.
        /// </summary>
        protected override int? MaxMassItems => 4000;

        protected override string WarningStringAddendum
        {
            get { return GUIStrings.MassToolHomeLocationWarning; }
        }

        public override void Execute()
        {
            // Execute only opens the picker, with OnHomeLocationPicked as the callback. Item
            // construction and sending both read mNewHomeLocation, so they depend on a location
            // having been picked.
            new ToolHomeLocationPickerOverlayVM(mInfo, null, OnHomeLocationPicked).Launch();
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);

            // NOT really needed but I am leaving them here just as a belt and suspenders for the underlying service call. 
            if(mLocalDeviceId != -1 && mLocalDeviceId != tool.DeviceLocationID)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NotForLocal);
            }
            if (tool.ParentToolID != null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ComponentOfLargerToolNotBehavior);
            }
            if (tool.PocketID != null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.PocketToolNotBehavior);
            }

            var issuedTool = new WcfIssuedToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            if (issuedTool != null && issuedTool.IssueBehavior == IssueBehavior.NoIssue)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NoIssueToolNotBehavior);
            }

            var location = mLocations.FirstOrDefault(l => l.Id == tool.DeviceLocationID);

            // A tool already in a device under the new home only needs its HomeLocationID changed.
            // Every other tool has to go through a responsibility transfer.
            if (location.LocationType.IsDevice() && mLocationTree.IsDescendant(tool.DeviceLocationID, mNewHomeLocation.Id))
            {
                tool.HomeLocationID = mNewHomeLocation.Id;

                var update = new WcfToolChangeUpdate(id: target.Id, toolChange: tool);

                return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, tool.DeviceLocationID, update, true);
            }

            // A tool outside the new home's subtree can only be moved if it has an issued-tool
            // record.
            if (issuedTool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NotIssueBehavior);
            }

            return new MassEditItem<int>(homeLocationId, tool.DeviceLocationID, target.Id, true);
        }

        protected override string GetUserPromptToConfirm()
        {
            return $"{GUIStrings.ChangeHomeLocation}{base.GetUserPromptToConfirm()}";
        }

        protected override bool SupportBatching(List<IMassEditItem> updates)
        {
            // The first item decides this, so a device's updates are treated as all one kind.
            // Plain tool id items go through the transfer VM and are not batched.
            return !(updates[0] is MassEditItem<int>);
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            var first = updates[0];
            ToolControlException tex = null;

            if (first is MassEditItem<int>)
            {
                // The transfer reports back through a callback. The event blocks this thread until
                // that callback has run.
                using (var resetEvent = new ManualResetEvent(false))
                {
                    // This line takes us to where we need to be and builds the cached stuffpile. 
                    // We can't use it until we process it so we need to wait until that happens.
                    var massEditItems = updates.Cast<MassEditItem<int>>();
                    mToolTransferer = new ToolResponsibilityTransferVM(mInfo,
                        massEditItems.Select(x => x.Update).ToList(),
                        deviceLocationId,
                        mNewHomeLocation.Id,
                        mInfo.CurrentEmployee.Id,
                        mInfo.UserDefinedFieldCache,
                        (string progress) =>
                        {
                            RefreshProgressBar($"{GUIStrings.Device}: ({mCurrentDevice})/({mTotalDeviceCount}) {progress}");
                        },
                        (ToolControlException result) =>
                        {
                            // The result is stored before Set, so it is visible once WaitOne
                            // returns.
                            tex = result;
                            resetEvent.Set();
                        });
                    mToolTransferer.Execute();

                    resetEvent.WaitOne(); // We need to wait to have the cache before we can use it for the next one. 

                    // If we threw something, we need to quit out. I don't want to do it 
                    // by doing a "throw" here because that creates a loop within the error handlers.
                    if(tex != null)
                    {
                        throw tex;
                    }
                }
                // We don't need to report back to the Device, just to the side effect
                // of passing in the cache.
            }
            else if(first is MassEditItem<WcfToolChangeUpdate>)
            {
                var massEditItems = updates.Cast<MassEditItem<WcfToolChangeUpdate>>();
                // Direct tool changes for this device go out through the updater factory in one
                // call.
                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, massEditItems.Select(u => u.Update).ToList(), deviceLocationId, mLocalDeviceId);
            }
        }
    }
}
