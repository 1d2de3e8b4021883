namespace ToolControlSystem.Enums
{
    /// <summary>
    /// The table a user-defined field adds a column to
    /// </summary>
    public enum UserDefinedFieldTargets
    {
        Tool = 0,
        MasterTool = 1,
        MASTER_TOOLS = MasterTool,
    }
}
