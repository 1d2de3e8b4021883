/*
 * Builds Zebra scanners for two roles. The handheld scanner publishes each read as HandHeldScanner
 * UserScanData. The drop chute scanner passes raw data to the caller's callback.
 */
using Common.EventAggregator;
using GuiShared;
using GuiShared.Events;

namespace ToolControlGUI.HardwareInterfaces.Zebra {
   public static class ScannerFactory {
      public static Zebra HandheldScanner(IEventAggregator eventAggregator) {
         return new Zebra(6, (string strData) => {
            eventAggregator.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(strData, UserScanSources.HandHeldScanner));
         });
      }
      public static Zebra DropChuteScanner(System.Action<string> barcodeDataCallback) {
         return new Zebra(2, barcodeDataCallback);
      }
   }
}
