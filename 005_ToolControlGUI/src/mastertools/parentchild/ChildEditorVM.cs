/*
 * Shows the kits that contain the selected master tool as a child, in read-only form. It reuses
 * the shared parent/child editor base, passing false where ParentEditorVM passes true. Rows come
 * from parent/child links filtered by child id, and this editor never allows the kit to be
 * changed.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Controls;
using GuiShared;
using GuiShared.ViewModels;
using Database.Update;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlGUI.MasterTools.ParentChild
{
	/// <inheritdoc cref="IObjectEditorSubUI" />
	/// <inheritdoc cref="NotifyPropertyChangedBase" />
	/// <summary>
	/// A data context for content related to kits
	/// </summary>
	public class ChildEditorVM : AbstractParentChildEditorVM
	{
		/// <summary>
		/// The base receives false here, while ParentEditorVM passes true.
		/// </summary>
		public ChildEditorVM(IDisplayManagerInfo info) : base(info, false)
		{
		}

		protected override bool CanModifyKit()
		{
			return false;
		}

		protected override bool GetShow(DbConnection dbConnection, int id)
		{
			//We just always want this
			return true;
		}

		protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
		{
			// FilterByChildId finds every link where the selected tool is the child, so each row
			// stands for a kit that uses it.
			return (new WcfMasterToolParentChildGetter(dbConnection).FilterByChildId(id))
				.Select(ti => new MasterKitToolDisplay(ti, dbConnection, false, mInfo.UserDefinedFieldCache));
		}
	}
}
