namespace ToolControlDevice.Hardware.BaseClasses
{
    //  A tool of an RFID device by its tag, and whether it was issued when last seen
    public class ToolTagStateData
    {
        public int ID { get; set; }
        public string Tag { get; set; }
        public bool Issued { get; set; }

        public string LogInfo()
        {
            return $"{nameof(ID)} = {ID}; {nameof(Tag)} = {Tag}; {nameof(Issued)} = {Issued}; ";
        }
    }
}
