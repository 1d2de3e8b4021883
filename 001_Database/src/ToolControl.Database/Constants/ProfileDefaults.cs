/*
 * Defines the protected profiles by name, each with a factory for its profile and the protected
 * profiles it may grant. Only SuperUser is defined: it has every permission column of ProfileDb
 * allowed and may grant itself. Both the protected names and the default profile order follow the
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Constants
{
    /// <summary>
    /// The protected profiles every system has, as they must be
    /// </summary>
    public static class ProfileDefaults
    {
        public const string SUPER_USER = "SuperUser";

        public class ProtectedNameCreator
        {
            public ProtectedNameCreator(string name, Func<WcfProfile> generator, params string[] grantableProtectedProfileNames)
            {
                Name = name;
                Generator = generator;
                // The params array is copied into a list.
                GrantableProtectedProfileNames = grantableProtectedProfileNames.ToList();
            }

            public string Name { get; }

            public Func<WcfProfile> Generator { get; }

            public List<string> GrantableProtectedProfileNames { get; }
        }

        public static readonly IReadOnlyList<ProtectedNameCreator> ProtectedNameCreators = new List<ProtectedNameCreator>
        {
            new ProtectedNameCreator(SUPER_USER, () => new WcfProfile
            {
                Name = SUPER_USER,
                Protected = true,
                Permissions = ProfileDb.PermissionColumns.Select(p => new WcfPermission(p.Permission, true)).ToArray()
            }, SUPER_USER),
        };

        public static IEnumerable<string> ProtectedNames => ProtectedNameCreators.Select(p => p.Name);

        /// <summary>
        /// The profiles offered first when adding an employee, in this order
        /// </summary>
        public static IEnumerable<string> DefaultProfilesPriorityOrder => ProtectedNames;
    }
}
