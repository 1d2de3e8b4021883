/*
 * Image getter for a session's archived drawer photo, taken either open or closed.
 * RefreshIfRequired rebuilds the JPEG transfer request only when the session, drawer or
 * open/closed flag differs from the stored values, then clears ImageSource so the previous picture
 * is dropped. The constructor runs it once with its arguments.
 */
using System;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlGUI.Shared.Images;


namespace ToolControlGUI.History {
   public class ArchiveImageGetter : AbstractImageGetter {
      private WcfSession mSession;
      /// <summary>
      /// Starts at -1, but the first non-null session always refreshes anyway because mSession is
      /// still null.
      /// </summary>
      private int mDrawer = -1;
      private bool mIsClosedImage;

      protected override ImageSource DefaultImage { get { return null; } }

      public bool RefreshIfRequired(WcfSession session, int drawer, bool isClosedImage) {
         if(session != null) {
            // Sessions are compared by SessionID and LocationID, not by reference. For example,
            // moving from drawer 2 to drawer 3 of the same session refreshes, while an identical
            // repeat call returns false.
            if(mSession == null || drawer != mDrawer || isClosedImage != mIsClosedImage || mSession.SessionID != session.SessionID || mSession.LocationID != session.LocationID) {
               mSession = session;
               mDrawer = drawer;
               mIsClosedImage = isClosedImage;
               RefreshFileTransferRequest();
               ImageSource = null;
               return true;
            }
         }
         return false;
      }
      private void RefreshFileTransferRequest() {
         if(mSession != null) {
            string filePath = ArchiveImageFileOps.GetFileName(mSession, mDrawer, mIsClosedImage);
            FileInfo = new WcfFileTransferRequest {
               FileName = filePath,
               Type = FileTypes.TJpgFile
            };
         }
      }

      /// <summary>
      /// A null session leaves FileInfo unset until a later RefreshIfRequired call supplies one.
      /// </summary>
      public ArchiveImageGetter(WcfSession session, int drawer, bool isClosedImage, IStreamingInfo streamInfo, string filePathOverride = null) : base(streamInfo, filePathOverride) {
         RefreshIfRequired(session, drawer, isClosedImage);
      }
   }
}
