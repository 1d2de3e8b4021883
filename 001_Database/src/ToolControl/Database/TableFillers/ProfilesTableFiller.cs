using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControl.Database.Constants;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.TableFillers
{
	// This class exists to deal with having missing tasks in the profiles table...
	// Normally, new tasks are added to the profiles table, and old ones
	// are deleted, which is fine... but if you go back to an old DB and
	// delete something we forgot about, it's a problem because it has to be
	// added when DB Fixer is run.
	public static class ProfilesTableFiller
	{
		/// <summary>
		/// Adds a Profiles column only for permissions that are missing, so running it again
		/// changes nothing and existing permission values are kept.
		/// </summary>
		public static void FillProfilesTableWithMissingTasks(DbConnection dbConnection, bool isServiceDb, StringBuilder logs)
		{
			var updatedTable = false;
			var taskNames = Update.ProfileDb.PermissionColumns.Select(p => p.Column);
			foreach (var taskName in taskNames)
			{
				if(!DbModificationHelper.DbColumnExists("Profiles", taskName, dbConnection))
				{
					if (logs != null)
					{
						logs.AppendLine("Adding: " + taskName);
					}
					var permissionValue = false ? 1 : 0; //Don't have any permissions be enabled by default.  Just using logic to make it explicit that the ternary is a copy/paste template for coming tasks and we want them disabled
					// NOT NULL with a named DEFAULT lets the column be added to a table that
					// already has rows, which all get 0.
					var query = $"ALTER TABLE Profiles ADD [{taskName}] bit CONSTRAINT DF_Profiles_{taskName} DEFAULT {permissionValue} NOT NULL";
					using (var cmd = DalFactory.GetDbCommand(query, dbConnection))
					{
						cmd.ExecuteNonQuery();
					}
					updatedTable = true;
				}
			}
			//If we had to fill in the missing tasks, update all the protected profiles, so we get all the correct options.
			if (updatedTable)
			{
				var profilesDb = new Update.ProfileDb(dbConnection, isServiceDb);
				foreach (var protectedProfile in ProfileDefaults.ProtectedNameCreators)
				{
					// The generated profile is given the id of the active row with the same name
					// so the update targets that row.
					var profile = protectedProfile.Generator();
					profile.Id = profilesDb.GetActiveIdByName(protectedProfile.Name);
					profilesDb.Update(profile);
				}
			}
		}

		/// <summary>
		/// Service database only; other databases throw. Profiles are corrected before grants
		/// because the grant check looks up every protected profile by name.
		/// </summary>
		public static void InitializeDefaultProfiles(DbConnection dbConnection, bool isServiceDb, StringBuilder logs)
		{
			if (isServiceDb)
			{
				var profilesGetter = new Getters.WcfProfileGetter(dbConnection, null, null);
				var existingProfiles = profilesGetter.FilterByActive();
				var logInfo = new ChangeLogging.LogInfo(dbConnection, -1, DateTime.UtcNow);
				var protectedUpdates = GetUpdatesToProtectedProfiles(existingProfiles, logs);
				foreach (var profile in protectedUpdates)
				{
					new UpdateManagers.ProfileUpdater(profile, isServiceDb).ManageUpdate(logInfo);
				}
				var profilesGrantingDb = new Update.ProfilesGrantingDb(dbConnection);
				// Profiles are read again so protected profiles added just above are present; the
				// grant check throws if any is still missing.
				var grantingUpdates = GetUpdatesToProtectedProfilesGranting(profilesGetter.FilterByActive(), profilesGrantingDb, logs);
				foreach (var pga in grantingUpdates)
				{
					new UpdateManagers.ProfilesGrantingUpdater(pga, isServiceDb).ManageUpdate(logInfo);
				}
			}
			else
			{
				throw new NotSupportedException("Only supported on service");
			}
		}

		/// <summary>
		/// Returns full profiles to write: missing protected ones without an id, mismatched ones
		/// with the stored id, and profiles wrongly flagged Protected with the flag cleared. Names
		/// compare case-insensitively; matching profiles are left out.
		/// </summary>
		public static List<WcfProfile> GetUpdatesToProtectedProfiles(List<WcfProfile> existingProfiles, StringBuilder logs)
		{
			var profileUpdates = new List<WcfProfile>();
			foreach (var protectedProfile in ProfileDefaults.ProtectedNameCreators)
			{
				var existing = existingProfiles.FirstOrDefault(ep => string.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase));
				var expected = protectedProfile.Generator();
				if (existing == null)
				{
					logs?.AppendLine($"Protected profile {protectedProfile.Name} did not exist");
					profileUpdates.Add(expected);
				}
				else if (!existing.ProfilesMatch(expected))
				{
					logs?.AppendLine($"Protected profile {protectedProfile.Name} does not match expected");
					expected.Id = existing.Id;
					profileUpdates.Add(expected);
				}
			}
			foreach (var badlyProtectedProfile in existingProfiles.Where(ep => ep.Protected && !ProfileDefaults.ProtectedNames.Any(pn => string.Equals(pn, ep.Name, StringComparison.OrdinalIgnoreCase))).ToList())
			{
				badlyProtectedProfile.Protected = false;
				logs?.AppendLine($"Profile {badlyProtectedProfile.Name} is protected and should not be.  Updating");
				profileUpdates.Add(badlyProtectedProfile);
			}
			return profileUpdates;
		}
		/// <summary>
		/// Every protected profile and every name in its grantable list must be in
		/// existingProfiles, otherwise First or existing.Id throws.
		/// </summary>
		public static List<WcfProfilesGrantingUpdate> GetUpdatesToProtectedProfilesGranting(List<WcfProfile> existingProfiles, Update.ProfilesGrantingDb dbGrantingProfiles, StringBuilder logs)
		{
			var pgUpdates = new List<WcfProfilesGrantingUpdate>();
			foreach (var protectedProfile in ProfileDefaults.ProtectedNameCreators)
			{
				var existing = existingProfiles.FirstOrDefault(ep => string.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase));
				var expectedGrantedProtectedIds = new List<int>();
				foreach (var expectedName in protectedProfile.GrantableProtectedProfileNames)
				{
					expectedGrantedProtectedIds.Add(existingProfiles.First(ep => string.Equals(ep.Name, expectedName, StringComparison.OrdinalIgnoreCase)).Id);
				}
				var existingProfilesGranting = dbGrantingProfiles.GetProtectedProfilesGranting(existing.Id);
				var actualGrantingProtectedIds = existingProfilesGranting.Select(pg => pg.TargetProfileId).ToList();
                // A rewrite is needed when the counts differ or a stored protected target is not
                // expected.
                if (actualGrantingProtectedIds.Count != expectedGrantedProtectedIds.Count || actualGrantingProtectedIds.Except(expectedGrantedProtectedIds).Count() > 0)
                {
					logs?.AppendLine($"Protected profile {protectedProfile.Name} does not have expected protected granting rights.  Correcting");
					var update = new WcfProfilesGrantingUpdate() { ProfileId = existing.Id };
					var profilesGranting = dbGrantingProfiles.GetProfilesGrantingForId(existing.Id);//We will keep any active grants based on unprotected profiles
					profilesGranting.RemoveAll(pg => actualGrantingProtectedIds.Contains(pg.TargetProfileId));//Remove all the currently active grants for protected profiles
					// Grants to protected profiles are rebuilt from the expected list, while
					// grants to unprotected profiles stay as they were.
					var newlyGrantedPGs = expectedGrantedProtectedIds.Select(pg => new WcfProfileGranting() { GrantingProfileId = existing.Id, TargetProfileId = pg}).ToList();
					profilesGranting.AddRange(newlyGrantedPGs);
					update.ProfilesGranted = profilesGranting.ToArray();
					pgUpdates.Add(update);
				}
			}
			return pgUpdates;
		}
	}
}
