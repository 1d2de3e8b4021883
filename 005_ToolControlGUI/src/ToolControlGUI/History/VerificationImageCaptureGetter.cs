/*
 * Image getter for the picture captured during a tool verification. The JPEG is named by
 * ArchiveImageFileOps from the timestamp, serial number, tool id and verification id, and the
 * timestamp also travels as TimeStampTicks in the FileInfo request. RefreshIfRequired stores these
 * values and rebuilds the request whenever the serial number is non-null, then clears ImageSource.
 * The constructor calls it once.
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
   public class VerificationImageCaptureGetter : AbstractImageGetter {

      private int mToolId;
      private int mVerificationId;
      private string mSerialNumber;
      private DateTime mTimeStamp;

      protected override ImageSource DefaultImage { get { return null; } }
      /// <summary>
      /// Returns false and changes nothing for a null serial number; any other call refreshes, even
      /// when all values are unchanged.
      /// </summary>
      public bool RefreshIfRequired(string serialNumber, DateTime timeStamp, int toolId, int verificationId)
      {
         if (serialNumber != null)
         {
            mSerialNumber = serialNumber;
            mTimeStamp = timeStamp;
            mToolId = toolId;
            mVerificationId = verificationId;
            RefreshFileTransferRequest();
            ImageSource = null;
            return true;
         }
         return false;
      }
      private void RefreshFileTransferRequest() {
         // The guard keeps FileInfo unset until a serial number has been given, for example when
         // the constructor received null.
         if(mSerialNumber != null)
            FileInfo = new WcfFileTransferRequest {
               Type = FileTypes.TJpgFile,
               FileName = ArchiveImageFileOps.GetFileName(mTimeStamp, mSerialNumber, mToolId, mVerificationId),
               TimeStampTicks = mTimeStamp.Ticks
            };
      }
      public VerificationImageCaptureGetter(string serialNumber, DateTime timeStamp, int toolId, int verificationId, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride) {
         RefreshIfRequired(serialNumber, timeStamp, toolId, verificationId);
      }
   }
}
