namespace GuiShared
{
    public static class UserScanSourcesExtensions
    {
        //  The event log's data id of a user scan (DataType UserScanSources): how the user scanned
        public static int GetDataIdValueForScanSource(this UserScanSources source, GuiTypes guiType)
        {
            return (int)source;
        }
    }
}
