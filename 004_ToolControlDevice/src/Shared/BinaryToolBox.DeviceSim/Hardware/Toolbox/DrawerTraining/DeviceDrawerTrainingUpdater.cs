/*
 * Applies a retrained foam-file layout for one drawer to the device database and collects the tool
 * changes that result. ManageUpdate first marks the drawer's camera training invalid. It then
 * detaches tools from removed pockets, which means every pocket in the drawer when no removed list
 * is given. Next, for each added or updated item it makes sure a default tool exists, reuses or
 * creates the ROI and pocket, and queues a tool change. A second pass rebuilds pallet parent/child
 * links, and a final drawer pending update is recorded. Callers read ToolUpdatesNeeded and
 * OrphanedTools after ManageUpdate returns.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.Validators;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Database update manager for drawer training, where ManageUpdate does the work and
    /// GetUpdateType names the update.
    /// </summary>
    public class DeviceDrawerTrainingUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Each entry pairs a foam file item with an existing tool id, and a tool id of -1 means
        /// there is no existing tool, so a new tool update is queued.
        /// </summary>
        readonly List<(FoamFileItem item, int toolId)> mAddedOrUpdatedItems;
        /// <summary>
        /// A null list means every pocket of the drawer at this location is detached, while an
        /// empty list means nothing is removed.
        /// </summary>
        readonly List<FoamFileItem> mRemovedItems;
        readonly int mDrawerNumber;
        readonly int mDeviceLocationId;
        /// <summary>
        /// Only consulted when mRemovedItems is not null, and then deletes pocket signatures for
        /// every pocket of the drawer, including pockets that stay.
        /// </summary>
        readonly bool mInvalidateDrawerSignatures = false;
        /// <summary>
        /// Passed to both the master tool database helper and the master tool getter.
        /// </summary>
        readonly IUserDefinedFieldCacheProvider mUdfCache;

        public ConditionLocations ConditionLocation => throw new System.NotImplementedException();

        public List<WcfEventLog> RecordedEvents => throw new System.NotImplementedException();

        public DeviceDrawerTrainingUpdater(List<(FoamFileItem item, int toolId)> addedOrUpdatedItems, List<FoamFileItem> removedItems, int drawerNumber, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool invalidateDrawerSignatures = false)
        {
            this.mAddedOrUpdatedItems = addedOrUpdatedItems;
            this.mRemovedItems = removedItems;
            this.mDrawerNumber = drawerNumber;
            this.mDeviceLocationId = deviceLocationId;
            // Both result lists are created once here and never cleared, so calling ManageUpdate
            // twice adds to the same lists.
            this.ToolUpdatesNeeded = new List<WcfToolChangeUpdate>();
            this.OrphanedTools = new List<WcfTool>();
            this.mInvalidateDrawerSignatures = invalidateDrawerSignatures;
            this.mUdfCache = udfCache;
        }

        /// <summary>
        /// Filled by ManageUpdate with one entry per added or updated item, plus status updates for
        /// detached tools that hold locked-with-pocket statuses.
        /// </summary>
        public List<WcfToolChangeUpdate> ToolUpdatesNeeded { get; }
        /// <summary>
        /// Holds tools taken out of deleted pockets, minus any that an added or updated item in the
        /// same run assigns to a pocket again.
        /// </summary>
        public List<WcfTool> OrphanedTools { get; }

        public string GetPreviousInfo()
        {
            throw new System.NotImplementedException();
        }

        public string GetUpdateInfo()
        {
            throw new System.NotImplementedException();
        }

        public string GetUpdateType()
        {
            // Returns the literal class name "DeviceDrawerTrainingUpdater".
            return nameof(DeviceDrawerTrainingUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Removals run before additions, so a tool detached here and then re-added by an item can
        /// be dropped from OrphanedTools, and an SNumber that is both removed and added gets its
        /// pocket deleted and then recreated.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo)
        {
            ToolsDb toolDb = new ToolsDb(logInfo.DbConnection, true);
            DefaultToolDb defaultToolDb = new DefaultToolDb(logInfo.DbConnection);
            PocketsDb pocketDb = new PocketsDb(logInfo.DbConnection);
            PalletsDb palletDb = new PalletsDb(logInfo.DbConnection);
            RoiDb roiDb = new RoiDb(logInfo.DbConnection);
            // The signature helper is scoped to this device location, unlike the other helpers,
            // which all share only the connection.
            PocketSignaturesDb pocketSignatureDb = new PocketSignaturesDb(logInfo.DbConnection, mDeviceLocationId);
            MasterToolDb mMasterToolsDb = new MasterToolDb(logInfo.DbConnection, udfCache: mUdfCache);
            WcfMasterToolGetter masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, this.mUdfCache);
            DrawerDataDb drawerDataDb = new DrawerDataDb(logInfo.DbConnection);
            PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            WcfToolGetter toolGetter = new WcfToolGetter(logInfo.DbConnection);
            WcfToolStatusGetter statusGetter = new WcfToolStatusGetter(logInfo.DbConnection);
            WcfDefaultToolGetter defaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);
            WcfPocketGetter pocketGetter = new WcfPocketGetter(logInfo.DbConnection);
            WcfRoiGetter roiGetter = new WcfRoiGetter(logInfo.DbConnection);

            // The drawer's training is flagged invalid before any pocket changes, and if no drawer
            // row exists this step is skipped.
            WcfDrawerData drawer = drawerDataDb.GetByDrawerNumber(this.mDrawerNumber);
            if (drawer != null)
            {
                drawer.ValidCameraTraining = false;
                drawerDataDb.UpdateWithPendingUpdate(drawer, mDeviceLocationId);
            }

            // A null removed list is treated as a full retrain: every pocket of this drawer at
            // this location is detached.
            if (mRemovedItems == null)
            {
                var removedDrawerPockets = pocketGetter.FilterByDrawerAndDeviceLocation(this.mDrawerNumber, mDeviceLocationId);
                foreach (WcfPocket pocket in removedDrawerPockets)
                {
                    DetachToolFromPocket(pocket);
                }
            }
            else
            {
                if (mInvalidateDrawerSignatures)
                {
                    var removedDrawerPockets = pocketGetter.FilterByDrawerAndDeviceLocation(this.mDrawerNumber, mDeviceLocationId);
                    foreach (WcfPocket pocket in removedDrawerPockets)
                    {
                        pocketSignatureDb.Delete(pocket.ID);
                    }
                }
                foreach (FoamFileItem ffi in this.mRemovedItems)
                {
                    // A removed item with no matching pocket for its drawer and SNumber is
                    // ignored.
                    WcfPocket pocket = pocketGetter.GetByDrawerAndSNumber(this.mDrawerNumber, ffi.SNumber);
                    if (pocket != null)
                    {
                        DetachToolFromPocket(pocket);
                    }
                }
            }

            // Shared across all items and passed by reference to the validator, so it holds
            // whatever the validator last wrote.
            ValidationError toleranceError = default;
            foreach ((FoamFileItem ffi, int toolId) in mAddedOrUpdatedItems)
            {
                // Issue behavior is fixed to Consumable for every item, so both the default tool
                // lookup and the master tool lookup only ever match consumables.
                IssueBehavior issueBehavior = IssueBehavior.Consumable;
                WcfRoi roi = ffi.Silhouette.GetWcfRoi();
                bool newRoi = true;

                // A tool id of -1 skips the lookup, and tool stays null.
                WcfTool tool = toolId == -1 ? null : toolGetter.GetByPrimaryKey(toolId);
                WcfDefaultTool defaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(ffi.PartNumber, issueBehavior);
                // Without a default tool for this part number, a master tool is resolved from the
                // existing tool's master, from a unique matching master, or from a newly created
                // master.
                if (defaultTool == null)
                {
                    WcfMasterTool masterTool;
                    if (tool != null)
                    {
                        masterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);
                    }
                    else
                    {
                        var matchingMasterTools = masterToolGetter.FilterByPartNumberAndIssueBehavior(ffi.PartNumber, issueBehavior);
                        // Only exactly one match is reused; zero or several matches create a new
                        // master tool, for example two consumable masters with the same part
                        // number lead to a third.
                        if (matchingMasterTools.Count == 1)
                        {
                            masterTool = matchingMasterTools.First();
                        }
                        else
                        {
                            int masterId = masterToolGetter.GetNextAvailableLocalId();
                            masterTool = new WcfMasterTool
                            {
                                Deactivated = false,
                                Description = ffi.Description,
                                Id = masterId,
                                DefaultTolerance = null,
                                ImageUpdated = null,
                                IssueBehavior = issueBehavior,
                                PartNumber = ffi.PartNumber,
                            };
                            // A blank foam file description falls back to the part number.
                            if (string.IsNullOrWhiteSpace(masterTool.Description))
                            {
                                masterTool.Description = masterTool.PartNumber;
                            }
                            mMasterToolsDb.Add(masterTool);
                        }
                    }

                    // The new default tool is followed by a DefaultTool pending update, so the
                    // device location sees the new row.
                    defaultTool = new WcfDefaultTool(defaultToolGetter.GetNextAvailableLocalId(), masterTool.PartNumber, masterTool.Description, masterTool.Id, masterTool.IssueBehavior);
                    defaultToolDb.Add(defaultTool);
                    WcfPendingUpdate pendingUpdate = new WcfPendingUpdate
                    {
                        UpdateId = defaultTool.Id,
                        TimeUpdated = System.DateTime.UtcNow,
                        LocationId = this.mDeviceLocationId,
                        UpdateType = PendingUpdateTypes.DefaultTool
                    };
                    pendingUpdateDb.UpdateForDevice(pendingUpdate);
                }

                // An existing pocket with this SNumber means the item updates it rather than
                // adding a new pocket.
                WcfPocket pocket = pocketGetter.GetByDrawerAndSNumber(this.mDrawerNumber, ffi.SNumber);
                if (pocket != null)
                {
                    WcfRoi prevRoi = roiGetter.GetByPocketId(pocket.ID);
                    // The old ROI is kept only when height, width, X and Y each differ by less
                    // than 3; for example, old X 100 and new X 102 keep it, while 103 forces a new
                    // ROI.
                    if (System.Math.Abs(prevRoi.Height - roi.Height) < 3
                        && System.Math.Abs(prevRoi.Width - roi.Width) < 3
                        && System.Math.Abs(prevRoi.X - roi.X) < 3
                        && System.Math.Abs(prevRoi.Y - roi.Y) < 3)
                    {
                        // The foam file didn't change enough to warrant special attention, so leave as is (or use dfl values for defaults)
                        // Note - we did NOT check outlines for equality as we don't care about that and it could cause too many changes detected,
                        // possiblymaking the changes less readable
                        newRoi = false;
                        roi.ID = prevRoi.ID;
                    }
                    // Existing pallet links on the pocket are always dropped here, and the second
                    // loop rebuilds them from ParentSNumber.
                    palletDb.DeleteAnyLinkstoPocket(pocket.ID);
                }
                if (newRoi)
                {
                    // A new ROI receives the next local id before it is added, and that id is what
                    // the pocket then references.
                    roi.ID = roiGetter.GetNextAvailableLocalId();
                    roiDb.Add(roi);
                }

                int pocketId;
                if (pocket != null)
                {
                    // An existing pocket keeps its id, master tool and part number, and it is only
                    // written back when its ROI changed.
                    pocketId = pocket.ID;
                    if (newRoi)
                    {
                        //should have just been added, roiid should also be populated
                        pocket.ROIID = roi.ID;
                        pocketDb.Update(pocket);
                    }
                }
                else
                {
                    // A new pocket takes its master tool from the existing tool if there is one,
                    // otherwise from the default tool's master.
                    pocketId = pocketGetter.GetNextAvailableLocalId();
                    WcfPocket wcfPocket = new WcfPocket
                    {
                        ID = pocketId,
                        Drawer = this.mDrawerNumber,
                        ROIID = roi.ID,
                        MasterToolID = tool?.MasterToolID ?? defaultTool.MasterIdDefault, //if we don't know the tool we are adding then default it
                        FoamFilePartNumber = ffi.PartNumber,
                        FoamFileSNumber = ffi.SNumber,
                        Tolerance = null,
                        LocationID = mDeviceLocationId
                    };
                    pocketDb.Add(wcfPocket);
                    // Imported signatures and tolerances apply only to newly created pockets, and
                    // a tolerance is stored only if present and accepted by the validator;
                    // otherwise Tolerance stays null.
                    if (ffi.ImportedSignature != null)
                    {
                        ffi.ImportedSignature.PocketID = pocketId;
                        pocketSignatureDb.Add(ffi.ImportedSignature);

                        if (ffi.ImportedTolerance.HasValue && WcfPocketValidator.ValidateTolerance(ffi.ImportedTolerance, pocketId, ref toleranceError))
                        {
                            wcfPocket.Tolerance = ffi.ImportedTolerance.Value;
                            pocketDb.Update(wcfPocket);
                        }
                    }
                }

                // Without an existing tool, an update with id -1 is queued, using the imported
                // tool data rewired to the default tool, location and pocket, or else a freshly
                // built tool.
                if (toolId == -1)
                {
                    if (ffi.ImportedToolData != null)
                    {
                        ffi.ImportedToolData.MasterToolID = defaultTool.MasterIdDefault;
                        ffi.ImportedToolData.DefaultToolID = defaultTool.Id;
                        ffi.ImportedToolData.HomeLocationID = this.mDeviceLocationId;
                        ffi.ImportedToolData.DeviceLocationID = this.mDeviceLocationId;
                        ffi.ImportedToolData.PocketID = pocketId;
                    }
                    ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(-1, ffi.ImportedToolData ?? new WcfTool(defaultTool.MasterIdDefault, defaultTool.Id, this.mDeviceLocationId, null, pocketId, -1)));
                }
                else
                {
                    //assume they want to restore tools in case they deactivated properly and are changing foam file for some reason
                    WcfTool mTool = null;
                    // A deactivated existing tool is reactivated and moved to the pocket;
                    // otherwise mTool stays null and the update carries only the target pocket id.
                    if (tool?.Deactivated == true)
                    {
                        mTool = tool;
                        mTool.Deactivated = false;
                        mTool.PocketID = pocketId;
                        Common.Log.Write(Common.Log.Type.Activity, $"Auto restoring deactivated tool in pocket:\n{tool.LogInfo()}");
                    }

                    ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(toolId, mTool, toPocketId: pocketId));
                    // The tool now has a pocket again, so it is no longer orphaned, and this works
                    // only because detaching ran earlier in this call.
                    WcfTool orphan = this.OrphanedTools.FirstOrDefault(ot => ot.ID == toolId);
                    if (orphan != null)
                    {
                        this.OrphanedTools.Remove(orphan);
                    }
                }
            }

            //note:can't happen at driver level - only device because need to match up wtih item ids
            //     that are generated
            foreach ((FoamFileItem ffi, int toolId) in this.mAddedOrUpdatedItems)
            {
                // This runs as a separate pass after every pocket exists, so a parent pocket
                // created later in the list is still found by SNumber.
                if (ffi.ParentSNumber.HasValue)
                {
                    WcfPocket parent = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, ffi.ParentSNumber.Value);
                    WcfPocket child = pocketGetter.GetByDrawerAndSNumber(mDrawerNumber, ffi.SNumber);
                    palletDb.Add(new WcfPallet
                    {
                        LocationID = this.mDeviceLocationId,
                        PalletPocketID = parent.ID,
                        ToolPocketID = child.ID
                    });
                }
            }

            //the gui will rely on the drawer updates to refresh the drawer itself
            pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
            {
                UpdateId = this.mDrawerNumber,
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = this.mDeviceLocationId,
                ToolId = logInfo.EmployeeId,
                UpdateType = PendingUpdateTypes.AddUpdateDeleteDrawer
            });

            // Local function that captures the helpers and logInfo, and is used for both removal
            // paths.
            void DetachToolFromPocket(WcfPocket pocket)
            {
                WcfTool tool = toolGetter.GetByPocketId(pocket.ID);
                if (tool != null)
                {
                    var statuses = statusGetter.FilterByToolId(tool.ID);
                    // Only statuses whose IsLockedWithPocket is true are sent back as status
                    // updates tagged with the employee id.
                    var lockedOutStatuses = statuses.Where(ts => ((ToolStatuses)ts.StatusID).IsLockedWithPocket()).ToList();
                    if (lockedOutStatuses.Count > 0)
                    {
                        this.ToolUpdatesNeeded.Add(new WcfToolChangeUpdate(
                            tool.ID,
                            statusUpdates: lockedOutStatuses.Select(cs => new WcfToolStatusUpdate(cs, logInfo.EmployeeId)).ToArray()));
                    }
                    // The tool is orphaned whether or not it had locked statuses.
                    this.OrphanedTools.Add(tool);
                }
                // Dependent rows are cleared first (tool assignment, pallet links, signature) and
                // the pocket itself is deleted last, and this runs even when the pocket held no
                // tool.
                int pId = pocket.ID;
                toolDb.RemoveToolFromPocket(pId);
                palletDb.DeleteAnyLinkstoPocket(pId);
                pocketSignatureDb.Delete(pId);
                pocketDb.Delete(pId);
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            throw new System.NotImplementedException();
        }
    }
}
