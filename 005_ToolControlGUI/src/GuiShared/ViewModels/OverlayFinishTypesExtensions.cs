namespace GuiShared.ViewModels
{
    public static class OverlayFinishTypesExtensions
    {
        /// <summary>
        /// The overlay ended without being submitted (cancelled, timed out, closed)
        /// </summary>
        public static bool IsCancelled(this OverlayFinishTypes finishType)
        {
            return finishType != OverlayFinishTypes.Submitted;
        }
    }
}
