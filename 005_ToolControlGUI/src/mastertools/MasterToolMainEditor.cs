/*
 * Builds the master tool editor from many child editors and merges their pending changes into one
 * WcfMasterToolUpdate. GetUpdate reads the parent kit editor first, then copies its kit flags onto
 * the master tool taken from the info editor. Each child editor returns null for unchanged data,
 * so only edited sections are filled in. The update is wrapped in a MasterToolGuiUpdater, which
 * carries a device location id only when the GUI type has a device database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MasterMaintenances;
using ToolControlGUI.MasterTools.ParentChild;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Locations.ToolQuantityMonitors;
using ToolControlGUI.Tools.Pockets;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using ToolControlSystem;
using Enums = ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolMainEditorVM : AbstractMainEditorVM
	{
		public MasterToolMainEditorVM(IDisplayManagerInfo info, bool allowEdits = true) : base(info, default(Enums.ConditionLocations), allowEdits)
		{
			IdCard = new MasterToolIdCardVM(info);
			AddChildEditor(IdCard);
			InfoEditor = new MasterToolInfoEditorVM(info);
			AddChildEditor(InfoEditor);
			MaintenanceEditor = new MasterToolMaintenanceEditorVM(info);
			AddChildEditor(MaintenanceEditor);
			ParentEditor = new ParentEditorVM(info);
			AddChildEditor(ParentEditor);
			ChildEditor = new ChildEditorVM(info);
			AddChildEditor(ChildEditor);
			// The lambda reads ParentEditor.IsChanged each time it is called, so the instances
			// editor sees the kit editor's current state rather than its state at construction.
			InstanceEditor = new MasterToolInstancesVM(info, () => ParentEditor.IsChanged);
			AddChildEditor(InstanceEditor);
			QuantityMonitorEditor = new MasterToolQuantityMonitorEditorVM(info);
			AddChildEditor(QuantityMonitorEditor);
			AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.MasterTool, true);
			AddChildEditor(AttachmentsVM);
			CertificationsEditor = new MasterToolsCertificationsVM(info);
			AddChildEditor(CertificationsEditor);
			SignatureConstantsVM = new PocketSignatureConstantsVM(info);
			AddChildEditor(SignatureConstantsVM);
		}

		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			// Null when the kit template has no pending edits, in which case the kit flags and
			// KitTemplate are left unset.
			KitParentData kit = ParentEditor.GetUpdate();

			WcfMasterTool masterTool = InfoEditor.GetUpdate();

			//updates parent tool stuff from kit editor to info editor
			if (kit != null)
			{
				// The kit flags are edited on the parent tab but stored on the master tool, so
				// they overwrite whatever the info editor returned.
				masterTool.RecordChildEvents = kit.RecordChildEvents;
				masterTool.StatusOnTemplateMismatch = kit.StatusOnTemplateMismatch;
			}

			WcfMasterToolUpdate update = new WcfMasterToolUpdate(masterTool, InfoEditor.GetUdfIndecesArray())
			{
				MasterMaintenances = MaintenanceEditor.GetUpdate()
			};
			update.KitTemplate = kit != null ? kit.ChildList : null;

			update.ToolQuantityMonitors = QuantityMonitorEditor.GetUpdate();
			// The certifications editor may return null, and the null-conditional keeps
			// Certifications null instead of throwing.
			update.Certifications = CertificationsEditor.GetUpdate()?.ToArray();

			// Signature constants are sent only when edited, and are keyed by the update's Id.
			if (SignatureConstantsVM.IsChanged)
			{
				update.MasterToolData = new WcfMasterToolData()
				{
					MasterToolId = update.Id,
					SignatureConstants = SignatureConstantsVM.GetUpdate()
				};
			}

			// For GUI types without a device database the location is an empty int?, for example
			// null rather than the event's DeviceLocationId.
			callback(new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { update }, GuiShared.GuiTypesExtensions.HasDeviceDb(Info.GuiType) ? Info.EventInfo.DeviceLocationId : new int?(), Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath));
		}

		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			WcfMasterToolUpdate update = new WcfMasterToolUpdate(InfoEditor.MasterTool, InfoEditor.GetUdfIndecesArray());
			// Restore true gives Deactivated false, and restore false gives Deactivated true; the
			// rest of the master tool is sent as the info editor holds it.
			update.MasterTool.Deactivated = !restore;

			return new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { update }, GuiShared.GuiTypesExtensions.HasDeviceDb(Info.GuiType) ? Info.EventInfo.DeviceLocationId : new int?(), Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath);
		}

		public MasterToolIdCardVM IdCard { get; }
		public MasterToolInfoEditorVM InfoEditor { get; }
		public MasterToolInstancesVM InstanceEditor { get; }
		public MasterToolMaintenanceEditorVM MaintenanceEditor { get; }
		public ParentEditorVM ParentEditor { get; }
		public ChildEditorVM ChildEditor { get; }
		public MasterToolQuantityMonitorEditorVM QuantityMonitorEditor { get; }
		public AttachmentsVM AttachmentsVM { get; }
		public MasterToolsCertificationsVM CertificationsEditor { get; }
		public PocketSignatureConstantsVM SignatureConstantsVM { get; }

		bool mMaintenanceSubTabSelected;
		public bool MaintenanceSubTabSelected
		{
			get => mMaintenanceSubTabSelected;
			set
			{
				mMaintenanceSubTabSelected = value;
				OnPropertyChanged(nameof(MaintenanceSubTabSelected));
			}
		}

		bool mInstanceSubTabSelected;
		public bool InstanceSubTabSelected
		{
			get => mInstanceSubTabSelected;
			set
			{
				mInstanceSubTabSelected = value;
				OnPropertyChanged(nameof(InstanceSubTabSelected));
			}
		}

		/// <summary>
		/// Any selection other than a WcfMasterTool gives -1, and every master tool maps to the
		/// root location.
		/// </summary>
		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			if (!(newSelection is WcfMasterTool))
				return -1;

			return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
		}

		/// <summary>
		/// previouslySelectedItemId is not used; creation always starts at the root location and
		/// reports success to the caller.
		/// </summary>
		public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			CreateNewItem(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, null);
			OnCreateNewResult(true);
		}

		public override bool CanAddRemoveSelectedItem()
		{
			// Returns false when permissions have not been loaded yet.
			return mPermissions != null && mPermissions[(int)Enums.Permissions.EDIT_MASTER_TOOL_OSU];
		}
	}
}
