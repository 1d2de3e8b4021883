/*
 * Wraps a bool array, convertible implicitly from one, whose indexer reads false outside it.
 */
namespace ToolControlSystem.Wcf
{
    //  What an employee may do, indexed by Permissions
    public class WcfEmployeePermissions
    {
        public bool[] Permissions { get; set; }

        /// <summary>
        /// For example, index 5 of a 3-element array reads false.
        /// </summary>
        public bool this[int permission] => Permissions != null && permission >= 0 && permission < Permissions.Length && Permissions[permission];

        public static implicit operator WcfEmployeePermissions(bool[] permissions)
        {
            return new WcfEmployeePermissions { Permissions = permissions };
        }
    }
}
