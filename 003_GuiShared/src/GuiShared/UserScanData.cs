/*
 * Holds one user scan, its value and source, with a repeat flag that callers may set after
 * construction.
 */
namespace GuiShared
{
    //  A badge or barcode scanned by the user
    public class UserScanData
    {
        public string ScanValue { get; }
        public UserScanSources ScanSource { get; }
        public bool RepeatedScan { get; set; }

        public UserScanData(string scanValue, UserScanSources scanSource)
        {
            ScanValue = scanValue;
            ScanSource = scanSource;
        }

        public string LogInfo()
        {
            // Example: an Rfid scan of 12 marked as repeated gives "Rfid scan '12' (repeated)".
            return $"{ScanSource} scan '{ScanValue}'{(RepeatedScan ? " (repeated)" : string.Empty)}";
        }
    }
}
