/*
 * Adds, updates or deletes one profile while guarding the default profiles listed in
 * ProfileDefaults. ManageUpdate first rejects changes that would alter a protected profile, or
 * that would set the protected bit on any other profile. It then loads the previous profile by id
 * and chooses add, delete or update from that profile and the Delete flag. A delete removes the
 * profile's granting entries and passes an optional replacement profile to the delete, whose
 * returned events are kept in RecordedEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Constants;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class ProfileUpdater : IDbUpdateManager {
		private readonly WcfProfile mUpdate;
		private WcfProfile mPreviousItem;
		private readonly bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfileUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ProfileUpdater(WcfProfile update, bool useDbIdentity = false) {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType() {
            return "ProfileUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return ProfileChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfProfileValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}

		public void ManageUpdate(LogInfo logInfo) {

			// A name that matches a protected name in any letter case must equal the default
			// generated for that name. ProtectedNameCreators needs an entry for every protected
			// name, or First throws.
			if (ProfileDefaults.ProtectedNames.Any(pd => string.Equals(pd, mUpdate.Name, StringComparison.OrdinalIgnoreCase))) {

				if (!ProfileDefaults.ProtectedNameCreators.First(pnc => string.Equals(pnc.Name, mUpdate.Name, StringComparison.OrdinalIgnoreCase)).Generator().ProfilesMatch(mUpdate)) {
					throw new System.ArgumentException($"Cannot update protected profile {mUpdate.Name} to non-default values");
				}
			} else if (mUpdate.Protected) {
				throw new ArgumentException($"Cannot set protected bit for non protected profile {mUpdate.Protected}");
			}
			ProfileDb profileDb = mUseDbIdentity ? new ProfileDb(logInfo) : new ProfileDb(logInfo.DbConnection, mUseDbIdentity);
			WcfProfileGetter getter = new WcfProfileGetter(logInfo.DbConnection, null, null);

			// Without identity mode, unique values such as this name that are held by rows other
			// than this id are cleared before the write.
			if (!mUseDbIdentity) {
				profileDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
			}

			mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);

			// A rename is refused when either the old or the new name is protected; a change only
			// in letter case passes because the comparison ignores case.
			if (mPreviousItem != null && ProfileDefaults.ProtectedNames.Any(pd => string.Equals(pd, mUpdate.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(pd, mPreviousItem.Name, StringComparison.OrdinalIgnoreCase)) &&
				!string.Equals(mUpdate.Name, mPreviousItem.Name, StringComparison.OrdinalIgnoreCase)) {
				throw new ArgumentException($"Attempt to change name on default profile {mPreviousItem.Name}");
			}

			if (mPreviousItem == null) {
				if (mUpdate.Delete) {
					// Deleting a missing profile throws in identity mode but is silently ignored
					// otherwise.
					if (mUseDbIdentity) {
						throw new ArgumentException($"Cannot delete non-existing profile id {mUpdate.Id}");
					} else {
						return;
					}
				} else {
					profileDb.Add(mUpdate);
					return;
				}
			}

			if (mUpdate.Delete) {
				// A previous profile that already has a replacement id is treated as deleted.
				if (mPreviousItem.ReplacementProfileId.HasValue) {
					throw new ArgumentException($"Cannot delete already deleted profile id {mUpdate.Id}");
				}
				if (mPreviousItem.Protected) {
					throw new ArgumentException($"Cannot delete protected profile {mPreviousItem.Id} ({mPreviousItem.Name})");
				}
				WcfProfile replacementProfile;
				if (mUpdate.ReplacementProfileId.HasValue) {
					replacementProfile = getter.GetByPrimaryKey(mUpdate.ReplacementProfileId.Value);
				} else {
					replacementProfile = null;
				}
				ProfilesGrantingDb profilesGrantingDb = new ProfilesGrantingDb(logInfo.DbConnection);
				profilesGrantingDb.RemoveAllProfilesGranting(mUpdate.Id);

				RecordedEvents.AddRange(profileDb.Delete(mUpdate, replacementProfile));
				return;
			}

			profileDb.Update(mUpdate);
		}
	}
}
