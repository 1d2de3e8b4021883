namespace ToolControlGUI.Shared
{
    //  A column a grid shows: its header, the row property it binds to, and whether the user may filter on it
    public class CustomColumnInfo
    {
        public CustomColumnInfo(string header, string bindingTarget, bool isFilterable = true)
        {
            Header = header;
            BindingTarget = bindingTarget;
            IsFilterable = isFilterable;
        }

        public string Header { get; }

        public string BindingTarget { get; }

        public bool IsFilterable { get; }
    }
}
