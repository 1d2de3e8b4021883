using System;

namespace GuiShared.ViewModels
{
    //  The touch keyboard for a password or PIN: the entered text stays hidden, as in a password box
    public class TouchScreenKeyboardOverlayPwBoxVM : TouchScreenKeyboardOverlayVM
    {
        public TouchScreenKeyboardOverlayPwBoxVM(IDisplayManagerBase info, string userPrompt, Action<string> callback, TouchScreenKeyboardKeySets keySet, int maxLength,
                                                 int inactivityTimeoutSeconds = 0)
            : base(info, keySet, userPrompt, null, callback, true, maxLength, inactivityTimeoutSeconds)
        { }
    }
}
