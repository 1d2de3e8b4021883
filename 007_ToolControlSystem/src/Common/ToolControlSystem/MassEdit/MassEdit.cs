using System;
using System.Security.Principal;
using System.ServiceModel;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.ServiceInterface;


namespace ToolControlSystem.MassEdit
{
	public static class ChangeProhibitedReasonsExtensions
	{
		public static string ToReasonString(this ChangeProhibitedReasons reason)
		{
			switch (reason)
			{
				case ChangeProhibitedReasons.AlreadyDeactivated:
					return GUIStrings.NoChange;
				case ChangeProhibitedReasons.CantDeactivateDevice:
					return GUIStrings.Device;
				case ChangeProhibitedReasons.CantDeactivateToolInPocket:
					return GUIStrings.ToolAssignedToPocket;
				case ChangeProhibitedReasons.ItemNotFound:
					return GUIStrings.ItemNotFound;
				case ChangeProhibitedReasons.ToolMustBelongToDevice:
					return GUIStrings.ToolsMustBelongToDeviceToEditMessage;
				case ChangeProhibitedReasons.CantDeliverNonIssuedTool:
					return GUIStrings.CantDeliverNonIssuedTool;
				case ChangeProhibitedReasons.CantMoveHomeLocationForKitTool:
					return GUIStrings.CantMoveHomeLocationForKitTool;
				case ChangeProhibitedReasons.ToolMustBeIssuedBeforeMovingToAnotherDevice:
					return GUIStrings.ToolMustBeIssuedBeforeMovingToAnotherDevice;
				case ChangeProhibitedReasons.CantMoveHomeLocationForDevice:
					return GUIStrings.CantMoveHomeLocationForDevice;
				case ChangeProhibitedReasons.CantMoveHomeLocationToolInPocket:
					return GUIStrings.CantMoveHomeLocationToolInPocket;
				case ChangeProhibitedReasons.CantCompleteToolNotInProcess:
					return GUIStrings.CantCompleteToolNotInProcess;
				case ChangeProhibitedReasons.NoTagFound:
					return GUIStrings.NoTagFound;
				case ChangeProhibitedReasons.TagTooLong:
					return GUIStrings.TagTooLong;
				case ChangeProhibitedReasons.MasterStillHasInstance:
					return GUIStrings.ToolInstances + ": " + GUIStrings.MustBeEmpty;
				case ChangeProhibitedReasons.UnexpectedValidationError:
					return GUIStrings.UnknownError;
				case ChangeProhibitedReasons.ComponentOfLargerToolNotBehavior:
					return GUIStrings.ComponentOfLargerTool;
				case ChangeProhibitedReasons.InvalidTag:
					return GUIStrings.Invalid + ": " + GUIStrings.Tag;
				case ChangeProhibitedReasons.NoIssueToolNotBehavior:
					return GUIStrings.NoIssueTool;
				case ChangeProhibitedReasons.NotForLocal:
					return GUIStrings.NotForLocalDevice;
				case ChangeProhibitedReasons.NotIssueBehavior:
					return GUIStrings.ToolIsNotIssued;
				case ChangeProhibitedReasons.NotPersonalTool:
					return GUIStrings.NotPersonalTool;
				case ChangeProhibitedReasons.Other:
					return GUIStrings.Other;
				case ChangeProhibitedReasons.PickingUp:
					return GUIStrings.PickingUp;
				case ChangeProhibitedReasons.PocketToolNotBehavior:
					return GUIStrings.ToolAssignedToPocket;
				case ChangeProhibitedReasons.ToolDeactivated:
					return GUIStrings.ToolDeactivated;
				case ChangeProhibitedReasons.ToolDeletedDuringProcess:
					return GUIStrings.ToolDeletedDuringProcess;
				case ChangeProhibitedReasons.ToolHasNoProcessStatus:
					return GUIStrings.CantCompleteToolNotInProcess;

				default:
					throw new NotImplementedException();
			}
		}
	}

	public class MassEditItem<T> : IMassEditItem
	{
		public int HomeLocationId { get; }
		public int DeviceLocationId { get; }
		public T Update;
		public bool IsUnsupportedRequest { get; }

		public ChangeProhibitedReasons ErrorType { get; }

		public MassEditItem(int homeLocationId, int deviceLocationId, T update, bool deviceLocationRequired = true)
		{
			HomeLocationId = homeLocationId;
			DeviceLocationId = deviceLocationId;
			IsUnsupportedRequest = deviceLocationRequired && (DeviceLocationId == -1) || (update == null);
			Update = update;
		}

		public MassEditItem(int homeLocationId, T update)
		{
			HomeLocationId = homeLocationId;
			DeviceLocationId = -1;
			IsUnsupportedRequest = false;
			Update = update;
		}

		public MassEditItem(T update, ChangeProhibitedReasons? errorType)
		{
			HomeLocationId = -1;
			DeviceLocationId = -1;
			if (errorType == null)
			{
				IsUnsupportedRequest = false;
				Update = update;
			}
			else
			{
				IsUnsupportedRequest = true;
				ErrorType = errorType.Value;
			}
		}

		public MassEditItem(ChangeProhibitedReasons errorType)
		{
			HomeLocationId = -1;
			DeviceLocationId = -1;
			IsUnsupportedRequest = true;
			ErrorType = errorType;
		}
	}

	public class MassEditTarget
	{
		public int Id { get; }
		public int HomeLocationId { get; }
		public int SubId { get; }

		public MassEditTarget(int id, int homeLocationId, int subId = -1)
		{
			Id = id;
			HomeLocationId = homeLocationId;
			SubId = subId;
		}
	}

	public class MultiUseMassEditTarget : MassEditTarget
	{
		public HotLinkObjectTypes TargetType { get; }

		public MultiUseMassEditTarget(int id, int homeLocationId, int subId, HotLinkObjectTypes targetType) : base(id, homeLocationId, subId)
		{
			TargetType = targetType;
		}
	}
}
