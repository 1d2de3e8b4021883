using Common;

namespace GuiShared
{
    //  Makes the collections the screens bind (info.ObservableCollectionFactory), as the program's screens need them
    public interface IObservableCollectionFactory
    {
        ObservableCollectionRangeBase<T> Create<T>();
    }
}
