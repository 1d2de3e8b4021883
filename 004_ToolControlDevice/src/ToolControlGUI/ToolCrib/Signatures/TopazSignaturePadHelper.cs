using Common;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Topaz;

namespace ToolControlGUI.ToolCrib.Signatures
{
    //  The Topaz signature pad a crib session is signed on where the location requires employee signatures
    public static class TopazSignaturePadHelper
    {
        public static bool CheckConnection(IDisplayManagerInfo info, WcfConfig config)
        {
            if (!config.RequireEmployeeSignature || new SigPlusNET().TabletConnectQuery())
            {
                return true;
            }
            Log.Write(Log.Type.Error, "Employee signature required: signature pad not connected");
            new MessageOverlayVM(GUIStrings.SignaturePadNotConnected, info).Launch();
            return false;
        }
    }
}
