/*
 * Points the inherited image loading at the portal image for a serial number and timestamp. It
 * builds the transfer request whose file name comes from both values plus the Portal prefix.
 */
using System;
using System.Windows.Media;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared.Images;

namespace ToolControlGUI.History {
   public class PortalImageGetter : AbstractImageGetter {
      private const string FILE_PREFIX = "Portal";
      private string mSerialNumber;
      private DateTime mTimeStamp;

      protected override ImageSource DefaultImage { get { return null; } }

      public PortalImageGetter(string serialNumber, DateTime timeStamp, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride) {
         RefreshIfRequired(serialNumber, timeStamp);
      }

      public bool RefreshIfRequired(string serialNumber, DateTime timeStamp) {
         // A null serial number, or the same serial and timestamp as before, leaves the request
         // untouched and returns false. Any other pair replaces the request and clears
         // ImageSource.
         if(serialNumber != null && (serialNumber != mSerialNumber || timeStamp != mTimeStamp)) {
            mSerialNumber = serialNumber;
            mTimeStamp = timeStamp;
            FileInfo = new WcfFileTransferRequest {
               Type = FileTypes.TJpgFile,
               FileName = ArchiveImageFileOps.GetFileName(timeStamp, serialNumber, FILE_PREFIX),
               TimeStampTicks = timeStamp.Ticks
            };
            ImageSource = null;
            return true;
         }
         return false;
      }
   }
}
