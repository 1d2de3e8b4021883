using System;
using GuiShared.ViewModels;

namespace ToolControlGUI.Shared
{
    //  An overlay of the admin client (and of the device, whose info object is one of the admin client's)
    public abstract class AbstractOverlayVM : AbstractOverlayBaseVM<IDisplayManagerInfo>
    {
        protected readonly IDisplayManagerInfo mInfo;

        protected AbstractOverlayVM(IDisplayManagerInfo info, int inactivityTimeoutSeconds = 0, Action<OverlayFinishTypes> closedCallback = null)
            : base(info, inactivityTimeoutSeconds, closedCallback)
        {
            mInfo = info;
        }
    }
}
