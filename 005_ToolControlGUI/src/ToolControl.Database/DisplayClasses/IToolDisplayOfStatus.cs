using System.Collections.ObjectModel;

namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// A list entry with the statuses it shows
    /// </summary>
    public interface IToolDisplay<T> : IToolDisplay where T : IToolStatusDisplay
    {
        ReadOnlyObservableCollection<T> ToolStatusesCollection { get; }
    }

    /// <summary>
    /// A status a list entry shows
    /// </summary>
    public interface IToolStatusDisplay
    {
    }
}
