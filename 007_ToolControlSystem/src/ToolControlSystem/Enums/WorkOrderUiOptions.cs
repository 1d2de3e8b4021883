namespace ToolControlSystem.Enums
{
    //  How a location's devices ask for a work order (Configs.WorkOrderUiOption)
    public enum WorkOrderUiOptions
    {
    }
}
