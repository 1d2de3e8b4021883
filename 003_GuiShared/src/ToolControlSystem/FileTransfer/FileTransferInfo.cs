namespace ToolControlSystem.FileTransfer
{
    //  Where a received file goes, whether it is a zip to unpack there, and the size of the chunks it is copied in
    public class FileTransferInfo
    {
        public string FileName { get; }
        public string Directory { get; }
        public bool ExtractFromZip { get; }
        public int ChunkSize { get; }

        public FileTransferInfo(string fileName, string directory, bool extractFromZip, int chunkSize)
        {
            FileName = fileName;
            Directory = directory;
            ExtractFromZip = extractFromZip;
            ChunkSize = chunkSize;
        }
    }
}
