namespace GuiShared
{
    //  How the program's error handler treats a failure of the work it runs (every spelling the parts use)
    public enum HandlerType
    {
        DisplayOverlay,
        DisplayOverlay_Background,
        Async_UI,
        Code,
        CommandCanExecute,
        Continuous,
        Dialog,
        DisplayHandler,
        ErrorCause,
        ErrorHandler,
        ExceptionDisplay,
        Feedback,
        FirstError,
        Generic,
        Gui,
        HardwareHandler,
        Local,
        Overlay,
        OverlayAndGlobalExceptionHandlers,
        OverlayDialog,
        ShowError,
        Silent,
        SimpleHandler,
        Specific,
        Standard,
        UI,
        UnHandled,
        Unprotected,
        WarningNotification,
    }
}
