/*
 * Opens the ThingMagic RFID reader named by the reader config string. When the connect succeeds,
 * it installs a TagReader wrapping that reader as the locker hardware layer's TagReaderInterface.
 * The result callback gets ControlBoardNotConnected with the exception message if Connect throws,
 * and Success otherwise; both results carry the HWAbstractionReaderFailure location. The nested
 * TagReader does one timed read per ReadTags call and destroys the reader on Dispose, so once
 * installed the hardware layer owns the connection.
 */
using System;
using System.Linq;
using Common;
using ToolControlDevice.Hardware.Locker;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
    //  Connects the locker's ThingMagic RFID reader (its URI from the device's reader config) and gives it to the hardware layer
    public class Initializer : IHardwareInitializer
    {
        private readonly ILockerHAL mHal;
        private readonly int mReadTimeMilliSecs;
        private readonly string mReaderConfig;

        public event Action<string> StatusUpdated;

        public Initializer(ILockerHAL hal, int readTimeMilliSecs, string readerConfig)
        {
            mHal = hal;
            mReadTimeMilliSecs = readTimeMilliSecs;
            mReaderConfig = readerConfig;
        }

        //------------------------------------------------------------------------------------------
        public void Start(Action<ConditionInfo> callback)
        {
            StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + mReaderConfig);
            var reader = ThingMagic.Reader.Create(mReaderConfig);
            try
            {
                reader.Connect();
            }
            catch (Exception e)
            {
                Log.Write(e);
                // After a failed connect the reader is destroyed here and the hardware layer's tag
                // reader is left as it was, so no unconnected reader is kept.
                reader.Destroy();
                callback?.Invoke(new ConditionInfo(ConditionCodes.ControlBoardNotConnected, ConditionLocations.HWAbstractionReaderFailure, e.Message));
                return;
            }
            // Ownership of the connected reader passes to the TagReader; its Dispose is now what
            // destroys the reader.
            mHal.TagReaderInterface = new TagReader(reader, mReadTimeMilliSecs);
            callback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.HWAbstractionReaderFailure));
        }

        //------------------------------------------------------------------------------------------
        private class TagReader : ITagReader
        {
            private readonly ThingMagic.Reader mReader;
            private readonly int mReadTimeMilliSecs;

            public TagReader(ThingMagic.Reader reader, int readTimeMilliSecs)
            {
                mReader = reader;
                mReadTimeMilliSecs = readTimeMilliSecs;
            }

            public RfidReadSet ReadTags()
            {
                var set = new RfidReadSet();
                // Each read runs for the configured read time. Every tag returned becomes one
                // entry carrying only its EPC string, and no de-duplication is done here.
                set.ReadTagInfoList.AddRange(mReader.Read(mReadTimeMilliSecs).Select(t => new ReadTagInfo { EpcTag = t.EpcString }));
                return set;
            }

            public void Dispose()
            {
                mReader.Destroy();
            }
        }
    }
}
