using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class FileTypesLocatorTests
    {
        //  Per-object files (an employee's image) are kept apart by index and stamp, as FileGetter.CleanupStaleFilesWithIndex finds them
        [Fact]
        public void IndexedFiles_AreKeptPerIndexAndStamp()
        {
            Assert.Equal("7-2", new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.EmployeeImage, TypeIndex = 7, TimeStampTicks = 2 }).FileName);
            Assert.Equal(FileTypes.License.ToString(), new FileTypesLocator(FileTypes.License).FileName);
        }
    }
}
