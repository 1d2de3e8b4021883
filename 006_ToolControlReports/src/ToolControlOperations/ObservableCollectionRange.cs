using System.Collections.Generic;
using Common;

namespace ToolControlOperations
{
    public class ObservableCollectionRange<T> : ObservableCollectionRangeBase<T>
    {
        public ObservableCollectionRange()
        {
        }

        public ObservableCollectionRange(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
