namespace ToolControlSystem.Enums
{
    public enum ParameterNamesService
    {
        LargestAvailableId = 0,
    }
}
