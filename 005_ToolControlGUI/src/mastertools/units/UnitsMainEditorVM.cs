/*
 * Edits a unit's name text. The name is loaded from the database by id, and changes are sent as a
 * UnitsGuiUpdater built from the selected id and the info editor's custom text. Editing needs the
 * EDIT_MASTER_TOOL_UNITS permission.
 */
using System;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared;

namespace ToolControlGUI.MasterTools.Units
{
	public class UnitsMainEditorVM : BaseObjectMainEditor
	{
		public UnitsMainEditorVM(IDisplayManagerInfo info) : base(info, Permissions.EDIT_MASTER_TOOL_UNITS)
		{
		}

		protected override WcfCustomText GetCustomText(int id)
		{
			using (System.Data.Common.DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				dbConnection.Open();
				// Returns null when no unit has this id.
				return new WcfUnitGetter(dbConnection).GetByPrimaryKey(id)?.CustomText;
			}
		}


		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			return new UnitsGuiUpdater(new WcfUnit() { Id = mSelectedId, CustomText = InfoEditor.GetCustomTextUpdate(), Delete = true });
		}

		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			// Saving sends Delete = false with the current custom text from the info editor.
			callback(new UnitsGuiUpdater(new WcfUnit() { Id = mSelectedId, CustomText = InfoEditor.GetCustomTextUpdate(), Delete = false }));
		}
	}
}
