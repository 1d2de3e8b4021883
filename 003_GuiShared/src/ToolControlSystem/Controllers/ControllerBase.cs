using ToolControl.Database;

namespace ToolControlSystem.Controllers
{
    //  Ids from LocalIdStart up are the service's; a device makes its own below it
    public abstract class ControllerBase<T>
    {
        public const int LocalIdStart = TableCreation.LOCAL_RESERVED_ID_LIMIT;
    }
}
