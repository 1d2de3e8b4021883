// Stand-in for the ThingMagic Mercury API (the vendor SDK of the locker's RFID reader): no reader can be attached
// here, so connecting fails as it does when the reader does not answer.
using System;

namespace ThingMagic
{
    public class ReaderException : Exception
    {
        public ReaderException(string message) : base(message)
        {
        }
    }

    public class TagReadData
    {
        public string EpcString { get; set; }
    }

    public class Reader : IDisposable
    {
        private readonly string mUri;

        private Reader(string uri)
        {
            mUri = uri;
        }

        public static Reader Create(string uri)
        {
            return new Reader(uri);
        }

        public void Connect()
        {
            throw new ReaderException("No reader at " + mUri);
        }

        public TagReadData[] Read(int milliseconds)
        {
            throw new ReaderException("Not connected");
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
