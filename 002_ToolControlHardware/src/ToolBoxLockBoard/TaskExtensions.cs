using System.Threading;
using System.Threading.Tasks;

namespace ToolBoxLockBoard
{
    /// <summary>
    /// Cancelling the token only abandons the wait, so callers must not assume the underlying work
    /// stopped.
    /// </summary>
    public static class TaskExtensions
    {
        //-----------------------------------------------------------------------------------
        //  Stops waiting (OperationCanceledException) when the token is cancelled; the task itself runs on
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken token) => task.WaitAsync(token);
    }
}
