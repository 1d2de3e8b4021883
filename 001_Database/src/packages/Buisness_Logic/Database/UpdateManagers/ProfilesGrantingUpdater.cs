/*
 * Replaces the set of profiles that one profile grants. ManageUpdate requires a non-null
 * ProfilesGranted and a profile that exists and has not been replaced. It then records the current
 * granted list as the previous item before overwriting it for that master profile. Validate always
 * returns an empty list, so these checks surface only as exceptions from ManageUpdate. LogChanges
 * compares the update with that recorded list, so ManageUpdate must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class ProfilesGrantingUpdater : IDbUpdateManager {
		private readonly WcfProfilesGrantingUpdate mUpdate;
		private WcfProfilesGrantingUpdate mPreviousItem;
		private readonly bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGrantingUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ProfilesGrantingUpdater(WcfProfilesGrantingUpdate update, bool useDbIdentity = false) {
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

        public string GetUpdateType() {
            return "ProfilesGrantingUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return ProfilesGrantingChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			return new List<ValidationError>();
		}

		public void ManageUpdate(LogInfo logInfo) {
			// An empty array is allowed here; only null is rejected.
			if (mUpdate.ProfilesGranted == null) {
				throw new System.ArgumentNullException("ProfilesGranted");
			}

			ProfilesGrantingDb profilesGrantingDb = new ProfilesGrantingDb(logInfo.DbConnection);

			WcfProfileGetter profileGetter = new WcfProfileGetter(logInfo.DbConnection, null, null);
			WcfProfile profile = profileGetter.GetByPrimaryKey(mUpdate.ProfileId);
			if (profile == null) {
				throw new ArgumentException($"ProfileId {mUpdate.ProfileId} not found");
			}

			// A replaced profile counts as deleted, the same rule ProfileUpdater applies before a
			// delete.
			if ( profile.ReplacementProfileId.HasValue) {
				throw new ArgumentException($"ProfileId {mUpdate.ProfileId} ({profile.Name}) has been replaced");
			}

			// The previous list is read before the write so it holds the granted ids as they were,
			// which the change logger compares against.
			mPreviousItem = new WcfProfilesGrantingUpdate() {
				ProfileId = mUpdate.ProfileId,
				ProfilesGranted = profilesGrantingDb.GetProfilesGrantingForId(mUpdate.ProfileId).ToArray()
			};

			profilesGrantingDb.UpdateProfilesGrantingForMaster(mUpdate.ProfileId, mUpdate.ProfilesGranted);
		}
	}
}
