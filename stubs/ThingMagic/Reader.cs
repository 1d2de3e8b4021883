// Stand-in for the ThingMagic Mercury API (the vendor SDK of the locker's RFID reader): a reader at any URI connects,
// and no tag is in its field here, so each read waits its read time and finds none.
using System;

namespace ThingMagic
{
    public class TagReadData
    {
        public string EpcString { get; set; }
    }

    public class Reader : IDisposable
    {
        public static Reader Create(string uri)
        {
            return new Reader();
        }

        public void Connect()
        {
        }

        public TagReadData[] Read(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
            return new TagReadData[0];
        }

        public void Destroy()
        {
        }

        public void Dispose()
        {
            Destroy();
        }
    }
}
