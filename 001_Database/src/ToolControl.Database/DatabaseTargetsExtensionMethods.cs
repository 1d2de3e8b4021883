/*
 * Tests whether a DatabaseTargets value has the Service flag set, whatever other flags it carries.
 */
namespace ToolControl.Database
{
    public static class DatabaseTargetsExtensionMethods
    {
        public static bool IsServiceDb(this TableCreation.DatabaseTargets target)
        {
            return (target & TableCreation.DatabaseTargets.Service) == TableCreation.DatabaseTargets.Service;
        }
    }
}
