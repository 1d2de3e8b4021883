using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    //  A message with the tools it is about; the callback runs when the user closes it or it times out
    public class ToolListInformationVM : MessageOverlayVM
    {
        public ToolListInformationVM(IDeviceInfo info, string message, List<WcfToolDisplay> tools, Action callback, int timeoutSeconds)
            : base(message, info, callback, timeoutSeconds)
        {
            Tools = tools;
        }

        public List<WcfToolDisplay> Tools { get; }
    }
}
