/*
 * Makes sure every default status type exists. Defaults whose Id is absent are added. On a
 * non-service database their name and abbreviation texts first receive fresh custom-text IDs,
 * counted up from the current maximum. On a service database a pending update is queued for active
 * devices. Protected defaults that already exist are rewritten through UpdateSpecial.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControl.Database.Constants;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.TableFillers
{
	public static class StatusTypesTableFiller
	{
		public static void CreateDefaultStatusTypes(DbConnection dbConnection, bool isServiceDb, StringBuilder logs = null)
		{
			var statDb = new StatusTypeDb(dbConnection, isServiceDb);
			// Holds the next free custom-text ID. With a stored max of 40, the first added status
			// gets name text 41 and abbreviation 42, and the next gets 43 and 44.
			var maxCurTxtID = (new WcfCustomTextGetter(dbConnection, null, null)).GetMaxId() + 1;
			var existingST = new WcfStatusTypeGetter(dbConnection, null, null).GetAll();
			foreach (var stat in StatusTypeDefaults.GetDefaults())
			{
				// A default counts as missing when no existing status type shares its Id.
				// existingST is read once, so rows added in this loop are not seen again.
				if (existingST.Count == 0 || existingST.All(st => st.Id != stat.Id))
				{
					if (!isServiceDb)
					{
						stat.NameText.Id = maxCurTxtID++;
						stat.AbbrevText.Id = maxCurTxtID++;
					}
					if (logs != null)
					{
						logs.AppendLine("Adding: " + stat.LogInfo());
					}
					statDb.Add(stat);
					if (isServiceDb)
					{
						new PendingUpdateDb(dbConnection).UpdateForActiveDevices(
							new WcfPendingUpdate(PendingUpdateTypes.StatusType, stat.Id, DateTime.UtcNow));
					}
				}
				else if (stat.Protected)
				{
					// Existing defaults that aren't protected are left untouched. For protected
					// ones, the stored text IDs, background, andon light behaviour and suppression
					// flag are kept. A stored Behavior of None leaves the default's Behavior in
					// place.
					var alteration = existingST.First(st => st.Id == stat.Id);
					stat.NameText.Id = alteration.NameText.Id;
					stat.AbbrevText.Id = alteration.AbbrevText.Id;
					stat.Background = alteration.Background;
					stat.AndonLightBehavior = alteration.AndonLightBehavior;
					stat.SuppressCustomBehavior = alteration.SuppressCustomBehavior;
					if(alteration.Behavior != StatusTypeBehaviors.None)
					{
						stat.Behavior = alteration.Behavior;
					}
					statDb.UpdateSpecial(stat, alteration);
				}
			}
		}
	}
}
