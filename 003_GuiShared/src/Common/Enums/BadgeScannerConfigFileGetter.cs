using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.FileManagement;

namespace GuiShared.BadgeScanners
{
	/// <summary>
	/// Grab the badge scanner config file if it is known to exist
	/// </summary>
	public class BadgeScannerConfigFileGetter : IFileGetter
	{
		// Stream to pull from defined externally.
		public IStreamingInfo StreamInfo { get; private set; }
		// Defined internally.
		public WcfFileTransferRequest FileInfo { get; internal set; }
		public bool ExtractFromZip => false;
		public bool ForceServiceUpdate => false;
		public bool LocalSaveOverride => false;
		public BadgeScannerConfigFileGetter( WcfBadgeScannerFormat formatInfo, IStreamingInfo streamInfo )
		{
			StreamInfo = streamInfo;
			// The request asks for the badge scanner config file as of the timestamp carried by
			// the format info, not for whatever copy is newest.
			FileInfo = new WcfFileTransferRequest
			{
				Type = FileTypes.BadgeScannerConfig,
				StartTime = formatInfo.ConfigFileTimeStamp
			};
		}

		public void Execute()
		{
			Common.Log.Write( "Retrieving badge scanner config file" );
			FileGetter.ExecuteGetter( this );
		}

		public void Cleanup()
		{ }

		// Get the stream from the service using the webservice object.
		public Stream GetStream()
		{
			// Each call pulls through the externally supplied stream source, using the type and
			// timestamp held in FileInfo.
			return StreamInfo.PullFileFromService( FileInfo );
		}

		public void ProcessStream( Stream theStream )
		{
		}
	}
}
