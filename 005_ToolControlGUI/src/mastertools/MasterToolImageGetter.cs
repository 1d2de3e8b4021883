/*
 * Supplies the image for a master tool, with the application's "Tool_Image" resource as the
 * default. A file transfer request is set only when a tool is given and it has an ImageUpdated
 * value or a file path override is passed.
 */
using GuiShared;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolImageGetter : AbstractImageGetter
	{
		protected override ImageSource DefaultImage
		{
			get { return Application.Current.FindResource("Tool_Image") as System.Windows.Media.Imaging.BitmapImage; }
		}

		public MasterToolImageGetter(WcfMasterTool masterTool, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride)
		{
			if (masterTool != null)
			{
				if (masterTool.ImageUpdated != null || filePathOverride != null)
				{
					FileInfo = new WcfFileTransferRequest()
					{
						Type = FileTypes.MASTER_TOOL_IMAGE,
						TypeIndex = masterTool.Id,
						TimeStampTicks = masterTool.ImageUpdated == null ? 0 : ((DateTime)masterTool.ImageUpdated).Ticks
					};
				}
			}
		}
	}
}
