namespace ToolControlGUI
{
    //  A screen that is shown (Launch) and then set to its work (Execute)
    public interface ILaunchAndExecute
    {
        void Launch();
        void Execute();
    }
}
