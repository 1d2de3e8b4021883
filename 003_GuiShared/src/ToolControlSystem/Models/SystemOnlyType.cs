namespace ToolControlSystem.Models
{
    //  The model argument for what ControllerBase holds for every model alike
    public class SystemOnlyType
    {
    }
}
