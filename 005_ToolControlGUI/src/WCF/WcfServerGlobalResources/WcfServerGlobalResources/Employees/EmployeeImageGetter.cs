/*
 * Sets up the download request for an employee's photo, keyed by employee id and the photo's
 * update time, and supplies the built-in employee image as the default.
 */
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using System;
using System.Windows.Media;
using System.Windows;

namespace ToolControlGUI.Employees
{
	public class EmployeeImageGetter : AbstractImageGetter
	{
		protected override ImageSource DefaultImage => Application.Current.FindResource("Employee_Image") as BitmapImage;

		public EmployeeImageGetter(WcfEmployee employee, IStreamingInfo streamInfo, string filePathOverride = null)
			: base(streamInfo, filePathOverride)
		{
			// No request is built for a null employee, or for one with no stored photo and no
			// override path, so FileInfo stays unset in those cases.
			if (employee != null && (employee.ImageUpdated != null || filePathOverride != null))
			{
				FileInfo = new WcfFileTransferRequest
				{
					Type = FileTypes.EmployeeImage,
					TypeIndex = employee.Id,
					TimeStampTicks = employee.ImageUpdated?.Ticks ?? 0,
				};
			}
		}
	}
}
