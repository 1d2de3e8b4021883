/*
 * Pairs an id with its shown text for lists and pickers, and returns that text from ToString so
 * controls that call it show the name.
 */
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    //  An id with the name shown for it
    public class NameId : IScreenObject
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }

        public NameId(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public override string ToString() => DisplayName;
    }
}
