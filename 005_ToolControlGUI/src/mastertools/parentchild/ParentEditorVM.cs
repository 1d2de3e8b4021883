/*
 * Edits the kit template of a selected master tool, meaning the child tools with their location
 * generics and min and reload quantities, plus two kit flags. The tab is shown only for tools
 * whose issue behavior is KIT. On refresh the flags are read from the stored master tool.
 * GetUpdate turns the displayed rows into parent/child records for MasterToolMainEditorVM, or
 * returns null when nothing changed.
 */
using System;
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
	public class ParentEditorVM : AbstractParentChildEditorVM
	{
		public ParentEditorVM(IDisplayManagerInfo info) : base(info, true)
		{
		}

		protected override bool GetShow(DbConnection dbConnection, int id)
		{
			// A missing master tool, such as one not yet saved, hides the tab instead of failing.
			WcfMasterTool wcfMasterTool = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);

			if (wcfMasterTool == null)
				return false;

			return (wcfMasterTool.IssueBehavior == IssueBehavior.KIT);
		}

		protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
		{
			return (new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(id))
				.Select(ti => new MasterKitToolDisplay(ti, dbConnection, true, mInfo.UserDefinedFieldCache));
		}

		public KitParentData GetUpdate()
		{
			if (IsChanged)
			{
				List<WcfMasterToolParentChild> list = new List<WcfMasterToolParentChild>();
				
				// Every row uses mSelectedId as the parent, so the whole template is sent again on
				// each change.
				foreach (MasterKitToolDisplay d in mItems)
					list.Add(new WcfMasterToolParentChild(mSelectedId, d.MasterTool.Id, d.KitTool.LocationGenericsId, d.KitTool.MinQuantity, d.KitTool.ReloadQuantity));
				
				return new KitParentData
				{
					ChildList = list.ToArray(),
					RecordChildEvents = RecordChildEvents,
					StatusOnTemplateMismatch = StatusOnTemplateMismatch,
				};
			}

			return null;
		}

		//appends the down the parents property tab
		protected override void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
		{
			if (mItems.Count() == 0)
			{
				// Adding the first child turns on StatusOnTemplateMismatch by default; later
				// additions leave it as the user set it.
				StatusOnTemplateMismatch = true;
			}
			// An edited row that is already listed is not added twice, so edits to existing rows
			// keep the count unchanged.
			if (!mItems.Contains(kitTemplateToolDisplay))
				mItems.Add(kitTemplateToolDisplay);

			SelectedItem = kitTemplateToolDisplay;
			IsChanged = true;
		}

		protected override void RefreshDisplaySpecialHandling(DbConnection dbConnection)
		{
			// Requires mSelectedId to be the id of a stored master tool, since the result is read
			// without a null check.
			WcfMasterTool wcfMasterTool = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mSelectedId);
			// The flags are written to the backing fields and then announced, so the view updates
			// after a reload.
			mRecordChildEvents = wcfMasterTool.RecordChildEvents;
			mStatusOnTemplateMismatch = wcfMasterTool.StatusOnTemplateMismatch;

			OnPropertyChanged(nameof(RecordChildEvents));
			OnPropertyChanged(nameof(StatusOnTemplateMismatch));
		}
	}

	/// <summary>
	/// Carries the kit template rows and the two kit flags that MasterToolMainEditorVM copies onto
	/// the master tool update.
	/// </summary>
	public class KitParentData
	{
		public WcfMasterToolParentChild[] ChildList;
		public bool RecordChildEvents;
		public bool StatusOnTemplateMismatch;

	}
}
