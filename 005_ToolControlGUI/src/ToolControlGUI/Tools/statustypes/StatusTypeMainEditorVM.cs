/*
 * Adds a StatusTypeInfoEditorVM as a child editor and turns a confirmed save into a
 * StatusTypeGuiUpdater built from that editor's current values. Saving asks the user first, and
 * the callback runs only after a confirming answer. Creating, deleting and restoring status types
 * throw NotSupportedException, and every selection is given the root location id.
 */
using System;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypeMainEditorVM : AbstractMainEditorVM
	{
		public StatusTypeInfoEditorVM InfoEditor { get; }

		public StatusTypeMainEditorVM(IDisplayManagerInfo info)
			: base(info, 0, true)
		{
			InfoEditor = new StatusTypeInfoEditorVM(info);
			this.AddChildEditor(InfoEditor);
		}

		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			Log.Write("Asking user to confirm save changes");
			new DialogOverlayVM(GUIStrings.StatusTypeSaveChangesPrompt, Info, x => this.OnUserConfirmSaveChanges(callback, x), DialogType.YesNoCancel)
				.Launch();
		}

		private void OnUserConfirmSaveChanges(Action<IGuiUpdaterManager> callback, bool confirmed)
		{
			Log.Write(string.Format("User response {0}", confirmed));
			// When confirmed is false, callback is never called, so the caller receives no
			// updater.
			if (confirmed)
			{
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ReasonTypeGetUpdate, this.Info, () => callback(new StatusTypeGuiUpdater(this.InfoEditor.GetUpdateInfo())));
			}
		}

		/// <summary>
		/// Returns the root location id for any selection.
		/// </summary>
		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			return EventLog.ROOT_LOCATION_ID;
		}

		public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			throw new NotSupportedException();
		}

		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			throw new NotSupportedException();
		}
	}
}
