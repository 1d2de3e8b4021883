namespace GuiShared.Device.Hardware
{
    //  BoxStatus payload: drawer state (0 closed, 1 open), drawer index (0 based), good scan flag, last line seen (2 bytes)
    public class DrawerStateChangeData
    {
        public bool IsOpen { get; }
        public int DrawerNumber { get; }
        public bool IsGoodScan { get; } = true;
        public int LastLineSeen { get; }

        public DrawerStateChangeData()
        {
        }

        public DrawerStateChangeData(byte[] payload)
        {
            int index = 0;
            IsOpen = payload.Length > index && payload[index] != 0;
            index++;
            if (payload.Length > index)
            {
                // The drawer index becomes 1-based: payload byte 0 gives drawer 1.
                DrawerNumber = payload[index++] + 1;
            }
            if (payload.Length > index)
            {
                IsGoodScan = payload[index++] != 0;
            }
            if (payload.Length > index + 1)
            {
                // The two bytes are read little-endian: 0x34 then 0x12 give 0x1234, which is 4660;
                // a lone last byte is ignored.
                LastLineSeen = payload[index++] | (payload[index++] << 8);
            }
        }

        public string LogInfo()
        {
            return $"Drawer {DrawerNumber} {(IsOpen ? "opened" : "closed")}, good scan {IsGoodScan}, last line seen {LastLineSeen}";
        }
    }
}
