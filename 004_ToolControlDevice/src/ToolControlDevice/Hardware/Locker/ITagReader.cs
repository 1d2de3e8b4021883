using System;
using ToolControlDevice.Hardware.RfidReaders;

namespace ToolControlDevice.Hardware.Locker
{
    //  A locker's RFID reader: reads the tags in the locker
    public interface ITagReader : IDisposable
    {
        RfidReadSet ReadTags();
    }
}
