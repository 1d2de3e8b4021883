/*
 * Shared base for tool responsibility updaters. It chooses a releasing or requesting database
 * manager based on the update's IsReleasing flag and keeps that typed manager for subclasses.
 * Subclasses still supply the service call and the UI events.
 */
using System.Data.Common;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public abstract class AbstractToolResponsibilityGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Typed reference to the manager most recently built by GetUpdater, so subclasses can
        /// reach members that IDbUpdateManager does not expose.
        /// </summary>
        protected AbstractToolResponsibilityUpdater mUpdateManager;
        protected ToolControlSystem.Wcf.WcfToolResponsibilityUpdate mUpdate;
        protected int mTargetDeviceLocationId;
        protected IUserDefinedFieldCacheProvider mUdfCache;
        protected readonly bool mCanValidateOnLocalDb;

        protected AbstractToolResponsibilityGuiUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb)
        {
            mUpdate = update;
            mTargetDeviceLocationId = targetDeviceLocationId;
            mUdfCache = udfCache;
            mCanValidateOnLocalDb = canValidateOnLocalDb;
        }

        /// <summary>
        /// Both managers receive the same update, target location, field cache and local-validation
        /// flag, so only the direction differs.
        /// </summary>
        protected override IDbUpdateManager GetUpdater()
        {
            if (mUpdate.IsReleasing)
                mUpdateManager = new ToolResponsibilityReleaser(mUpdate, mTargetDeviceLocationId, mUdfCache, mCanValidateOnLocalDb);
            else
                mUpdateManager = new ToolResponsibilityRequester(mUpdate, mTargetDeviceLocationId, mUdfCache, mCanValidateOnLocalDb);
            return mUpdateManager;
        }
    }
}
