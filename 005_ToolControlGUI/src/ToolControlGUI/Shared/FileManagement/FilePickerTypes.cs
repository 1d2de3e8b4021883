namespace ToolControlGUI.Shared.FileManagement
{
    public enum FilePickerTypes
    {
        OpenFile,
        Spreadsheet,
        Image
    }
}
