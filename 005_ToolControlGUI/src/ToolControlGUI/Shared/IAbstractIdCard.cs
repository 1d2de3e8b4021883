namespace ToolControlGUI.Shared
{
    //  An id card shown for an object already read
    public interface IAbstractIdCard<T>
    {
        void ChangeSelection(T item);
    }
}
