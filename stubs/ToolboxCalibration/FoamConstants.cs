//  Stand-in for the optical toolbox's foam-file constants (the camera tool-detection engine's drawer
//  geometry, not in this repository): the line a drawer scan must reach to be complete, taken here as one
//  fiducial spacing from the drawer's back.
namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public static class FoamConstants
    {
        public static int GetCompleteScanBackLineInPixels(int fidSpacingInPixels)
        {
            return fidSpacingInPixels;
        }
    }
}
