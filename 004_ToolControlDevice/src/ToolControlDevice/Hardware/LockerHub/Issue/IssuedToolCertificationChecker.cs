/*
 * Decides whether the current employee may take out a tool, based on the certifications the tool
 * needs, and asks for a PIN when one is required; the answer arrives through a callback, often
 * after an on-screen message or prompt. The constructor loads the employee's certifications once,
 * and loads the PIN only when there are certifications. The public Check tests the tool itself. If
 * that tool is a top parent and passes, it then tests its children that require certification, one
 * at a time, and stops at the first failure. A confirmed PIN is remembered, so later tools checked
 * by the same instance skip the prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using System.Data.Common;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
	public class IssuedToolCertificationChecker
	{
		private readonly IDisplayManagerInfo mInfo;
		private readonly List<WcfIdRelation> mEmployeeCertifications;
		private readonly WcfEmployeePin mEmployeePin;
		private bool mPinConfirmed; //once the user confirms their pin once they don't have to do it again while this area

		internal IssuedToolCertificationChecker(IDisplayManagerInfo info, int currentEmployeeId)
		{
			mInfo = info;

			using(var dbConn = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConn.Open();
				mEmployeeCertifications = new EmployeeCertificationsGetter(dbConn).FilterByEmployeeId(currentEmployeeId);
				if (mEmployeeCertifications.Count > 0)
				{
					// The PIN is loaded only when the employee holds certifications. Without any
					// certifications, a tool that needs them fails the missing-certification test
					// before the PIN is needed, so a null PIN here causes no wrong prompt.
					mEmployeePin = new WcfEmployeePinGetter(dbConn).GetByPrimaryKey(currentEmployeeId);
				}
			}
		}

		internal void Check(ToolDisplay tool, int inactivityTimeoutSeconds, Action<bool> callback, Func<int, IToolDisplay> toolDisplayGetter = null)
		{
			Queue<WcfTool> topParentChildrenQueue = null;
			Action<bool> onChecked = null;
			// Declared first and assigned afterwards so the lambda can pass itself as the callback
			// when it checks each queued child.
			onChecked = result =>
			{
				// A failure, or any result for a tool that is not a top parent, goes straight to
				// the caller's callback.
				if (!result || !tool.IsTopParent())
				{
					callback.Invoke(result);
					return;
				}
				if (topParentChildrenQueue == null)
				{
					//if the top parent passed then also make sure all of it's "required certification" children pass
					//(top parents can require certifications too to get out, but children may also require them as well)
					List<WcfTool> childTools;
					using (var dbConn = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						dbConn.Open();
						childTools = new WcfToolGetter(dbConn).FilterByChildrenOfTopParentRequiringCertification(tool.Id);
					}
					// Keeps one child per MasterToolID. Certifications are looked up by master
					// tool id, so further children of the same master would only repeat an
					// identical check.
					topParentChildrenQueue = new Queue<WcfTool>(childTools.GroupBy(t => t.MasterToolID).Select(grp => grp.First()));
				}
				if (topParentChildrenQueue.Count > 0)
				{
					Check(topParentChildrenQueue.Dequeue(), inactivityTimeoutSeconds, onChecked, toolDisplayGetter);
					return;
				}
				callback.Invoke(true);
			};
			// Wraps the getter so the starting tool resolves to the ToolDisplay already passed in.
			// Other ids go to the caller's getter, if there is one, or to the database.
			Check(tool.ToolInfo, inactivityTimeoutSeconds, onChecked, toolId => tool.Id == toolId ? tool : toolDisplayGetter?.Invoke(toolId));
		}

		private void Check(WcfTool tool, int inactivityTimeoutSeconds, Action<bool> callback, Func<int, IToolDisplay> toolDisplayGetter = null)
		{
			List<WcfCertification> toolCertifications;
			using (var dbConn = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConn.Open();
				toolCertifications = new WcfCertificationGetter(dbConn).FilterByMasterToolId(tool.MasterToolID);
			}
			// Required certification ids that the employee lacks. For example, a tool needing {3,
			// 5} checked against an employee holding {5} leaves {3}, so the message is shown and
			// the result is false.
			var diffCertIds = toolCertifications.Select(rc => rc.Id).Except(mEmployeeCertifications.Select(ec => ec.Id2)).ToList();
			if (diffCertIds.Count > 0)
			{
				var toolDisplay = GetToolDisplayOrEmployeePlaceHolder(tool.ID, toolDisplayGetter);
				new MessageOverlayVM(GUIStrings.MissingRequiredCertification + Environment.NewLine + toolDisplay.PrimaryGridData + "/" + toolDisplay.ToolDescriptionString, mInfo, () => callback.Invoke(false), inactivityTimeoutSeconds, touchButtonText: true).Launch();
			}
			else if (mPinConfirmed || toolCertifications.All(rc => !rc.PinRequired))
			{
				// Reached when no certification is missing and either a PIN was already confirmed
				// or none of the tool's certifications needs one. A tool with no certifications
				// also lands here, because All is true on an empty list.
				ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => callback.Invoke(true));
			}
			else
			{
				// A PIN is required but the employee has none on record, so this shows a failure
				// message instead of a prompt.
				if (mEmployeePin == null)
				{
					var toolDisplay = GetToolDisplayOrEmployeePlaceHolder(tool.ID, toolDisplayGetter);
					new MessageOverlayVM(GUIStrings.RequiredEmployeePinCodeNotSetup + Environment.NewLine + toolDisplay.PrimaryGridData + "/" + toolDisplay.ToolDescriptionString, mInfo, () => callback.Invoke(false), inactivityTimeoutSeconds, touchButtonText: true).Launch();
				}
				else
				{
					var toolDisplay = GetToolDisplayOrEmployeePlaceHolder(tool.ID, toolDisplayGetter);
					var infoString = toolDisplay.PrimaryGridData + "/" + toolDisplay.ToolDescriptionString;
					WcfEmployeePinHelper.PromptForPinConfirmation(mEmployeePin, mInfo, confirmed =>
					{
						// Stores the outcome so that, after one successful confirmation, later
						// tools skip the PIN prompt.
						mPinConfirmed = confirmed;
						callback.Invoke(confirmed);
					}, inactivityTimeoutSeconds, infoString);
				}
			}
		}

		private IToolDisplay GetToolDisplayOrEmployeePlaceHolder(int toolId, Func<int, IToolDisplay> toolDisplayGetter)
		{
			//in getting the tool from the database the issued status can get checked over and over causing a sql login and other additional DAL functions that may not be completed
			//(like waiting for a wait swipe or something initializing from something)
			return toolDisplayGetter?.Invoke(toolId) ?? GetToolDisplayFromDb(toolId);
		}

		private ToolDisplay GetToolDisplayFromDb(int toolId)
		{
			using (DbConnection dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConn.Open();
				return new ToolDisplayGetter(dbConn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(toolId);
			}
		}
	}
}
