namespace GuiShared.Device.Hardware.Interfaces
{
    //  A hardware state change that failed and waits for the user: try again, or give up (going on with the error or not)
    public interface IDeviceChangeStateTransitionHelper
    {
        /// <summary>
        /// Attempts the failed hardware state change again.
        /// </summary>
        void Retry();
        void Cancel(bool continueWithError);
    }
}
