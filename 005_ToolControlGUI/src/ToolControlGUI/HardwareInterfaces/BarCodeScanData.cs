/*
 * Wraps a processed scan's raw value and source together with the database or service object it
 * resolved to.
 */
using ToolControlSystem.Wcf;
using GuiShared;

namespace ToolControlGUI.HardwareInterfaces {
   public class BarCodeScanData<T> : UserScanData {
      public BarCodeScanData(T item, string scanValue, UserScanSources scanSource) : base(scanValue, scanSource) { Item = item; }
      public T Item { get; }
   }
}
