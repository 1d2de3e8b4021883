/*
 * A MassEditTarget subtype that adds no members beyond a forwarding constructor.
 */
using ToolControlSystem.MassEdit;

namespace ToolControlSystem.DisplayClasses
{
    public class PersonalToolMassEditTarget : MassEditTarget
    {
        /// <summary>
        /// Passes id, homeLocationId and subId to the base constructor unchanged.
        /// </summary>
        public PersonalToolMassEditTarget(int id, int homeLocationId, int subId) : base(id, homeLocationId, subId)
        {
        }
    }
}
