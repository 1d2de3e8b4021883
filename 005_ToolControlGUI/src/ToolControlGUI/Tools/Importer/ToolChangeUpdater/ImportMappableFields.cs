namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    //  The fields a column of a tool field import can fill, in the order the importer lists them
    public enum ToolInstanceFieldUpdaterImportMappableFields
    {
        ToolId,
        CustomerId,
        SerialNumber,
    }

    public enum MkmToolFieldUpdaterImportMappableFields
    {
        ItemNumber,
        DrawerNumber,
        ToolInFoam,
        CustomerId,
        SerialNumber,
    }
}
