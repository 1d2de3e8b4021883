//  Stand-in for the ToolDetectionMonitor engine (the camera tool-detection library, not in this repository):
//  the result it reports when it has processed a drawer's images, with the members the device reads.
namespace ToolDetectionMonitor
{
    public class ToolBoxDrawerProcessingCompleteEventData
    {
        public int Drawer { get; set; }
        public bool AllReturnsConfirmedForDrawer { get; set; }
        public bool ToolIssuedOrReturned { get; set; }
    }
}
