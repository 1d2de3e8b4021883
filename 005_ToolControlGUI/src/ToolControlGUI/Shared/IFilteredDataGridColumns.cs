/*
 * A single read-only flag telling whether the columns' filters are visible.
 */
namespace ToolControlGUI.Shared
{
    public interface IFilteredDataGridColumns
    {
        bool IsFilterVisible { get; }
    }
}
