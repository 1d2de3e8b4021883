namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// A tool (or what stands for one in a tool list) as the lists show it
    /// </summary>
    public interface IToolDisplay
    {
        string PrimaryGridData { get; }

        string ToolDescriptionString { get; }

        string IssuedToolDescriptionString { get; }

        string LocationInfo { get; }

        bool IsPersonalTool { get; }
    }
}
