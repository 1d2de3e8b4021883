using System;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.ViewModels;

namespace ToolControlGUI.Licensing
{
   /// <summary>
   /// Decides whether the GUI may go on with its license: a good license runs callback directly,
   /// anything else shows a message overlay first.
   /// </summary>
   public static class LicenseCheck
   {
      /// <summary>
      /// Days 0 to 30 inclusive get a warning. IsAllGood uses the same threshold, so a license
      /// inside this window also triggers a forced fetch from the service.
      /// </summary>
      const int DAYS_OF_WARNING = 30;

      public static void Check(IDisplayManagerInfo info, Action callback, Action shutdownCallback = null) {
         // The big assumption here is that this check will only be accomplished if there is a confirmed connection between the GUI and Service instances.

         LicenseInfo licenseInfo = null;
         var licenseGetter = new LicenseGetter(info, info.GuiType);

         // Wrapping this.  It needs to be tolerant of service failures.  We don't want the client (and thus the user) to crash because the download of the license failed.
         try {
            licenseInfo = licenseGetter.LicenseInfo;
         } catch(Exception e) {
            Common.Log.Write(Common.Log.Type.Error, $"First License Get {e}");
         }

         try {
            // A forced fetch is tried only when the first result is missing, unlicensed or near
            // expiry, and only if that result did not already come from the service.
            if (!IsAllGood(licenseInfo, info.GuiType) && !licenseGetter.DownloadedFromService) {
               // Try to forcefully grab the license from the service.
               LicenseInfo serviceLicense = new LicenseGetter(info, info.GuiType).ForceGetFromService();

               // forceGetFromService returns NULL in the forceGetFromService option is failed to contact the service for some reason.  Hence, this test.
               if (serviceLicense != null)
                  licenseInfo = serviceLicense;
            }
         }
         catch(Exception e) {
            Common.Log.Write(Common.Log.Type.Error, $"Force Service License Get {e}");
         }

            var message = (String)null;
         var tryRestart = false;

         // Tests for license existance
         int? daysUntilExpiry = licenseInfo?.DaysUntilExpiration(DateTime.Now);

         // A null licenseInfo makes daysUntilExpiry null, so a missing license lands here along
         // with a license that lacks this GUI type.
         if (!daysUntilExpiry.HasValue || !IsGuiTypeLicensed(licenseInfo, info.GuiType)) {
            if (IsGuiTypeExpiredDemo(licenseInfo, info.GuiType))
               message = GUIStrings.DemoExpired;
            else
               message = GUIStrings.Unlicensed;
            // Only the unlicensed and expired-demo cases send the overlay to shutdownCallback.
            // Expired and warning messages still continue with callback.
            tryRestart = true;
         }
         else if (daysUntilExpiry < 0) {
            message = GUIStrings.LicenseExpired;
         }
         else if (daysUntilExpiry <= DAYS_OF_WARNING) {
            // Example: 12 days left fills 12 into the warning text. A negative count was already
            // caught as expired.
            message = String.Format(GUIStrings.LicenseExpirationWarning, daysUntilExpiry) ?? "";
         }

         // Message stays null only when more than DAYS_OF_WARNING days remain.
         if (message == null) {
            callback?.Invoke();
         }
         else {
            new MessageOverlayVM(message + " " + GUIStrings.ContactSystemAdministrator, info, tryRestart ? shutdownCallback : callback).Launch();
         }
      }


      /// <summary>
      /// Tests the license for the desired gui type and expiration
      /// </summary>
      static bool IsAllGood(LicenseInfo licenseInfo, GuiTypes guiType) {
         // Stricter than Check: a license inside the warning window is not treated as good here.
         return licenseInfo != null
             && IsGuiTypeLicensed(licenseInfo, guiType)
             && licenseInfo.DaysUntilExpiration(DateTime.Now) > DAYS_OF_WARNING;
      }

      /// <summary>
      /// Tests a license info instance for a gui type. Lets the code confirm that a license exists for a gui before using it for the proper gui.
      /// </summary>
      public static bool IsGuiTypeLicensed(LicenseInfo licenseInfo, GuiTypes guiType) {
         if (licenseInfo == null)
            return false;

         // Only Service and ToolCribInstance depend on license flags, and other listed types
         // always pass. A new GuiTypes value throws until it is added here and in
         // IsGuiTypeExpiredDemo.
         switch(guiType) {
            case GuiTypes.Service:
               return licenseInfo.AllowServiceInstallation;
            case GuiTypes.ToolCribInstance:
               return licenseInfo.AllowToolCribInstance;
            case GuiTypes.Administration:
            case GuiTypes.ToolCribManager:
            case GuiTypes.ToolCribOperator:
            case GuiTypes.ScanStationLogger:
            case GuiTypes.RepairClient:
            case GuiTypes.ToolCribLogger:
               return true;
            default:
               throw new NotImplementedException(guiType.ToString());
         }
      }


      public static bool IsGuiTypeExpiredDemo(LicenseInfo licenseInfo, GuiTypes guiType) {
         if(licenseInfo == null)
            return false;

         switch(guiType) {
            case GuiTypes.Service:
               return licenseInfo.IsServiceDemoExpired;
            case GuiTypes.ToolCribInstance:
               return licenseInfo.IsToolCribInstanceDemoExpired;
            case GuiTypes.Administration:
            case GuiTypes.ToolCribManager:
            case GuiTypes.ToolCribOperator:
            case GuiTypes.ScanStationLogger:
            case GuiTypes.RepairClient:
            case GuiTypes.ToolCribLogger:
               return false;
            default:
               throw new NotImplementedException(guiType.ToString());
         }
      }
   }
}
