/*
 * Base class for image getters that fetch a stored JPEG identified by serial number, timestamp,
 * tool id and a prefix supplied by each subclass. RefreshIfRequired stores that key and rebuilds
 * the FileInfo transfer request, naming the file through ArchiveImageFileOps and sending the
 * timestamp as TimeStampTicks, then clears ImageSource.
 */
using System;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared.Images;

namespace ToolControlGUI.History {
   public abstract class AbstractTambourImageGetter : AbstractImageGetter {
      private string mSerialNumber;
      private DateTime mTimeStamp;
      private int mToolId;

      /// <summary>
      /// Read during the base constructor, before the derived constructor body runs, so overrides
      /// must not depend on fields set there.
      /// </summary>
      protected abstract string FilePrefix { get; }
      protected AbstractTambourImageGetter(string serialNumber, DateTime timeStamp, int toolId, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride) {
         RefreshIfRequired(serialNumber, timeStamp, toolId);
      }
      protected override ImageSource DefaultImage { get { return null; } }
      /// <summary>
      /// A null serial number returns false and leaves all state unchanged. Any non-null serial
      /// rebuilds the request and clears the image, even when every value matches the stored one.
      /// </summary>
      public bool RefreshIfRequired(string serialNumber, DateTime timeStamp, int toolId) {
         if(serialNumber != null) {
            mSerialNumber = serialNumber;
            mTimeStamp = timeStamp;
            mToolId = toolId;
            RefreshFileTransferRequest();
            ImageSource = null;
            return true;
         }
         return false;
      }
      private void RefreshFileTransferRequest() {
         if(mSerialNumber != null)
            FileInfo = new WcfFileTransferRequest {
               Type = FileTypes.TJpgFile,
               FileName = ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber, mToolId, FilePrefix),
               TimeStampTicks = mTimeStamp.Ticks
            };
      }
   }
}
