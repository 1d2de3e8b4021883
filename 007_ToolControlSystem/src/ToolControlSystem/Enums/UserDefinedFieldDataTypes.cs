/*
 * Data types a user-defined field can hold, with explicit values 0 to 3.
 */
namespace ToolControlSystem.Enums
{
    public enum UserDefinedFieldDataTypes
    {
        Text = 0,
        Number = 1,
        Date = 2,
        Boolean = 3,
    }
}
